// Stand-in for the ARES company register client (outside server, not available here): an in-memory register of
// companies, written from src/'s caller (Core/ContactCompanyARES.cs).
using System.Collections.Generic;

namespace Avalanche.B2B.ARES
{
    /// <summary>Answers from the companies that the host or a test registered, by company number.</summary>
    public class ARESClient
    {
        static readonly Dictionary<string, CompanyInfo> _companies = new Dictionary<string, CompanyInfo>();

        /// <summary>Host/test side: puts a company in, under its <see cref="CompanyInfo.NumID"/> (a later one replaces it).</summary>
        public static void Register(CompanyInfo info)
        {
            lock (_companies)
            {
                _companies[info.NumID] = info;
            }
        }

        /// <summary>The company with the number <paramref name="numID"/>, or null when the register has none.</summary>
        public CompanyInfo GetCompanyInfo(string numID)
        {
            lock (_companies)
            {
                CompanyInfo info;
                return numID != null && _companies.TryGetValue(numID, out info) ? info : null;
            }
        }
    }
}
