/*
 * Declares the recalculation service for business documents and their flows (lines). Each change
 * handler takes the edited document, flow, debt-payment flow or flow price and is named after the
 * value that changed. BizDocReCalc and FlowTotalPriceReCalc are the recalculation entry points,
 * and FlowTotalPriceReCalc also takes a bizDocReCalc flag. The rounding methods take the child
 * object and a price round role id alongside the price.
 */
namespace VELVITO.Library.Doc
{
    public interface IDocBizService
    {
        /// <summary>
        /// All three flags default to false, so a caller that passes only the document gets the
        /// call with every flag off.
        /// </summary>
        void BizDocReCalc(IDocBiz docBiz, bool suppressUpdateDebt = false, bool discountPriceTotalSTAFFChanged = false, bool discountPriceTotalADDCOSTSChanged = false);

        void VATDateChanged(IDocBiz docBiz);
        void PayDateChanged(IDocBiz docBiz);

        #region PriceTotalInclVAT
        void PriceTotalInclVATChanged(IDocBiz docBiz);
        void PriceTotalExclVATChanged(IDocBiz docBiz);

        void DiscountSTAFFChanged(IDocBiz docBiz);
        void DiscountADDCOSTSChanged(IDocBiz docBiz);

        void DiscountPriceTotalSTAFFRateChanged(IDocBiz docBiz);
        void DiscountPriceTotalADDCOSTSRateChanged(IDocBiz docBiz);
        void DiscountPriceTotalPARTNERRateChanged(IDocBiz docBiz);
        void DiscountPriceTotalPAYMENTRateChanged(IDocBiz docBiz);

        /// <summary>
        /// Both rounding methods share one signature (child object, price round role id, price) and
        /// return the result as a decimal.
        /// </summary>
        decimal RoundDocPriceTotalInclVAT(AvalancheX.Business.IChild docChild, int idPriceRoundRole, decimal price);
        /// <summary>
        /// Round price resepcting PriceRound as defined by user
        /// </summary>
        decimal Round(AvalancheX.Business.IChild docChild, int idPriceRoundRole, decimal price);
        bool DiscountStaffReasonTypeRequired(AvalancheX.Business.IChild docChild);

        #endregion PriceTotalInclVAT
        /// <summary>
        /// Unlike the document handlers, this takes a flow and a bizDocReCalc flag, and
        /// FlowInserted takes both the document and the new flow.
        /// </summary>
        void FlowTotalPriceReCalc(IFlowBiz flowBiz, bool bizDocReCalc);
        void FlowInserted(IDocBiz docBiz, IFlowBiz flowBiz);

        #region Flow

        void FlowAmountChanged(IFlowBiz flowBiz);
        void FlowAmountBlockChanged(IFlowBiz flowBiz);
        void FlowAmountBackorderChanged(IFlowBiz flowBiz);
        void FlowAmountShiftChanged(IFlowBiz flowBiz);

        void FlowIDTaxVATChanged(IFlowBiz flowBiz);
        void FlowPriceUnitInclVATExternalChanged(IFlowBiz flowBiz);
        void FlowPriceUnitExclVATExternalChanged(IFlowBiz flowBiz);
        void FlowPriceUnitInclVATChanged(IFlowBiz flowBiz);
        void FlowPriceUnitExclVATChanged(IFlowBiz flowBiz);

        void FlowPriceTotalInclVATChanged(IFlowBiz flowBiz);
        void FlowPriceTotalExclVATChanged(IFlowBiz flowBiz);

        void FlowDiscountPriceTotalInclVATSTAFFChanged(IFlowBiz flowBiz);
        void FlowDiscountPriceTotalExclVATSTAFFChanged(IFlowBiz flowBiz);

        void FlowDiscountPriceTotalInclVATSHAREChanged(IFlowBiz flowBiz);
        void FlowDiscountPriceTotalExclVATSHAREChanged(IFlowBiz flowBiz);

        void FlowDiscountPriceTotalInclVATADDITIONALChanged(IFlowBiz flowBiz);
        void FlowDiscountPriceTotalExclVATADDITIONALChanged(IFlowBiz flowBiz);

        void FlowPHEPriceUnitInclVATChanged(IFlowBiz flowBiz);
        void FlowPHEPriceUnitExclVATChanged(IFlowBiz flowBiz);

        void FlowIDUnitChanged(IFlowBiz flowBiz);
        #endregion Flow

        #region FlowForDebtPayment
        void FlowForDebtPaymentPriceChanged(IFlowForDebtPayment flowForDebtPayment);
        #endregion FlowForDebtPayment

        #region FlowPrice
        /// <summary>
        /// Every optional argument defaults to its type's MinValue instead of null, since int and
        /// decimal are value types. A caller passing only the collection and code leaves
        /// idPriceListValueDetail, valueInclVAT, valueExclVAT and listPrice at those MinValue
        /// defaults.
        /// </summary>
        FlowPrice FlowPriceAddNew(FlowPriceCollection flowPriceCollection, string code, int idPriceListValueDetail = int.MinValue, decimal valueInclVAT = decimal.MinValue, decimal valueExclVAT = decimal.MinValue, decimal listPrice = decimal.MinValue);
        void FlowPriceValueInclVATChanged(FlowPrice flowPrice);
        void FlowPriceValueExclVATChanged(FlowPrice flowPrice);
        void FlowPriceDiscountRateChanged(FlowPrice flowPrice);

        /// <summary>
        /// These two setters take the owning flow as well as the flow price, unlike the three
        /// FlowPrice change handlers above, which get only the price.
        /// </summary>
        void FlowPriceSetValueExclVATInternal(IFlowBiz flowBiz, FlowPrice flowPrice);
        void FlowPriceSetValueInclVATInternal(IFlowBiz flowBiz, FlowPrice flowPrice);
        #endregion FlowPrice
    }
}
