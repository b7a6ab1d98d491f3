// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Rounding roles for VAT lines, passed as the int idPriceRoundRole of IDocBizService.Round, so
    /// these are int constants. The codes are the ones TaxDial.RemDPHCore uses: 3010 rounds the VAT
    /// amount, 3011 the base.
    /// </summary>
    public static class DocRoundType
    {
        public const int TaxValue = 3010;
        public const int TaxBase = 3011;
    }
}
