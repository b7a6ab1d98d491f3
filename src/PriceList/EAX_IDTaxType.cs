namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// The tax a price-list value includes (PriceListItemDetail.IDTaxType).
    /// </summary>
    public enum EAX_IDTaxType
    {
        /// <summary>The value includes VAT: the VAT tax type (BRATEREX.Library.Enum.TaxType.VAT).</summary>
        Inclusive = (int)BRATEREX.Library.Enum.TaxType.VAT
    }
}
