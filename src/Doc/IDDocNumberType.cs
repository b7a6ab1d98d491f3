namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Document number types (DocNumber type ids); Sale/OrderOut.cs uses 10020, 10060 and 10080 for
    /// its further numbers.
    /// </summary>
    public static class IDDocNumberType
    {
        /// <summary>The document's own number (DocEdit.DocNumber).</summary>
        public const int Doc = 10010;
    }
}
