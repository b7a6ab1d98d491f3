// Stand-in for a VECTON.Library type (outside library, not available): written from src/'s callers.
namespace VECTON.Library.Modules.TDP.TaxDoc
{
    /// <summary>
    /// Holder of tax code lists that Doc/DocBiz.RulesAndClosing.cs imports with using static.
    /// </summary>
    public static class TDP
    {
        /// <summary>
        /// Tax business type of a document (IDTaxBizType): 40 is OSS (Doc/DocBiz.DataAccess.cs), 20 the
        /// intra-community type that carries the reverse-charge note (Doc/DocBiz.cs).
        /// </summary>
        public enum ETaxBizType
        {
            Domestic = 10,
            IntraCommunity = 20,
            ForeignOSS = 40
        }

        /// <summary>
        /// Country IDs: 53 Czech Republic, 185 Slovakia.
        /// </summary>
        public enum ECountry
        {
            CZ = 53,
            SK = 185
        }
    }
}
