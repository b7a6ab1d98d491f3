using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Validation;
using AvalancheX.Components;
using AvalancheX.Services;

namespace VELVITO.Library.Common
{
/// <summary>
/// Represents a <see cref="Operation"/> business object.
/// </summary>
[Serializable()]
public class Operation : BusinessBase<Operation>
  {

#region Static Fields

  /// <summary>
  /// Key property. New objects get negative IDs from Create, so a value below zero marks an
  /// operation that has not been saved yet.
  /// </summary>
  protected static IPropertyInfo<System.Int32> IDOperationProperty = RegisterProperty<System.Int32>(p => p.IDOperation, new PropertyMetadata.Key());
  protected static IPropertyInfo<System.Int32> IDOperationTypeProperty = RegisterProperty<System.Int32>(p => p.IDOperationType, BRATEREX.Library.Properties.Resources.Operation_IDOperationType);
  /// <summary>
  /// Display-only value looked up from the operation type dial. It is excluded from fetch, insert
  /// and update mappings, so it is never read from or written to the database.
  /// </summary>
  protected static IPropertyInfo<System.String> IDOperationTypeIconProperty = RegisterProperty<System.String>(p => p.IDOperationTypeIcon, BRATEREX.Library.Properties.Resources.Operation_IDOperationType, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
  /// <summary>
  /// Display-only value like the icon. It is derived from IDOperationType on every read and never
  /// persisted.
  /// </summary>
  protected static IPropertyInfo<System.String> IDOperationTypeNameProperty = RegisterProperty<System.String>(p => p.IDOperationTypeName, BRATEREX.Library.Properties.Resources.Operation_IDOperationType, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
  protected static IPropertyInfo<System.Int32> IDTaskProperty = RegisterProperty<System.Int32>(p => p.IDTask, BRATEREX.Library.Properties.Resources.Task_IDTask);
  protected static IPropertyInfo<System.DateTime> CreateTimeProperty = RegisterProperty<System.DateTime>(p => p.CreateTime, BRATEREX.Library.Properties.Resources.Operation_CreateTime);
  protected static IPropertyInfo<System.String> DescriptionProperty = RegisterProperty<System.String>(p => p.Description, BRATEREX.Library.Properties.Resources.Operation_Description);
  protected static IPropertyInfo<System.Int32> IDUserProperty = RegisterProperty<System.Int32>(p => p.IDUser, BRATEREX.Library.Properties.Resources.B2BJob_IDUserCreate);
  protected static IPropertyInfo<System.Int32> IDStateProperty = RegisterProperty<System.Int32>(p => p.IDState, BRATEREX.Library.Properties.Resources.ObjectStateHistory_IDState);
  protected static IPropertyInfo<System.String> StateDescriptionProperty = RegisterProperty<System.String>(p => p.StateDescription, BRATEREX.Library.Properties.Resources.Operation_StateDescription);
  /// <summary>
  /// It is read by fetch but excluded from insert and update, so changes made here are never
  /// written back.
  /// </summary>
  protected static IPropertyInfo<System.String> FallbackDescriptionProperty = RegisterProperty<System.String>(p => p.FallbackDescription, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
#endregion

#region Constructors

  /// <summary>
  /// Instances come only from the factory methods or from data portal deserialization.
  /// </summary>
  protected Operation()
  { /* Require use of factory methods */ }

  /// <summary>
  /// Builds an operation that is already persisted from one result row. Fetch marks it old, so it
  /// is not treated as new on save.
  /// </summary>
  protected Operation(DataMap map) : this()
  { Fetch(map); }

  protected Operation(SerializationInfo info, StreamingContext context) : base(info, context)
  { /* Use .State to transfer state from client to server or vice-versa */ }
  #endregion
  #region Object State Management

  //Reference to last new ID (for identifying new objects)
  private static int _lastNewIDOperation = 0;

  /// <summary>
  /// Initializes field values of a new object from the criteria.
  /// </summary>
  protected virtual void Create(Criteria criteria)
  {
    // Each new object takes the next negative ID, for example -1, then -2. The counter is static,
    // so IDs stay distinct across all collections in the process and never collide with positive
    // database keys.
    LoadProperty(IDOperationProperty, --_lastNewIDOperation);
    LoadProperty(IDOperationTypeProperty, criteria.IDOperationType);
    LoadProperty(IDTaskProperty, criteria.IDTask);
    LoadProperty(CreateTimeProperty, DateTimeSupport.CESTNow);
    LoadProperty(DescriptionProperty, criteria.Description);
    LoadProperty(IDUserProperty, criteria.IDUser);

    // Rules run only after every field is loaded. Running them earlier would report required
    // fields as missing while they are still unset.
    ValidationRules.CheckRules(); //Call after all fields set initially
  }

  /// <summary>
  /// Called to pass data representing object state from portal to client
  /// </summary>
  protected virtual void Fetch(DataMap map)
  {
    // Values must be loaded before MarkOld. Otherwise the loading would leave the object flagged
    // as new or dirty.
    FetchValues(map);
    MarkOld();
  }

  internal virtual void Update()
  {
      // An object with no changes in itself or in its children skips the database entirely.
      if (!IsDirty)
          return;

      // Only changes to this object's own fields call the insert/update procedure. A child-only
      // change gets past the dirty check but does not write this row.
      if (IsSelfDirty)
          base.Update("pOperation_IU", -1, true);

      // Clears the new and dirty flags so that a second Update does nothing until the object
      // changes again.
      MarkOld();
  }
  #endregion
  #region Factory Methods

  /// <summary>
  /// Creates a <see cref="Operation"/> business object for new operation specified via <see name="idOperationType"/> ID.
  /// </summary>
  /// <param name="idOperationType">Operation type ID.</param>
  /// <param name="idTask">Task (owner/parent of operation to be created) ID.</param>
  /// <param name="description">Description to be passed to the <see cref="Description"/> property.</param>
  /// <param name="idUser">User ID to be passed to <see cref="IDUser"/> property.</param>
  /// <returns></returns>
  internal static Operation New(int idOperationType, int idTask, string description, int idUser)
  {
    // The dial entry gives the concrete business object type for the operation type ID. An unknown
    // ID or an entry without a type fails here, before any reflection.
    OperationTypeEntry operationTypeEntry = (OperationTypeEntry)ToolSupport
      .GetDial("OperationTypeX")
      .GetEntry("ID", idOperationType);
    if(operationTypeEntry == null)
      throw new ArgumentException(string.Format("Unknown operation type (ID: {0})", idOperationType), "idOperationType");

    if(string.IsNullOrEmpty(operationTypeEntry.BOType))
      throw new Exception(string.Format("Operation type ID: {0}, Name: {1}, does not have specified valid business object type", operationTypeEntry.ID, operationTypeEntry.Name));

    // The type name comes from configuration, so a misspelled or missing type surfaces as the
    // exception below.
    Type operationType = TypeFactory.GetType(operationTypeEntry.BOType);

    if(operationType == null)
      throw new Exception(string.Format("Type {0} specified as business object of operation ID: {1}, Name {2} has not been found", operationTypeEntry.BOType, operationTypeEntry.ID, operationTypeEntry.Name));

    //Use reflection to call the New method of the operation type with given arguments
    return operationType.GetMethod(
                                    "New",
                                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
                                    null,
                                    new Type[] { typeof(int), typeof(int), typeof(string), typeof(int) },
                                    null
                                  )
                                  .Invoke(null, new object[] { idOperationType, idTask, description, idUser })
                                  as Operation;
  }

  /// <summary>
  /// Creates a plain base Operation. The collection uses this only for rows whose type has no
  /// specialised fetch.
  /// </summary>
  internal static Operation Get(DataMap map)
  { return new Operation(map); }
  #endregion
  #region Data Access

  /// <summary>
  /// Criteria class to be passed to DP for the create and fetch operations.
  /// </summary>
  [Serializable()]
  protected class Criteria : CriteriaBase<Criteria>
  {
    #region Static Fields

    private static IPropertyInfo<int> IDOperationTypeProperty = RegisterProperty<int>(p => p.IDOperationType);
    private static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
    private static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description);
    private static IPropertyInfo<int> IDUserProperty = RegisterProperty<int>(p => p.IDUser);
    #endregion
    #region Properties

    public int IDOperationType
    {
      get { return ReadProperty(IDOperationTypeProperty); }
      private set { LoadProperty(IDOperationTypeProperty, value); }
    }

    public int IDTask
    {
      get { return ReadProperty(IDTaskProperty); }
      private set { LoadProperty(IDTaskProperty, value); }
    }

    public string Description
    {
      get { return ReadProperty(DescriptionProperty); }
      private set { LoadProperty(DescriptionProperty, value); }
    }

    public int IDUser
    {
      get { return ReadProperty(IDUserProperty); }
      private set { LoadProperty(IDUserProperty, value); }
    }
    #endregion
    #region Abstract

    public Criteria(int idOperationType, int idTask, string description, int idUser)
    {
      IDOperationType = idOperationType;
      IDTask = idTask;
      Description = description;
      IDUser = idUser;
    }

    private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
    { }
    #endregion
  }
  #endregion
#region Public Properties

/// <summary>
/// <see cref="Common.Operation"/> ID. Key.
/// </summary>
public int IDOperation
{
  get { return ReadProperty(IDOperationProperty); }
}

/// <summary>
/// <see cref="Common.OperationType"/> ID.
/// </summary>
public int IDOperationType
{
  get { return ReadProperty(IDOperationTypeProperty); }
}

/// <summary>
/// <see cref="Common.OperationType.Icon"/> corresponding to ID specified in <see cref="IDOperationTypeProperty"/>.
/// </summary>
public string IDOperationTypeIcon
{
  get
  {
    // int.MinValue means no type is set. In that case a fixed icon key is returned instead of a
    // dial lookup.
    var entry = IDOperationType != int.MinValue ? ToolSupport
      .GetDial("OperationTypeX").GetEntry("ID", IDOperationType) : null;
    return entry != null ? entry.GetPropertyValue("Icon").ToString() : "ID:0016";
  }
}

/// <summary>
/// <see cref="Common.OperationType.Name"/> corresponding to ID specified in <see cref="IDOperationTypeProperty"/>
/// </summary>
public string IDOperationTypeName
{
  // Returns an empty name when no type is set. Otherwise the name is read from the dial entry for
  // the current type ID.
  get
  {
    var entry = IDOperationType != int.MinValue ? ToolSupport.GetDial("OperationTypeX").GetEntry("ID", IDOperationType) : null;
    return entry != null ? entry.GetPropertyValue("Name").ToString() : string.Empty;
  }
}

/// <summary>
/// <see cref="Common.Task"/> ID.
/// </summary>
public int IDTask
{
  get { return ReadProperty(IDTaskProperty); }
  // Internal so the owning collection can re-point its operations when the task ID changes, for
  // example after the task is first saved.
  internal set { LoadProperty(IDTaskProperty, value); }
}

/// <summary>
/// Creation time of <see cref="Common.Operation"/>.
/// </summary>
public DateTime CreateTime
{
  get { return ReadProperty(CreateTimeProperty); }
}

/// <summary>
/// Description of <see cref="Common.Operation"/>.
/// </summary>
public string Description
{
  get { return ReadProperty(DescriptionProperty); }
  set { SetProperty(DescriptionProperty, value); }
}

/// <summary>
/// <see cref="User"/> ID.
/// </summary>
public int IDUser
{
  get { return ReadProperty(IDUserProperty); }
  set { SetProperty(IDUserProperty, value); }
}

/// <summary>
/// Current <see cref="Common.Operation"/> state ID.
/// </summary>
public int IDState
{
  get { return ReadProperty(IDStateProperty); }
  set { SetProperty(IDStateProperty, value); }
}

/// <summary>
/// Current <see cref="Common.Operation"/> state description.
/// </summary>
public string StateDescription
{
  get { return ReadProperty(StateDescriptionProperty); }
  set { SetProperty(StateDescriptionProperty, value); }
}

/// <summary>
/// Fallback description used when <see cref="Common.OperationType"/> and or <see cref="Common.OperationState"/> are missing or unsynchronized.
/// </summary>
public string FallbackDescription
{
  get { return ReadProperty(FallbackDescriptionProperty); }
}

/// <summary>
/// Derived operation types override these to forbid confirming or cancelling. The base allows both.
/// </summary>
protected virtual bool IsConfirmable { get { return true; } }
protected virtual bool IsCancelable { get { return true; } }

/// <summary>
/// Null when the operation is not inside a collection. The Can methods rely on this to refuse.
/// </summary>
internal OperationCollection OperationCollection { get { return Parent as OperationCollection; } }
#endregion
#region Overrides

public virtual Dictionary<string, object> GetOperationParameters()
{
  return new Dictionary<string, object>();
}

public virtual void InitOperation(Dictionary<string, object> parameters)
{ }

public virtual void ProcessOperation()
{ }

public virtual void ConfirmOperation()
{ }

public virtual void CancelOperation()
{
  // Only an unsaved operation is dropped from its collection. A persisted one stays, and derived
  // types decide what cancelling means for it.
  if(IsNew)
    OperationCollection.Remove(this);
}

public bool CanConfirmOperation()
{
  // Confirming needs both a collection and an owning task. A detached operation is never
  // confirmable.
  if(OperationCollection == null) 
    return false;
  if(OperationCollection.Task == null)
    return false;

  // Only new or changed operations that pass validation may be confirmed, and then only if the
  // type allows it.
  if((IsNew || IsDirty) && IsValid)
    return IsConfirmable;
  return false;
}

public bool CanCancelOperation()
{
  if(OperationCollection == null) 
    return false;
  return IsCancelable;
}
  #endregion
  #region Common Rules

  protected override void AddBusinessRules()
  {
    base.AddBusinessRules();

    // Type, task and user must each carry a value before the object is valid. A new object built
    // with missing criteria therefore starts out invalid.
    ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDOperationTypeProperty));
    ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDTaskProperty));
    ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDUserProperty));
  }

  #endregion
  }
}
