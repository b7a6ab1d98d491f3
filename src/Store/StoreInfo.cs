/*
 * Holds a read-only snapshot of one store's identifiers, codes and names. Values are exposed only
 * through getters over registered properties. Instances come from the internal factories:
 * Get(DataMap) loads from a data map, the long Get overload takes each value directly, and Empty
 * builds a placeholder whose IDStore is int.MinValue. int.MinValue is the no-value marker
 * throughout, and FullName and HasLocations test for it. Every construction path ends in MarkOld,
 * so objects leave construction in the same state whichever factory built them.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.Store
{
  [Serializable]
  public sealed class StoreInfo : BusinessBase<StoreInfo>
  {
    /// <summary>
    /// Each registration binds a backing property to the getter of the same name; ReadProperty and
    /// LoadProperty below reach the values only through these static fields.
    /// </summary>
    private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore);
    private static IPropertyInfo<int> IDStoreRoleProperty = RegisterProperty<int>(p => p.IDStoreRole);
    private static IPropertyInfo<int> IDStoreEvalProperty = RegisterProperty<int>(p => p.IDStoreEval);
    private static IPropertyInfo<int> IDStoreDescriptorTypeProperty = RegisterProperty<int>(p => p.IDStoreDescriptorType);
    private static IPropertyInfo<string> StoreTypeCodeProperty = RegisterProperty<string>(p => p.StoreTypeCode);
    private static IPropertyInfo<string> StoreTypeNameProperty = RegisterProperty<string>(p => p.StoreTypeName);
    private static IPropertyInfo<string> StockCodeProperty = RegisterProperty<string>(p => p.StockCode);
    private static IPropertyInfo<string> StockNameProperty = RegisterProperty<string>(p => p.StockName);
    private static IPropertyInfo<string> StoreEvalNameProperty = RegisterProperty<string>(p => p.StoreEvalName);
    private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
    private static IPropertyInfo<bool> IsDefaultProperty = RegisterProperty<bool>(p => p.IsDefault);
    private static IPropertyInfo<int> IDStockProperty = RegisterProperty<int>(p => p.IDStock);
    private static IPropertyInfo<int> IDContactLocationRootProperty = RegisterProperty<int>(p => p.IDContactLocationRoot);
    private static IPropertyInfo<bool> HasLocationsProperty = RegisterProperty<bool>(p => p.HasLocations);

    public int IDStore
    {
      get { return ReadProperty(IDStoreProperty); }
    }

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

    /// <summary>
    /// Display label: the empty placeholder yields the shared null-item resource text; otherwise
    /// StockCode and StoreTypeName are joined with " - ", and StoreEvalName is appended only when
    /// it is neither null nor empty. For StockCode "S01", StoreTypeName "Retail" and StoreEvalName
    /// "FIFO" the result is "S01 - Retail - FIFO"; with an empty StoreEvalName it is "S01 -
    /// Retail".
    /// </summary>
    public string FullName
    {
      get
      {
        if (ReadProperty(IDStoreProperty) == int.MinValue)
        {
          return AvalancheX.Properties.Resources.NullValueItemName;
        }
        else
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
    /// Derived rather than read from storage: true whenever IDContactLocationRoot holds a real id
    /// instead of the int.MinValue marker.
    /// </summary>
    public bool HasLocations
    {
      get { return this.IDContactLocationRoot != int.MinValue; }
    }

    public int IDContactLocationRoot
    {
      get { return ReadProperty(IDContactLocationRootProperty); }
    }

    /// <summary>
    /// Placeholder item, appended by StoreInfoCollection when AddEmptyItem is requested;
    /// CreateEmpty decides which properties it sets.
    /// </summary>
    internal static StoreInfo Empty()
    {
      StoreInfo ret = new StoreInfo();
      ret.CreateEmpty();
      return ret;
    }

    /// <summary>
    /// FetchValues decides which map entries fill which properties; this factory only wraps the
    /// constructor.
    /// </summary>
    internal static StoreInfo Get(DataMap map)
    {
      return new StoreInfo(map);
    }

    /// <summary>
    /// Used by StoreInfoCollection.Fetch to copy a StoreInfoDialEntry field by field. The argument
    /// order must match the private constructor and the Fetch overload exactly: several
    /// neighbouring parameters share a type, so a swap would still compile.
    /// </summary>
    internal static StoreInfo Get(int idStore, int idStoreRole, int idStoreEval, int idStoreDescriptorType, string storeTypeCode, string storeTypeName, string stockCode, string stockName, string storeEvalName, int idCurrency, bool isDefault, int idStock, int idContactLocationRoot)
    {
      return new StoreInfo(idStore, idStoreRole, idStoreEval, idStoreDescriptorType, storeTypeCode, storeTypeName, stockCode, stockName, storeEvalName, idCurrency, isDefault, idStock, idContactLocationRoot);
    }

    private StoreInfo(DataMap map)
    {
      Fetch(map);
    }

    private StoreInfo(int idStore, int idStoreRole, int idStoreEval, int idStoreDescriptorType, string storeTypeCode, string storeTypeName, string stockCode, string stockName, string storeEvalName, int idCurrency, bool isDefault, int idStock, int idContactLocationRoot)
    {
      Fetch(idStore, idStoreRole, idStoreEval, idStoreDescriptorType, storeTypeCode, storeTypeName, stockCode, stockName, storeEvalName, idCurrency, isDefault, idStock, idContactLocationRoot);
    }

    private StoreInfo()
    {
    }

    /// <summary>
    /// Deserialization constructor that passes the stream to the base class; the runtime finds it
    /// by this exact signature, so the parameter list must stay as it is.
    /// </summary>
    private StoreInfo(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Sets IDStore, IDStoreRole and IDStoreDescriptorType to int.MinValue and every text field to
    /// the null-item resource text, so lists show that text for the placeholder. IDStoreEval,
    /// IDCurrency, IsDefault, IDStock and IDContactLocationRoot are not loaded here and keep
    /// whatever the property system starts them at.
    /// </summary>
    private void CreateEmpty()
    {
      LoadProperty(IDStoreProperty, int.MinValue);
      LoadProperty(IDStoreRoleProperty, int.MinValue);
      LoadProperty(IDStoreDescriptorTypeProperty, int.MinValue);
      LoadProperty(StoreTypeCodeProperty, AvalancheX.Properties.Resources.NullValueItemName);
      LoadProperty(StoreTypeNameProperty, AvalancheX.Properties.Resources.NullValueItemName);
      LoadProperty(StockCodeProperty, AvalancheX.Properties.Resources.NullValueItemName);
      LoadProperty(StockNameProperty, AvalancheX.Properties.Resources.NullValueItemName);
      LoadProperty(StoreEvalNameProperty, AvalancheX.Properties.Resources.NullValueItemName);
      MarkOld();
    }

    /// <summary>
    /// FetchValues fills the properties from the map; MarkOld then follows, as in the other load
    /// paths.
    /// </summary>
    private void Fetch(DataMap map)
    {
      this.FetchValues(map);
      MarkOld();
    }

    /// <summary>
    /// LoadProperty is needed instead of assignment because the public properties have no setters.
    /// Each argument goes to the property of the same name, and MarkOld runs last, after all values
    /// are in place.
    /// </summary>
    private void Fetch(int idStore, int idStoreRole, int idStoreEval, int idStoreDescriptorType, string storeTypeCode, string storeTypeName, string stockCode, string stockName, string storeEvalName, int idCurrency, bool isDefault, int idStock, int idContactLocationRoot)
    {
      LoadProperty(IDStoreProperty, idStore);
      LoadProperty(IDStoreRoleProperty, idStoreRole);
      LoadProperty(IDStoreEvalProperty, idStoreEval);
      LoadProperty(IDStoreDescriptorTypeProperty, idStoreDescriptorType);
      LoadProperty(StoreTypeCodeProperty, storeTypeCode);
      LoadProperty(StoreTypeNameProperty, storeTypeName);
      LoadProperty(StockCodeProperty, stockCode);
      LoadProperty(StockNameProperty, stockName);
      LoadProperty(StoreEvalNameProperty, storeEvalName);
      LoadProperty(IDCurrencyProperty, idCurrency);
      LoadProperty(IsDefaultProperty, isDefault);
      LoadProperty(IDStockProperty, idStock);
      LoadProperty(IDContactLocationRootProperty, idContactLocationRoot);
      MarkOld();
    }
  }
}
