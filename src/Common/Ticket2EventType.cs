/*
 * Represents one link between a ticket and an event type, with a state and a list of operation
 * IDs. It is a child object that Ticket2EventTypeCollection creates with New and loads row by row
 * with Get. New copies its arguments through a Criteria into the registered properties and runs
 * the validation rules. Get hands a DataMap to Fetch, which fills the fields, turns the stored XML
 * of operation IDs into a List<int> and marks the object old. Update writes through the
 * pTicket2EventType_IU procedure only when the object itself has changes, passing the operation
 * list as an int array.
 */
using System;
using AvalancheX;
using AvalancheX.Data;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.IO;
using AvalancheX.Services;
using System.Dynamic;

namespace VELVITO.Library.Common
{
  [Serializable]
  public sealed class Ticket2EventType
   : AvalancheX.BusinessBase<Ticket2EventType>
  {
    #region Business Properties

    /// <summary>
    /// The setter uses LoadProperty, unlike IDState which uses SetProperty; the collection's
    /// IDTicket setter assigns it on every child in the list.
    /// </summary>
    private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
    public int IDTicket
    {
      get { return ReadProperty<int>(IDTicketProperty); }
      set { LoadProperty<int>(IDTicketProperty, value); }
    }

    /// <summary>
    /// Has no setter, so its value comes only from Create or from the fetched DataMap.
    /// </summary>
    private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEventTypeProperty = RegisterProperty<int>(p => p.IDEventType);
    public int IDEventType
    {
      get { return ReadProperty<int>(IDEventTypeProperty); }
    }

    private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
    public int IDState
    {
      get { return ReadProperty<int>(IDStateProperty); }
      set { SetProperty(IDStateProperty, value); }
    }

    /// <summary>
    /// Holds the operation IDs as XML text as read from the database; its metadata has
    /// Insert(false) and Update(false), and Fetch parses it into IDOperationTable.
    /// </summary>
    private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> IDOperationXmlProperty = RegisterProperty<string>(p => p.IDOperationXml, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
    public string IDOperationXml
    {
      get { return ReadProperty<string>(IDOperationXmlProperty); }
    }

    /// <summary>
    /// The in-memory list of operation IDs; its metadata has Fetch(false), Insert(false) and
    /// Update(false), and it is filled by hand in Create and Fetch and sent by hand in Update as an
    /// array.
    /// </summary>
    private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<List<int>> IDOperationTableProperty = RegisterProperty<List<int>>(p => p.IDOperationTable, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
    public List<int> IDOperationTable
    {
      get { return ReadProperty<List<int>>(IDOperationTableProperty); }
      set { SetProperty(IDOperationTableProperty, value); }
    }

    #endregion

    #region Business rules

    /// <summary>
    /// Requires values for ticket, event type and state; Create runs these rules at its end, so a
    /// new object's broken rules reflect the values it was made with.
    /// </summary>
    protected override void AddBusinessRules()
    {
      ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<int>, new AvalancheX.Validation.RuleArgs(IDTicketProperty));
      ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<int>, new AvalancheX.Validation.RuleArgs(IDEventTypeProperty));
      ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<int>, new AvalancheX.Validation.RuleArgs(IDStateProperty));
    }
    #endregion

    #region Factory Methods

    /// <summary>
    /// idOperation defaults to Int32.MinValue, which Create reads as no operation: New(7, 3) gives
    /// state 0 and an empty IDOperationTable, while New(7, 3, 1, 42) gives state 1 and [42].
    /// </summary>
    public static Ticket2EventType New(int idTicket, int idEventType, int idState = 0, int idOperation = Int32.MinValue)
    {
      var obj = new Ticket2EventType();
      obj.Create(new Criteria(idTicket, idEventType, idState, idOperation));
      return obj;
    }

    // called to convert a DataMap into a new instance of the object
    internal static Ticket2EventType Get(AvalancheX.Data.DataMap map)
    {
      return new Ticket2EventType(map);
    }

    #endregion

