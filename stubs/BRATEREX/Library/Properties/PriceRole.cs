// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Role of a price type (FlowPriceType.IDPriceRole). Discount is 20, as DocPrice.cs compares the
    /// same role with the literal 20; the tax role has no known code.
    /// </summary>
    public enum PriceRole
    {
        Tax = 1,
        Discount = 20
    }
}
