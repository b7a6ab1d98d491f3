// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Object types of debt and payment rows (FlowForDebtPayment.IDObjectType), the codes the row
    /// classes create themselves with.
    /// </summary>
    public enum FlowObjectType
    {
        FlowForAdvance = 20020,
        FlowForAdvanceBlock = 20030,
        FlowForAdvanceApply = 20040,
        FlowForDebt = 20050,
        FlowForAdvanceCancel = 20070
    }
}
