// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library
{
    /// <summary>
    /// The qualified spelling src/ also uses (Doc/FlowForDebtPaymentCollection.cs:93) next to the
    /// unqualified BRATEREX.Library.Properties.FlowObjectType; the value is taken from that enum.
    /// </summary>
    public enum FlowObjectType
    {
        FlowForDebt = (int)Properties.FlowObjectType.FlowForDebt
    }
}
