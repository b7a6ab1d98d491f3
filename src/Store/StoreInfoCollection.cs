/*
 * Builds filtered lists of StoreInfo items from the dial named "StoreInfoDialX", keyed by a
 * contact id. The public Get overloads pack their arguments into the private Criteria. The
 * synchronous overloads go through the private Get(Criteria), which fills the list in place on the
 * server and otherwise calls DataPortal.Fetch; the callback overload uses DataPortal.BeginFetch.
 * DataPortalFetch casts its argument back to Criteria and runs the same Fetch. In Criteria,
 * int.MinValue for IDStoreRole or IDStock switches that filter off.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Store
{
  [Serializable]
  public sealed class StoreInfoCollection : BusinessListBase<StoreInfoCollection, StoreInfo>
  {
    [Serializable]
    private sealed class Criteria : CriteriaBase<Criteria>
    {
      private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
      private static IPropertyInfo<int> IDStoreRoleProperty = RegisterProperty<int>(p => p.IDStoreRole);
      private static IPropertyInfo<bool> AllowStoreWithoutEvalProperty = RegisterProperty<bool>(p => p.AllowStoreWithoutEval);
      private static IPropertyInfo<bool> AllowStoreDescriptorTypeProperty = RegisterProperty<bool>(p => p.AllowStoreDescriptorType);
      private static IPropertyInfo<bool> AddEmptyItemProperty = RegisterProperty<bool>(p => p.AddEmptyItem);
      private static IPropertyInfo<int> IDStockProperty = RegisterProperty<int>(p => p.IDStock);

      public int IDStock
      {
        get { return ReadProperty(IDStockProperty); }
        private set { LoadProperty(IDStockProperty, value); }
      }

      public bool AddEmptyItem
      {
        get { return ReadProperty(AddEmptyItemProperty); }
        private set { LoadProperty(AddEmptyItemProperty, value); }
      }

      public bool AllowStoreDescriptorType
      {
        get { return ReadProperty(AllowStoreDescriptorTypeProperty); }
        private set { LoadProperty(AllowStoreDescriptorTypeProperty, value); }
      }

      public bool AllowStoreWithoutEval
      {
        get { return ReadProperty(AllowStoreWithoutEvalProperty); }
        private set { LoadProperty(AllowStoreWithoutEvalProperty, value); }
      }

      public int IDStoreRole
      {
        get { return ReadProperty(IDStoreRoleProperty); }
        private set { LoadProperty(IDStoreRoleProperty, value); }
      }

      public int IDContact
      {
        get { return ReadProperty(IDContactProperty); }
        private set { LoadProperty(IDContactProperty, value); }
      }

      public Criteria(int idContact, int idStoreRole, bool allowStoreWithoutEval, bool allowStoreDescriptorType, bool addEmptyItem, int idStock)
      {
        IDContact = idContact;
        IDStoreRole = idStoreRole;
        AllowStoreWithoutEval = allowStoreWithoutEval;
        AllowStoreDescriptorType = allowStoreDescriptorType;
        AddEmptyItem = addEmptyItem;
        IDStock = idStock;
      }

      private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
      {
      }
    }

    public static int DefaultStoreAvailableIDStore { get; set; } = int.MinValue;
    public static int DefaultStoreDiffIDStore { get; set; } = int.MinValue;
    /// <summary>
    /// Asynchronous variant whose result arrives through callback; the stock filter is always off
    /// here because IDStock is passed as int.MinValue.
    /// </summary>
    public static void Get(EventHandler<DataPortalResult<StoreInfoCollection>> callback, int idContact, int idStoreRole, bool allowStoreWithoutEval, bool allowStoreDescriptorType, bool addEmptyItem = false)
    {
      DataPortal.BeginFetch(new Criteria(idContact, idStoreRole, allowStoreWithoutEval, allowStoreDescriptorType, addEmptyItem, int.MinValue), callback);
    }

    /// <summary>
    /// Role filter is off; idStock defaults to int.MinValue, which turns the stock filter off as
    /// well.
    /// </summary>
    public static StoreInfoCollection Get(int idContact, bool allowStoreWithoutEval, bool allowStoreDescriptorType, bool addEmptyItem = false, int idStock = int.MinValue)
    {
      return Get(new Criteria(idContact, int.MinValue, allowStoreWithoutEval, allowStoreDescriptorType, addEmptyItem, idStock));
    }

    public static StoreInfoCollection Get(int idContact, int idStoreRole, bool allowStoreWithoutEval, bool allowStoreDescriptorType, bool addEmptyItem = false)
    {
      return Get(new Criteria(idContact, idStoreRole, allowStoreWithoutEval, allowStoreDescriptorType, addEmptyItem, int.MinValue));
    }

    /// <summary>
    /// Both allow flags are passed as true, so only the branch and stock filters apply. For
    /// idContact 7 and idStock 3, every dial entry with IDBranch 7 and IDStock 3 is returned,
    /// whatever its role, evaluation or descriptor type.
    /// </summary>
    public static StoreInfoCollection Get(int idContact, int idStock, bool addEmptyItem = false)
    {
      return Get(new Criteria(idContact, int.MinValue, true, true, addEmptyItem, idStock));
    }

    private static StoreInfoCollection Get(Criteria criteria)
    {
      // On the server the list is filled directly; anywhere else DataPortal.Fetch builds and
      // returns it.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        StoreInfoCollection ret = new StoreInfoCollection();
        ret.Fetch(criteria);
        return ret;
      }
      else
      {
        return DataPortal.Fetch<StoreInfoCollection>(criteria);
      }
    }

    private StoreInfoCollection()
    {
    }

    private StoreInfoCollection(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// An entry must pass all five tests. IDBranch must equal the contact id. The role must match
    /// unless the criteria role is int.MinValue. When AllowStoreWithoutEval is false, the entry
    /// needs a set IDStoreEval. When AllowStoreDescriptorType is false, it must have no
    /// IDStoreDescriptorType. The stock must match unless the criteria IDStock is int.MinValue.
    /// Matches are added in dial order, without IDStoreType and IDBranch.
    /// </summary>
    private void Fetch(Criteria criteria)
    {
      foreach (StoreInfoDialEntry dialEntry in (ToolSupport.GetDial("StoreInfoDialX") as StoreInfoDial).Where(p => 
        p.IDBranch == criteria.IDContact
        && (criteria.IDStoreRole == int.MinValue || p.IDStoreRole == criteria.IDStoreRole)
        && (criteria.AllowStoreWithoutEval || p.IDStoreEval != int.MinValue)
        && (criteria.AllowStoreDescriptorType || p.IDStoreDescriptorType == int.MinValue)
        && (criteria.IDStock == int.MinValue || p.IDStock == criteria.IDStock)))
      {
        Add(StoreInfo.Get(dialEntry.ID, dialEntry.IDStoreRole, dialEntry.IDStoreEval, dialEntry.IDStoreDescriptorType, dialEntry.StoreTypeCode, dialEntry.StoreTypeName, dialEntry.StockCode, dialEntry.StockName, dialEntry.StoreEvalName, dialEntry.IDCurrency, dialEntry.IsDefault, dialEntry.IDStock, dialEntry.IDContactLocationRoot));
      }
      
      // The placeholder goes last, after all matches. It is added even when nothing matched, which
      // gives a one-item list.
      if (criteria.AddEmptyItem)
        Add(StoreInfo.Empty());
    }

    /// <summary>
    /// Any criteria object that reaches this override must be a Criteria, or the cast throws
    /// InvalidCastException.
    /// </summary>
    protected override void DataPortalFetch(object criteria)
    {
      Fetch((Criteria)criteria);
    }
  }
}
