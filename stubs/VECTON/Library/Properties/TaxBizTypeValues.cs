// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
namespace VECTON.Library.Properties
{
    /// <summary>
    /// Tax business type IDs. Item/ItemTax.cs calls int.Equals with them, so they are int constants.
    /// 30 is one of the two types that carry the reverse-charge note (Doc/DocBiz.cs, types 20 and 30;
    /// 20 is the intra-community type).
    /// </summary>
    public static class TaxBizTypeValues
    {
        public const int DomesticPurchase = 30;
    }
}
