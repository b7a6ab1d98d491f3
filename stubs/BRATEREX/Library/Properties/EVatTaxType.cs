// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Tax type of an item tax (ItemTax.IDTaxType); the same code as BRATEREX.Library.Enum.TaxType.
    /// </summary>
    public enum EVatTaxType
    {
        VAT = (int)BRATEREX.Library.Enum.TaxType.VAT
    }
}
