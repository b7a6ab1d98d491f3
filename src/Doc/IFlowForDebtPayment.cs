/*
 * Adds a settable price and a price-change hook to a business flow.
 */
using AvalancheX.Business;

namespace VELVITO.Library.Doc
{
    public interface IFlowForDebtPayment: IFlowBiz
    {
        #region FlowForDebtPayment

        decimal Price { get; set; }
        void OnPriceChanged();
        #endregion FlowForDebtPayment

    }

}
