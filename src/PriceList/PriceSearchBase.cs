/*
 * A read-only price-search record for one price lookup row. It holds the price list, provider and
 * type, tax and currency ids, article and unit, the price value with its type and role, a
 * condition node and a gift flag. Callers can only read these values. ListPrice and Value also
 * accept writes, but only from inside the assembly. A derived type builds an instance from a data
 * map: the base copies the map's values in and then marks the object old, in that order.
 */
using System;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public abstract class PriceSearchBase : AvalancheX.BusinessBase<PriceSearchBase>
    {
        #region Properties

        /// <summary>
        /// The registered property fields are static and protected so derived classes can load them
        /// directly, as the role value's manual fetch does for priority, currency, article, unit
        /// and value.
        /// </summary>
        public int IDPriceList {
            get { return ReadProperty<int>(IDPriceListProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListProperty = RegisterProperty<int>(p => p.IDPriceList, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDContactProvider {
            get { return ReadProperty<int>(IDContactProviderProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProviderProperty = RegisterProperty<int>(p => p.IDContactProvider, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDPriceListType {
            get { return ReadProperty<int>(IDPriceListTypeProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListTypeProperty = RegisterProperty<int>(p => p.IDPriceListType, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public string PriceListName {
            get { return ReadProperty<string>(PriceListNameProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> PriceListNameProperty = RegisterProperty<string>(p => p.PriceListName, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int Priority {
            get { return ReadProperty<int>(PriorityProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> PriorityProperty = RegisterProperty<int>(p => p.Priority, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDTaxBizType {
            get { return ReadProperty<int>(IDTaxBizTypeProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTaxBizTypeProperty = RegisterProperty<int>(p => p.IDTaxBizType, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDCurrency {
            get { return ReadProperty<int>(IDCurrencyProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDPriceListItem {
            get { return ReadProperty<int>(IDPriceListItemProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListItemProperty = RegisterProperty<int>(p => p.IDPriceListItem, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDArticle {
            get { return ReadProperty<int>(IDArticleProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDArticleProperty = RegisterProperty<int>(p => p.IDArticle, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDUnit {
            get { return ReadProperty<int>(IDUnitProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDPriceListValue {
            get { return ReadProperty<int>(IDPriceListValueProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListValueProperty = RegisterProperty<int>(p => p.IDPriceListValue, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDPriceListValueType {
            get { return ReadProperty<int>(IDPriceListValueTypeProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListValueTypeProperty = RegisterProperty<int>(p => p.IDPriceListValueType, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDPriceCondNode {
            get { return ReadProperty<int>(IDPriceCondNodeProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceCondNodeProperty = RegisterProperty<int>(p => p.IDPriceCondNode, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDPriceListValueDetail {
            get { return ReadProperty<int>(IDPriceListValueDetailProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListValueDetailProperty = RegisterProperty<int>(p => p.IDPriceListValueDetail, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// ListPrice and Value are the only properties with setters, and those are internal, so
        /// code in this assembly can change prices after a fetch. The setters write with
        /// LoadProperty, the same call the manual fetch path uses to store values.
        /// </summary>
        public decimal ListPrice {
            get { return ReadProperty<decimal>(ListPriceProperty); }
            internal set { LoadProperty<decimal>(ListPriceProperty, value); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> ListPriceProperty = RegisterProperty<decimal>(p => p.ListPrice, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public decimal Value {
            get { return ReadProperty<decimal>(ValueProperty); }
            internal set { LoadProperty<decimal>(ValueProperty, value); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> ValueProperty = RegisterProperty<decimal>(p => p.Value, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDPriceListValueRole {
            get { return ReadProperty<int>(IDPriceListValueRoleProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDPriceListValueRoleProperty = RegisterProperty<int>(p => p.IDPriceListValueRole, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public bool HasGifts {
            get { return ReadProperty<bool>(HasGiftsProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<bool> HasGiftsProperty = RegisterProperty<bool>(p => p.HasGifts, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        #endregion

        #region Authorization Rules

        #endregion

        #region Validation Rules


        #endregion

        #region Factory Methods
        #endregion

        #region Constructor

        /// <summary>
        /// Builds an instance straight from a data row. The parameterless constructor runs first
        /// and Fetch then loads the map, so any setup added to that constructor happens before the
        /// values arrive.
        /// </summary>
        protected PriceSearchBase(AvalancheX.Data.DataMap map) : this()
        {
            Fetch(map);
        }

        /// <summary>
        /// Used on its own by derived types that fill their properties by hand instead of from a
        /// map.
        /// </summary>
        protected PriceSearchBase()
        {
        }

        #endregion

        #region Server-side

        /// <summary>
        /// FetchValues comes before MarkOld so the object is marked old only once its values are
        /// loaded. The role value's manual fetch keeps the same load-then-mark order.
        /// </summary>
        protected void Fetch(AvalancheX.Data.DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        #endregion

        #region Serialization

        /// <summary>
        /// All state lives in registered properties, so this constructor only hands the serialized
        /// data to the base and has nothing of its own to copy.
        /// </summary>
        protected PriceSearchBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion

        #region Server-side - partial implementations
        #endregion

        #region Event Handlers
        #endregion

        #region System.Object Overrides
        #endregion
    }
}
