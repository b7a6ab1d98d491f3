// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
namespace VECTON.Library.Modules.MME.Mme
{
    /// <summary>
    /// Holder of document code lists that Doc/DocBiz.RulesAndClosing.cs imports with using static.
    /// </summary>
    public static class MME
    {
        /// <summary>
        /// State of a document line (Flow.IDState): 0 open, 1 closed (Doc/Doc.cs).
        /// </summary>
        public enum EState
        {
            Opened = 0,
            Ready = 1
        }

        /// <summary>
        /// Object types of debt and payment rows (FlowForDebtPayment.IDObjectType): 20040 advance
        /// apply, 20060 payment, 20070 advance cancel, as the row classes create them.
        /// </summary>
        public enum EFlowObjectType
        {
            DocAdvanceApply = 20040,
            FlowForPayment = 20060,
            DocPayment = 20060,
            DocAdvanceCancel = 20070
        }
    }
}
