namespace VELVITO.Library.B2B.Finstat
{
    /// <summary>
    /// A company's detail from the Finstat.sk API (api/detail), read from its JSON answer by property name.
    /// The registered office address comes from <see cref="Address"/>.
    /// </summary>
    public class DetailResult : Address
    {
        public string Name { get; set; }

        /// <summary>
        /// Company number (IČO).
        /// </summary>
        public string Ico { get; set; }

        /// <summary>
        /// Tax number (DIČ).
        /// </summary>
        public string Dic { get; set; }

        /// <summary>
        /// VAT number (IČ DPH).
        /// </summary>
        public string IcDPH { get; set; }

        /// <summary>
        /// Entry in the commercial register.
        /// </summary>
        public string RegisterNumberText { get; set; }

        public string LegalFormCode { get; set; }

        public string SkNaceCode { get; set; }

        public string SkNaceText { get; set; }

        public string SkNaceDivision { get; set; }

        public string SkNaceGroup { get; set; }
    }
}
