// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
namespace VECTON.Library.Properties
{
    /// <summary>
    /// Document date types (DocDate.IDDateType). 10010 is the VAT date (Sale/OrderOut.cs); the date
    /// for a tax correction has no known code.
    /// </summary>
    public enum DocDateTypeXKeyEnum
    {
        DATE_FOR_CORRECTION_OF_TAX = 1,
        DATE_OF_VAT = 10010
    }
}
