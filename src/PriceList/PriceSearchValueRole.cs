/*
 * A price-search value that also carries a mediator, a supplier and a reward. It is made in one of
 * two ways: from a data map through the internal Get, or from explicit arguments through the
 * public Get. The public path loads the fields itself, with fixed priority and weights, and then
 * marks the object old. It leaves the mediator, supplier, reward and every other field it doesn't
 * set at their defaults.
 */
using System;

using AvalancheX;
using System.ComponentModel.DataAnnotations;
using AvalancheX.Data;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceSearchValueRole : PriceSearchValue
    {
        #region Properties

        public int IDMediator {
            get { return ReadProperty<int>(IDMediatorProperty); }
        } static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDSupplierProperty = RegisterProperty<int>(p => ((PriceSearchValueRole)p).IDSupplier, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDSupplier {
            get { return ReadProperty<int>(IDSupplierProperty); }
        } static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDMediatorProperty = RegisterProperty<int>(p => ((PriceSearchValueRole)p).IDMediator, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public decimal Reward {
            get { return ReadProperty<decimal>(RewardProperty); }
        } static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> RewardProperty = RegisterProperty<decimal>(p => ((PriceSearchValueRole)p).Reward, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));


        #endregion

        #region Business Rules

        protected override void AddBusinessRules()
        {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds the value on the spot from the given arguments; nothing is read from a data map
        /// or through the data portal.
        /// </summary>
        public static PriceSearchValueRole Get(
            int idCurrency,
            int idArticle,
            int idUnit,
            decimal value,
            int idPriceListValueRole,
            int idPriceListValueType,
            decimal listPrice,
            int idPriceListValueDetail)
        {
            var t = new PriceSearchValueRole();
            t.Fetch(idCurrency, idArticle, idUnit, value, idPriceListValueRole, idPriceListValueType, listPrice, idPriceListValueDetail);
            return t;
        }

        internal static PriceSearchValueRole Get(DataMap map)
        {
            return new PriceSearchValueRole(map);
        }

        #endregion

        #region Constructor

        PriceSearchValueRole(DataMap map) : base(map) { }

        PriceSearchValueRole() { }

        #endregion

        #region Server-side

        /// <summary>
        /// Loads the properties directly rather than from a map. MarkOld comes last, so the object
        /// is marked only after every value is in, matching the base map fetch.
        /// </summary>
        void Fetch(int idCurrency, int idArticle, int idUnit, decimal value, int idPriceListValueRole, int idPriceListValueType, decimal listPrice, int idPriceListValueDetail)
        {
            // Priority, ContactWeight and ArticleWeight are all loaded as 1, so Weight on this
            // object reads 0101000001.
            LoadProperty(PriorityProperty, 1);
            LoadProperty(IDCurrencyProperty, idCurrency);
            LoadProperty(IDArticleProperty, idArticle);
            LoadProperty(IDUnitProperty, idUnit);
            LoadProperty(IDPriceListValueTypeProperty, idPriceListValueType);
            LoadProperty(IDPriceListValueDetailProperty, idPriceListValueDetail);
            LoadProperty(ValueProperty, value);
            LoadProperty(IDPriceListValueRoleProperty, idPriceListValueRole);
            LoadProperty(IDContactProperty, IDContact);
            LoadProperty(ContactWeightProperty, 1);
            LoadProperty(ArticleWeightProperty, 1);
            LoadProperty(ListPriceProperty, listPrice);
            MarkOld();
        }

        #endregion

        #region Server-side - partial implementations
        #endregion

        #region Serialization

        PriceSearchValueRole(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion
    }
}
