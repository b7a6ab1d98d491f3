namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Document date types (DocDate.IDDateType, dial "DocDateTypeX"). Sale/OrderOut.cs configures
    /// 10010 /*VATDate*/ and 10020 /*ReceivedDate*/ as the obligatory dates and reads 10030 (pay),
    /// 10040 (validity) and 10050 (delivery); the document date is the received date 10020.
    /// </summary>
    public static class DateType
    {
        public const int VAT = 10010;
        public const int Document = 10020;
    }
}
