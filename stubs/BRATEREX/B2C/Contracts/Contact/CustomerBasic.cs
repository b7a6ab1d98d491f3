// Stand-in for the B2C API contracts (outside library, not available): the customer sent with a message, written
// from src/'s callers (Common/ObjectMessageSend.cs, Sale/OrderOutMessageSend.cs).
using System;

namespace BRATEREX.B2C.Contracts.Contact
{
    /// <summary>A customer as the B2C server knows it; <see cref="ID"/> is the server's customer ID (null when not known yet).</summary>
    [Serializable]
    public class CustomerBasic
    {
        public int? ID { get; set; }

        public string Name { get; set; }

        /// <summary>The local contact's ID, as text.</summary>
        public string B2BID { get; set; }

        public string B2BPartnerCode { get; set; }

        public string CompanyName { get; set; }

        public string NumID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CountryCode { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }
    }
}
