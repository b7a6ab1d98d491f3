// Stand-in for the ARES company register client (outside server, not available here): a company as the register
// gives it, written from src/'s caller (Core/ContactCompanyARES.cs).
namespace Avalanche.B2B.ARES
{
    public class CompanyInfo
    {
        public string Name { get; set; }

        /// <summary>Company number (IČO).</summary>
        public string NumID { get; set; }

        /// <summary>Tax number (DIČ).</summary>
        public string NumTax { get; set; }

        public string Street { get; set; }

        public string HouseNum { get; set; }

        public string City { get; set; }

        public string District { get; set; }

        public string ZIP { get; set; }

        /// <summary>Entry in the commercial register.</summary>
        public string NumReg { get; set; }

        /// <summary>Code looked up in the dial LegalFormX.</summary>
        public string LegalFormCode { get; set; }

        public string LineOfBusiness { get; set; }
    }
}
