/*
 * Holds the operations of one task and loads, creates and saves them through the data portal.
 * Static factories either build the collection in place when running as client or go through the
 * data portal, which calls back into the private Create or Fetch. Fetch reads every operation row
 * once, keeps plain rows as base Operation objects and sends email and SMS rows to a second,
 * type-specific fetch. The task ID in _idTask is sent with serialized state and is stamped on new
 * and existing operations. Update saves each child inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Security.Permissions;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Transport;
using AvalancheX.Validation;
using System.Linq;
using System.Threading.Tasks;

namespace VELVITO.Library.Common
{
[Serializable()]
[RunLocal()]
public sealed class OperationCollection : BusinessListBase<OperationCollection, Operation>
  {

#region Constructors

  private OperationCollection()
  { /* Require use of factory methods */ }

  private OperationCollection(SerializationInfo info, StreamingContext context) : base(info, context)
  { }
  #endregion
  #region State Management

  protected override void OnGetState(SerializationInfo info)
  {
    base.OnGetState(info);
    info.AddValue("_idTask", _idTask);
  }

  protected override void OnSetState(SerializationInfo info)
  {
    base.OnSetState(info);
    // The key is checked first so that state without "_idTask" leaves the field at its
    // int.MinValue default and does not throw.
    if(info.GetNameSet().Contains("_idTask"))
      _idTask = info.GetValue<int>("_idTask");
  }
  #endregion
  /// <summary>
  /// Stays int.MinValue until Create, Fetch, deserialization or the IDTask setter assigns a task.
  /// </summary>
  private int _idTask = System.Int32.MinValue;

