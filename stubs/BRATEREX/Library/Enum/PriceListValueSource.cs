// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Enum
{
    /// <summary>
    /// Source of a price list value (PriceListValueType.IDPriceListValueSource).
    /// </summary>
    public enum PriceListValueSource
    {
        Calculated = 1
    }
}
