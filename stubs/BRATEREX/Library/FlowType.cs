// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library
{
    /// <summary>
    /// Debt type of a row (FlowForDebt.IDDebtType); 30 is the default debt type of FlowForDebt.New.
    /// </summary>
    public enum FlowType
    {
        FlowForDebt = 30
    }
}
