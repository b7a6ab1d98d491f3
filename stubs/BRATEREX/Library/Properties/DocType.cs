// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// FlowForAdvanceBlock passes DocType.Advance as the int debt type of FlowForDebt.Criteria,
    /// so this is an int constant; 10 is the debt type FlowForAdvance passes for an advance.
    /// </summary>
    public static class DocType
    {
        public const int Advance = 10;
    }
}