#region Overrides

    /// <summary>
    /// Initializes a new empty collection
    /// </summary>
    /// <param name="criteria">Criteria holding the task identifier</param>
    private void Create(Criteria criteria)
    {
        _idTask = criteria.IDTask;
    }


    /// <summary>
    /// Loads the operations of the task, fetching typed operations with their additional data
    /// </summary>
    /// <param name="criteria">Criteria</param>
    private void Fetch(Criteria criteria)
    {
        IPersister persister = ServiceProvider.GetService<IPersister>();
        DataMapping[] resultMappings = DataMapper.GetMappings<PropertyMetadata.Fetch>(this);
        DataMap parameters = criteria.GetParameters();
        DataMap[] resultset = persister.Fetch("pOperation_S", resultMappings, parameters, -1);

        // Maps an operation type ID to the stored procedure, row factory and extra property list
        // used for that type's second fetch; capacity 2 matches the two typed cases below.
        Dictionary<int, (string StoredProcedure, Func<DataMap, Operation> Get, Func<IPropertyInfo[]> GetAdditionalProperties)> typedFetchList =
          new Dictionary<int, (string StoredProcedure, Func<DataMap, Operation> Get, Func<IPropertyInfo[]> GetAdditionalProperties)>(2);

        // Adds the entry only when the key is absent and returns the passed value either way, so
        // many email rows still register the email fetch once.
        Func<int, (string StoredProcedure, Func<DataMap, Operation> Get, Func<IPropertyInfo[]> GetAdditionalProperties), (string StoredProcedure, Func<DataMap, Operation> Get, Func<IPropertyInfo[]> GetAdditionalProperties)>
          addOrGetExisting = (key, value) => typedFetchList.ContainsKey(key) ? value : typedFetchList[key] = value;

        _idTask = criteria.IDTask;

        // Every row of the first result set is added inside one batch of collection-change
        // notifications.
        using (CollectionChangedBatch(false))
        {
            for(int resultsetIndex = 0; resultsetIndex < resultset.Length; resultsetIndex++)
            {
                DataMap current = resultset[resultsetIndex];
                object value = current["IDOperationType"];
                // Rows whose IDOperationType is not a boxed int skip the switch and are added as
                // base Operation objects.
                if (value is int intValue)
                    switch (intValue)
                    {
                        // For example, three rows of type 100 and one of type 7 register only the
                        // email fetch once and add just the type 7 row here; the email rows are
                        // loaded later by the typed fetch.
                        case 100:
                          addOrGetExisting.Invoke(100, ("pOperationEMail_S",
                                OperationEMail.Get, OperationEMail.GetAdditionalProperties));
                            // continue skips the Add below, so a typed row is not also kept as a
                            // base Operation.
                            continue;
                        case 140:
                          addOrGetExisting.Invoke(140, ("pOperationSMS_S",
                                OperationSMS.Get, OperationSMS.GetAdditionalProperties));
                            continue;
                    }
                Add(Operation.Get(current));
            }
        }

        // Runs once per distinct typed operation type, with the same parameters as the first
        // query. The column mappings join the base Operation mappings with the type's extra
        // properties, and the type's Get is passed as the row factory.
        foreach (var item in typedFetchList)
        {
            base.Fetch(ApplicationContext.DefaultConnectionStringCode, item.Value.StoredProcedure, -1,
                resultMappings.Union(DataMapper.GetMappings<PropertyMetadata.Fetch>(item.Value.GetAdditionalProperties())).ToArray(), parameters, item.Value.Get);
        }
    }
  #endregion
  #region State Management

  /// <summary>
  /// Operation.Update returns early when an operation is not dirty and writes only self-dirty ones,
  /// so clean children cost no database call.
  /// </summary>
  internal void Update()
  {
      using (CollectionChangedBatch(false))
      {
          foreach (Operation operation in this)
              operation.Update();
      }
  }

  #endregion

  #region Data Access

  protected override void DataPortalCreate(object criteria)
  {
    Create((Criteria)criteria);
  }

  protected override void DataPortalFetch(object criteria)
  {
    Fetch((Criteria)criteria);
  }

  protected override void DataPortalUpdate()
  {
    // Complete is reached only when every child Update returns without throwing, so all operation
    // writes share one transaction.
    using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
    {
      Update();
      transactionScope.Complete();
    }
  }

  /// <summary>
  /// Criteria class to be passed to DP for the fetch operations.
  /// </summary>
  [Serializable()]
  private sealed class Criteria : CriteriaBase<Criteria>
  {
    #region Static Fields

    private static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
    /// <summary>
    /// Factories that do not target a single operation pass int.MinValue here; GetAsync is the only
    /// caller that supplies a real operation ID.
    /// </summary>
    private static IPropertyInfo<int> IDOperationProperty = RegisterProperty<int>(p => p.IDOperation);
    #endregion
    #region Properties

    public int IDTask
    {
      get { return ReadProperty(IDTaskProperty); }
      private set { LoadProperty(IDTaskProperty, value); }
    }

    public int IDOperation
    {
      get { return ReadProperty(IDOperationProperty); }
      private set { LoadProperty(IDOperationProperty, value); }
    }
    #endregion
    #region Abstract

    public Criteria(int idTask, int idOperation)
    {
      IDTask = idTask;
      IDOperation = idOperation;
    }

    private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
    { }
    #endregion
  }
  #endregion
    #region Public Properties

    public Operation AddNew(int idOperationType, string description, int idUser)
    {
        // Operation.New looks up the concrete operation class for the type ID and calls its static
        // New by reflection. It throws ArgumentException for an unknown type, so nothing is added
        // to the collection in that case.
        Operation newOperation = Operation.New(idOperationType, _idTask, description, idUser);
        Add(newOperation);
        return newOperation;
    }

    /// <summary>
    /// Setting the ID also overwrites IDTask on every operation already in the list, so children
    /// always follow the collection's task.
    /// </summary>
    internal int IDTask
    {
        get { return _idTask; }
        set
        {
            _idTask = value;
            foreach(Operation operation in this)
                operation.IDTask = _idTask;
        }
    }

    /// <summary>
    /// Null when the parent is not a Task; Operation.CanConfirmOperation then returns false.
    /// </summary>
    internal Task Task { get { return Parent as Task; } }
    #endregion
    #region Factory Methods

    /// <summary>
    /// Creates a <see cref="OperationCollection"/> business object for specified <see cref="Task"/> identifier. No data are loaded from DBMS.
    /// </summary>
    public static OperationCollection New(int idTask)
    {
        // New(int) loads no data; Create only records the task ID, so the collection starts empty.
        return New(new Criteria(idTask, int.MinValue));
    }
    /// <summary>
    /// Creates a new <see cref="OperationCollection"/> business object based on the supplied criteria.
    /// </summary>
    /// <param name="criteria"></param>
    /// <returns></returns>
    private static OperationCollection New(Criteria criteria)
    {
        if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client) // Run method locally
        {
            OperationCollection result = new OperationCollection();
            result.Create(criteria);
            return result;
        }
        else
            return DataPortal.Create<OperationCollection>(criteria);
    }

    /// <summary>
    /// Fetches a <see cref="OperationCollection"/> business object for specified <see cref="Task"/> identifier asynchronously.
    /// </summary>
    public static void Get(EventHandler<DataPortalResult<OperationCollection>> callback, int idTask)
    {
        // The result or error reaches the caller through the callback, not a return value.
        DataPortal.BeginFetch<OperationCollection>(
            new Criteria(idTask, int.MinValue),
            callback);
    }


    /// <summary>
    /// Fetches a <see cref="OperationCollection"/> business object for specified <see cref="Task"/> identifier.
    /// </summary>
    public static OperationCollection Get(int idTask)
    {
        return Get(new Criteria(idTask, int.MinValue));
    }

    /// <summary>
    /// Fetches a new <see cref="OperationCollection"/> business object based on the supplied criteria.
    /// </summary>
    /// <param name="criteria"></param>
    /// <returns></returns>
    private static OperationCollection Get(Criteria criteria)
    {
        if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client) // Run method locally
        {
            OperationCollection result = new OperationCollection();
            result.Fetch(criteria);
            return result;
        }
        else
            return DataPortal.Fetch<OperationCollection>(criteria);
    }

    /// <summary>
    /// Asynchronousy fetches a <see cref="OperationCollection"/> business object for specified <see cref="Task"/> and <see cref="Operation"/> identifiers.
    /// </summary>
    public static Task<OperationCollection> GetAsync(int idTask, int idOperation)
    {
        return GetAsync(new Criteria(idTask, idOperation));
    }


    /// <summary>
    /// Asynchronously fetches a new <see cref="OperationCollection"/> business object based on the supplied criteria.
    /// </summary>
    /// <param name="criteria"></param>
    /// <returns></returns>
    private static Task<OperationCollection> GetAsync(Criteria criteria)
    {
        // On the client the synchronous Fetch runs on a thread-pool task, so the database calls do
        // not block the caller.
        if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client) // Run method locally
            return System.Threading.Tasks.Task.Run(() =>
            {
                OperationCollection result = new OperationCollection();
                result.Fetch(criteria);
                return result;
            });
        else
            return DataPortal.FetchAsync<OperationCollection>(criteria);
    }
  #endregion
  }
}
