// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Enum
{
    /// <summary>
    /// Tax type IDs (PriceListValueType.IDTaxTypeTable); 10 is the percentage tax (VAT), see
    /// ItemTax.ComputedValue.
    /// </summary>
    public enum TaxType
    {
        VAT = 10
    }
}
