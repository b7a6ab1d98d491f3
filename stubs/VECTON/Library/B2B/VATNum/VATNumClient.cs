// Stand-in for the VAT-number register client (outside server, not available here): an in-memory register of VAT
// numbers, written from src/'s caller (Core/VATNumVerify.cs).
using System;
using System.Collections.Generic;

namespace VECTON.Library.B2B.VATNum
{
    /// <summary>Answers from the VAT numbers that the host or a test registered, by country code and number.</summary>
    public class VATNumClient
    {
        /// <summary>The register's answer for a number it does not hold (Core/VATNumVerify.cs reads it as "not verified").</summary>
        const string NotFound = "NENALEZEN";

        static readonly Dictionary<Tuple<string, string>, VATNumResult> _numbers = new Dictionary<Tuple<string, string>, VATNumResult>();

        /// <summary>
        /// Host/test side: puts the register's answer for <paramref name="numVAT"/> in <paramref name="countryCode"/> in.
        /// The number is looked up as the caller sends it: for CZ as given, for other countries without the country
        /// prefix.
        /// </summary>
        public static void Register(string numVAT, string countryCode, VATNumResult result)
        {
            lock (_numbers)
            {
                _numbers[Tuple.Create(countryCode, numVAT)] = result;
            }
        }

        /// <summary>The registered answer, else one whose Result is "NENALEZEN" (not found).</summary>
        public VATNumResult Get(string numVAT, string countryCode)
        {
            lock (_numbers)
            {
                VATNumResult result;
                return _numbers.TryGetValue(Tuple.Create(countryCode, numVAT), out result) ? result : new VATNumResult() { Result = NotFound };
            }
        }
    }

    /// <summary>The register's answer about one VAT number.</summary>
    public class VATNumResult
    {
        /// <summary>CZ: "NENALEZEN" not found, "ANO" unreliable payer, "NE" reliable; other countries: "NE" = valid.</summary>
        public string Result { get; set; }

        public string Name { get; set; }

        /// <summary>The address text as the register gives it.</summary>
        public string Address { get; set; }
    }
}
