/*
 * Holds one item's current and last store and purchase prices, loaded from a DataMap.
 * PriceToSurcharge chooses which of them is the base price. decimal.MinValue marks a missing price
 * in every field and in the result. PurchasePrice is registered with PropertyMetadata.Fetch(false)
 * and, unlike the other prices, has an internal setter.
 */
using System;
using System.Runtime.Serialization;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.PriceList
{
    [Serializable] public sealed partial class PriceSearchSurchargeData
    {
        #region Properties

        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

        public int IDItem { get { return ReadProperty(IDItemProperty); } }

        private static IPropertyInfo<decimal> StorePriceProperty = RegisterProperty<decimal>(p => p.StorePrice);

        public decimal StorePrice { get { return ReadProperty(StorePriceProperty); } }

        private static IPropertyInfo<decimal> StorePriceLastProperty = RegisterProperty<decimal>(p => p.StorePriceLast);

        public decimal StorePriceLast { get { return ReadProperty(StorePriceLastProperty); } }

        private static IPropertyInfo<decimal> PurchasePriceProperty = RegisterProperty<decimal>(p => p.PurchasePrice, new PropertyMetadata.Fetch(false));

        public decimal PurchasePrice { get { return ReadProperty(PurchasePriceProperty); } internal set { LoadProperty(PurchasePriceProperty, value); } }

        private static IPropertyInfo<decimal> PurchasePriceLastProperty = RegisterProperty<decimal>(p => p.PurchasePriceLast);

        public decimal PurchasePriceLast { get { return ReadProperty(PurchasePriceLastProperty); } }

        /// <summary>
        /// Current prices come before last prices, and purchase prices are checked before store
        /// prices. When both prices of a tier are present, the higher one wins. Example:
        /// PurchasePrice 120 and StorePrice 130 give 130. PurchasePrice missing and StorePrice 90
        /// give 90, and the last prices are never consulted.
        /// </summary>
        public decimal PriceToSurcharge
        {
            get
            {
                if (PurchasePrice != decimal.MinValue)
                {
                    // ****** ceny z nákupní faktury ****** 
                    if (StorePrice == decimal.MinValue)
                    {
                        return PurchasePrice; // jediná známá cena
                    }
                    else
                    {
                        return PurchasePrice >= StorePrice ? PurchasePrice : StorePrice;
                    }
                }
                else if (StorePrice != decimal.MinValue)
                {
                    // ****** ceny ze skladu ******
                    return StorePrice;
                }
                else if (PurchasePriceLast != decimal.MinValue)
                {
                    // ****** poslední ceníková cena z nákupní faktury ******
                    if (StorePriceLast == decimal.MinValue)
                    {
                        return PurchasePriceLast; // jediná známá cena
                    }
                    else
                    {
                        return PurchasePriceLast >= StorePriceLast ? PurchasePriceLast : StorePriceLast;
                    }
                }
                else if (StorePriceLast != decimal.MinValue)
                {
                    // **** poslední cena ze skladu ****  
                    return StorePriceLast;
                }

                // Every price is missing, so callers have to treat decimal.MinValue as "no price".
                return decimal.MinValue;
            }
        }

        #endregion
    }
    public sealed partial class PriceSearchSurchargeData : AvalancheX.BusinessBase<PriceSearchSurchargeData>
    {
        #region Factory methods

        internal static PriceSearchSurchargeData Get(DataMap map)
        {
            return new PriceSearchSurchargeData(map);
        }

        private PriceSearchSurchargeData(DataMap map) { Fetch(map); }

        private PriceSearchSurchargeData() { }

        private PriceSearchSurchargeData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion

        #region Data access

        /// <summary>
        /// Fills the registered properties from the row, then marks the object old.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        #endregion

        #region Business Methods

        protected override void AddBusinessRules()
        {
        }
        #endregion
    }
}
