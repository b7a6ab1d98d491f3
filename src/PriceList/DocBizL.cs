namespace VELVITO.Library.PriceList
{
    /// <summary>
    /// Price-list codes of the business documents.
    /// </summary>
    public static class DocBizL
    {
        /// <summary>
        /// Kind of a price-list value (IDPriceListValueKind): an amount in the currency or, for any
        /// other kind, a percentage (PriceListItemDetail.ValueDescr).
        /// </summary>
        public enum EPriceListValueKind
        {
            /// <summary>No code for it appears in the code; the value-type rows must use this one.</summary>
            Price = 1
        }
    }
}
