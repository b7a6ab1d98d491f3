/*
 * Extends a flow with pricing: VAT base, value and rate, unit and total prices in with-VAT and
 * without-VAT pairs, staff, share and additional discount parts, PHE unit prices, flow prices, and
 * hooks for amount, price and discount changes. Unit and total prices each come as a read-only
 * public property paired with a settable Internal counterpart.
 */
using AvalancheX.Business;

namespace VELVITO.Library.Doc
{
    public interface IFlowBiz: IFlow
    {
        bool IsIncludedInDocPrice { get; }

        #region VAT
        decimal VATBase { get; set; }
        decimal VATValue { get; set; }
        int IDTaxVAT { get; }
        /// <summary>
        /// TaxVATRate has a setter while IDTaxVAT is read-only; VATChange takes both together, plus
        /// a changeValueInclVAT flag.
        /// </summary>
        decimal TaxVATRate { get; set; }
        bool CalcVAT { get; }
        /// <summary>
        /// Set new VAT values and new VAT rate to flow
        /// </summary>
        void VATChange(int idTaxVAT, decimal taxVATRate, bool changeValueInclVAT);
        bool CanVATChange { get; }
        #endregion VAT

        #region PriceUnitInclVAT
        decimal PriceUnitInclVAT { get; }
        decimal PriceUnitExclVAT { get; }
        decimal PriceUnitInclVATInternal { get; set; }
        decimal PriceUnitExclVATInternal { get; set; }
        #endregion PriceUnitInclVAT

        #region PriceTotalInclVAT
        decimal PriceTotalInclVAT { get; }
        decimal PriceTotalExclVAT { get; }
        decimal PriceTotalInclVATInternal { get; set; }
        decimal PriceTotalExclVATInternal { get; set; }

        #endregion PriceTotalInclVAT

        #region DiscountPriceTotalInclVAT

        /// <summary>
        /// The combined discount totals are read-only, while the STAFF, SHARE and ADDITIONAL parts
        /// are set one by one; SHARE alone has both a plain and an Internal setter.
        /// </summary>
        decimal DiscountPriceTotalInclVAT { get; }
        decimal DiscountPriceTotalExclVAT { get; }
        decimal DiscountPriceTotalInclVATSTAFFInternal { get; set; }
        decimal DiscountPriceTotalExclVATSTAFFInternal { get; set; }
        decimal DiscountPriceTotalInclVATSHARE { get; set; }
        decimal DiscountPriceTotalExclVATSHARE { get; set; }
        decimal DiscountPriceTotalInclVATSHAREInternal { get; set; }
        decimal DiscountPriceTotalExclVATSHAREInternal { get; set; }
        decimal DiscountPriceTotalInclVATADDITIONALInternal { get; set; }
        decimal DiscountPriceTotalExclVATADDITIONALInternal { get; set; }

        bool IsDocDiscountPriceShare { get; }

        #endregion DiscountPriceTotalInclVAT
        /// <summary>
        /// PHE unit prices exist only as settable Internal values, and IncludePHEInTotalPrice and
        /// PHEHandle are read-only.
        /// </summary>
        decimal PHEPriceUnitInclVATInternal { get; set; }
        decimal PHEPriceUnitExclVATInternal { get; set; }

        bool IncludePHEInTotalPrice { get; }
        bool PHEHandle { get; }

        /// <summary>
        /// Change flow discounts
        /// </summary>
        void RewardReCalc();

        #region FlowPrice
        FlowPriceCollection FlowPriceCollection { get; }
        bool HasFlowPriceCollection { get; }
        #endregion FlowPrice

        #region Amount
        /// <summary>
        /// The amount hooks get their settings as arguments: a rest-store flag, or a property name
        /// and document type id for backorder and block changes.
        /// </summary>
        void OnAmountChanged(bool isAmountRestStoreEnabled);
        void OnAmountBackorderBlockChanged(string propertyName, int idDocType);
        void OnAmountShiftChanged(bool isAmountRestStoreEnabled);
        #endregion Amount
        #region Price
        /// <summary>
        /// The price and discount hooks take no arguments.
        /// </summary>
        void OnPriceUnitInclVATChanged();
        void OnPriceTotalInclVATChanged();
        void OnPriceUnitExclVATChanged();
        void OnPriceTotalExclVATChanged();

        void OnDiscountChanged();
        #endregion Price
        bool DiscountStaffReasonTypeRequired { get; }
    }
}
