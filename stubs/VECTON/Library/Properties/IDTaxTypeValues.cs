// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
namespace VECTON.Library.Properties
{
    /// <summary>
    /// Tax type IDs. Item/ItemTax.cs calls int.Equals with them, so they are int constants; 10 is
    /// the percentage tax (ItemTax.ComputedValue).
    /// </summary>
    public static class IDTaxTypeValues
    {
        public const int AmountPercent = 10;
    }
}
