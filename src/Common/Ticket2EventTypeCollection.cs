/*
 * Holds all ticket/event-type links for one ticket and is the root object that creates, loads and
 * saves them. New and Get run Create or Fetch in place when already on the server and otherwise go
 * through the client DataPortal, which reaches the same methods via the DataPortalCreate and
 * DataPortalFetch overrides. Fetch reads rows with the pTicket2EventType_S procedure and turns
 * each into a child through Ticket2EventType.Get. Saving goes through DataPortalUpdate, which runs
 * each child's own Update inside a transaction scope.
 */
using System;
using AvalancheX;
using AvalancheX.Data;
using System.Runtime.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using AvalancheX.Services;
using AvalancheX.Serialization;
using System.Dynamic;

namespace VELVITO.Library.Common
{
  [Serializable]
  [RunLocal(AvalancheX.Transport.DataPortalOperation.Create)]
  public sealed class Ticket2EventTypeCollection
   : AvalancheX.BusinessListBase<Ticket2EventTypeCollection, Ticket2EventType>
  {
    #region Business Properties

    /// <summary>
    /// Int32.MinValue until Create, Fetch, state restore or the IDTicket setter sets it; AddNew
    /// stamps this value on new children. As a plain field it is carried across serialization by
    /// OnGetState and OnSetState.
    /// </summary>
    private int _idTicket = Int32.MinValue;

    public int IDTicket
    {
      get { return _idTicket; }
      // Assigning it rewrites IDTicket on every child already in the list, so the list and its
      // items hold one ticket ID.
      set
      {
        _idTicket = value;
        foreach (var item in this)
          item.IDTicket = _idTicket;
      }
    }

    #endregion

    #region Factory Methods

    /// <summary>
    /// Adds a child for the list's current ticket; the defaults match Ticket2EventType.New, so
    /// leaving idOperation at Int32.MinValue gives the child an empty operation list.
    /// </summary>
    public Ticket2EventType AddNew(int idEventType, int idState = 0, int idOperation = Int32.MinValue)
    {
      var obj = Ticket2EventType.New(_idTicket, idEventType, idState, idOperation);
      Add(obj);
      return obj;
    }

    #endregion

    #region Factory Methods

    public static Ticket2EventTypeCollection New(int idTicket)
    {
      return New(new Criteria(idTicket));
    }

    private static Ticket2EventTypeCollection New(Criteria criteria)
    {
      if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
      {
        var list = new Ticket2EventTypeCollection();
        list.Create(criteria);
        return list;
      }
      else
        return AvalancheX.Transport.Client.DataPortal.Create<Ticket2EventTypeCollection>(criteria);
    }

    /// <summary>
    /// Always goes through the asynchronous data portal, even on the server; the result arrives in
    /// callback.
    /// </summary>
    public static void Get(EventHandler<DataPortalResult<Ticket2EventTypeCollection>> callback, int idTicket)
    {
      AvalancheX.Transport.Client.DataPortal.BeginFetch<Ticket2EventTypeCollection>(new Criteria(idTicket), callback);
    }

    public static Ticket2EventTypeCollection Get(int idTicket)
    {
      return Get(new Criteria(idTicket));
    }

    private static Ticket2EventTypeCollection Get(Criteria criteria)
    {
      if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
      {
        var list = new Ticket2EventTypeCollection();
        list.Fetch(criteria);
        return list;
      }
      else
        return AvalancheX.Transport.Client.DataPortal.Fetch<Ticket2EventTypeCollection>(criteria);
    }

    #endregion

    #region Constructor
    private Ticket2EventTypeCollection()
    { /*Require use of factory methods*/ }
    #endregion

    #region Serialization Support

    private Ticket2EventTypeCollection(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    protected override void OnGetState(SerializationInfo info)
    {
      base.OnGetState(info);
      info.AddValue("_idTicket", _idTicket);
    }

    protected override void OnSetState(SerializationInfo info)
    {
      base.OnSetState(info);
      // When the restored state has no _idTicket entry, the field keeps its initial
      // Int32.MinValue.
      if (info.GetNameSet().Contains("_idTicket"))
        _idTicket = info.GetValue<int>("_idTicket");
    }

    #endregion

    #region Data Access
    [Serializable]
    private sealed class Criteria
      : AvalancheX.CriteriaBase<Criteria>
    {
      private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
      public int IDTicket
      {
        get { return ReadProperty<int>(IDTicketProperty); }
        private set { LoadProperty<int>(IDTicketProperty, value); }
      }
      public Criteria(int idTicket)
      {
        IDTicket = idTicket;
      }

      private Criteria(SerializationInfo info, StreamingContext context)
        : base(info, context)
      { }
    }

    private void Create(Criteria criteria)
    {
      _idTicket = criteria.IDTicket;
    }

    private void Fetch(Criteria criteria)
    {
      _idTicket = criteria.IDTicket;
      // Runs pTicket2EventType_S with the criteria and builds one child per returned row via
      // Ticket2EventType.Get.
      Fetch("pTicket2EventType_S",
        criteria, Ticket2EventType.Get, -1);
    }

    public void Update()
    {
      // Each child checks its own dirty flags, so unchanged items make no database call.
      using (CollectionChangedBatch())
      {
        // Loop through the list
        foreach (Ticket2EventType item in this)
          item.Update();
      }
    }

    #endregion

    #region DataPortal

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
      // Complete is reached only if every child update returns without throwing; an exception
      // leaves the scope uncompleted when it is disposed.
      using (var tran = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        Update();
        tran.Complete();
      }
    }

    #endregion
  }
}
