/*
 * Describes one read-only row of the store dial: role, evaluation, descriptor type, store type,
 * stock, currency, default flag, branch and location root. Rows are built either from a DataMap,
 * which is handed unchanged to the DialEntryBase constructor, or blank through New.
 * StoreInfoCollection filters these entries by IDBranch, IDStoreRole, IDStoreEval,
 * IDStoreDescriptorType and IDStock, then copies the rest into StoreInfo objects.
 */
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.Store
{
  [Serializable]
  public sealed class StoreInfoDialEntry : DialEntryBase<StoreInfoDialEntry>
  {
    /// <summary>
    /// No code in this class loads these properties, so their values come only from what the base
    /// constructor does with the map.
    /// </summary>
    private static IPropertyInfo<int> IDStoreRoleProperty = RegisterProperty<int>(p => p.IDStoreRole);
    private static IPropertyInfo<int> IDStoreEvalProperty = RegisterProperty<int>(p => p.IDStoreEval);
    private static IPropertyInfo<int> IDStoreDescriptorTypeProperty = RegisterProperty<int>(p => p.IDStoreDescriptorType);
    /// <summary>
    /// Not passed on to StoreInfo, which carries only the store type code and name.
    /// </summary>
    private static IPropertyInfo<int> IDStoreTypeProperty = RegisterProperty<int>(p => p.IDStoreType);
    private static IPropertyInfo<string> StoreTypeCodeProperty = RegisterProperty<string>(p => p.StoreTypeCode);
    private static IPropertyInfo<string> StoreTypeNameProperty = RegisterProperty<string>(p => p.StoreTypeName);
    private static IPropertyInfo<string> StockCodeProperty = RegisterProperty<string>(p => p.StockCode);
    private static IPropertyInfo<string> StockNameProperty = RegisterProperty<string>(p => p.StockName);
    private static IPropertyInfo<string> StoreEvalNameProperty = RegisterProperty<string>(p => p.StoreEvalName);
    private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
    private static IPropertyInfo<bool> IsDefaultProperty = RegisterProperty<bool>(p => p.IsDefault);
    private static IPropertyInfo<int> IDStockProperty = RegisterProperty<int>(p => p.IDStock);
    private static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);
    private static IPropertyInfo<int> IDContactLocationRootProperty = RegisterProperty<int>(p => p.IDContactLocationRoot);

    public int IDStoreRole
    {
      get { return ReadProperty(IDStoreRoleProperty); }
    }

    public int IDStoreEval
    {
      get { return ReadProperty(IDStoreEvalProperty); }
    }

    public int IDStoreDescriptorType
    {
      get { return ReadProperty(IDStoreDescriptorTypeProperty); }
    }

    public int IDStoreType
    {
      get { return ReadProperty(IDStoreTypeProperty); }
    }

    public string StoreTypeCode
    {
      get { return ReadProperty(StoreTypeCodeProperty); }
    }

    public string StoreTypeName
    {
      get { return ReadProperty(StoreTypeNameProperty); }
    }

    public string StockCode
    {
      get { return ReadProperty(StockCodeProperty); }
    }

    public string StockName
    {
      get { return ReadProperty(StockNameProperty); }
    }

    public string StoreEvalName
    {
      get { return ReadProperty(StoreEvalNameProperty); }
    }

    public int IDCurrency
    {
      get { return ReadProperty(IDCurrencyProperty); }
    }

    public bool IsDefault
    {
      get { return ReadProperty(IsDefaultProperty); }
    }

    public int IDStock
    {
      get { return ReadProperty(IDStockProperty); }
    }

    /// <summary>
    /// StoreInfoCollection.Fetch compares this with the criteria's IDContact, so this field ties an
    /// entry to a contact.
    /// </summary>
    public int IDBranch
    {
      get { return ReadProperty(IDBranchProperty); }
    }

    public int IDContactLocationRoot
    {
      get { return ReadProperty(IDContactLocationRootProperty); }
    }

    /// <summary>
    /// Same format as StoreInfo.FullName but with no placeholder branch: StockCode and
    /// StoreTypeName are joined by " - ", plus " - " and StoreEvalName when that is non-empty. A
    /// null StockCode gives an empty part, such as " - Retail", because string.Format writes null
    /// as an empty string.
    /// </summary>
    public string InfoName
    {
      get
      {
        string ret = string.Format("{0} - {1}", StockCode, StoreTypeName);
        if (!string.IsNullOrEmpty(StoreEvalName))
        {
          return ret + " - " + StoreEvalName;
        }
        else
        {
          return ret;
        }
      }
    }

    /// <summary>
    /// Entry with no values loaded; its properties hold whatever the property system starts them
    /// at.
    /// </summary>
    internal static StoreInfoDialEntry New()
    {
      return new StoreInfoDialEntry();
    }

    internal static StoreInfoDialEntry Get(DataMap map)
    {
      return new StoreInfoDialEntry(map);
    }

    /// <summary>
    /// Deserialization constructor that passes the stream to the base class; the runtime finds it
    /// by this exact signature.
    /// </summary>
    private StoreInfoDialEntry(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    private StoreInfoDialEntry()
    {
    }

    /// <summary>
    /// All loading is delegated to the base constructor; this class adds nothing after it.
    /// </summary>
    private StoreInfoDialEntry(DataMap map) : base(map)
    {
    }
  }
}