    #region Constructor
    /// <summary>
    /// Chains to the parameterless constructor, then loads the row through Fetch.
    /// </summary>
    private Ticket2EventType(AvalancheX.Data.DataMap map)
      : this()
    {
      Fetch(map);
    }

    private Ticket2EventType()
    { /*Require use of factory methods*/ }

    #endregion

    #region Serialization Support

    private Ticket2EventType(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    #endregion

    #region Data Access
    [Serializable]
    private class Criteria
      : AvalancheX.CriteriaBase<Criteria>
    {
      private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
      public int IDTicket
      {
        get { return ReadProperty<int>(IDTicketProperty); }
        private set { LoadProperty<int>(IDTicketProperty, value); }
      }

      private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEventTypeProperty = RegisterProperty<int>(p => p.IDEventType);
      public int IDEventType
      {
        get { return ReadProperty<int>(IDEventTypeProperty); }
        private set { LoadProperty<int>(IDEventTypeProperty, value); }
      }

      private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
      public int IDState
      {
        get { return ReadProperty<int>(IDStateProperty); }
        private set { LoadProperty<int>(IDStateProperty, value); }
      }

      private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDOperationProperty = RegisterProperty<int>(p => p.IDOperation);
      public int IDOperation
      {
        get { return ReadProperty<int>(IDOperationProperty); }
        private set { LoadProperty<int>(IDOperationProperty, value); }
      }

      public Criteria(int idTicket, int idEventType, int idState, int idOperation)
      {
        IDTicket = idTicket;
        IDEventType = idEventType;
        IDState = idState;
        IDOperation = idOperation;
      }

      private Criteria(SerializationInfo info, StreamingContext context)
        : base(info, context)
      { }
    }

    private void Create(Criteria criteria)
    {
      LoadProperty<int>(IDTicketProperty, criteria.IDTicket);
      LoadProperty<int>(IDEventTypeProperty, criteria.IDEventType);
      LoadProperty<int>(IDStateProperty, criteria.IDState);
      // The list is created even when no operation is given, so IDOperationTable is never null
      // after Create and callers can add to it directly.
      LoadProperty<List<int>>(IDOperationTableProperty, new List<int>());
      // Int32.MinValue is the no-operation marker; any other value, including 0 or a negative
      // number, is added.
      if (criteria.IDOperation != Int32.MinValue)
        IDOperationTable.Add(criteria.IDOperation);
      ValidationRules.CheckRules();
    }

    private void Fetch(AvalancheX.Data.DataMap map)
    {
      FetchValues(map);

      // A null or empty string gives an empty list rather than null.
      if (!String.IsNullOrEmpty(IDOperationXml))
      {
        // Each ID element anywhere in the document becomes one entry, in document order:
        // <Ops><ID>4</ID><ID>9</ID></Ops> gives [4, 9]. Malformed XML throws from XDocument.Parse
        // and a non-integer ID value throws from Int32.Parse.
        LoadProperty<List<int>>(IDOperationTableProperty, XDocument.Parse(IDOperationXml).Descendants("ID").Select(p => Int32.Parse(p.Value)).ToList());
      }
      else
      {
        LoadProperty<List<int>>(IDOperationTableProperty, new List<int>());
      }


      // Marks the loaded object as existing rather than new, after all fields and the operation
      // list are in place.
      MarkOld();
    }

    internal void Update()
    {
      // if we're not dirty then don't update the database
      if (!this.IsDirty) return;

      // IsDirty can be true while IsSelfDirty is false; only the object's own changes lead to the
      // procedure call.
      if (this.IsSelfDirty)
      {
        var dm = new AvalancheX.Data.DataMap()
        .Add(IDOperationTableProperty, IDOperationTable.ToArray());

        Update("pTicket2EventType_IU", dm, -1, true);
      }

      // Runs whether or not the procedure was called, so every call that gets past the IsDirty
      // check leaves the object marked old.
      MarkOld();
    }

    #endregion
  }
}
