// Stand-in for the B2C API contracts (outside library, not available): a message to a customer and its answer,
// written from src/'s caller (Common/ObjectMessageSend.cs).
using System;
using VECTON.B2C.Contracts.Common;

namespace BRATEREX.B2C.Contracts.Contact
{
    /// <summary>A message (e-mail and/or SMS) about a local object, sent to a customer.</summary>
    [Serializable]
    public class CustomerMessageRequest
    {
        public string TyreServiceID { get; set; }

        /// <summary>The local object's ID, as text.</summary>
        public string B2BID { get; set; }

        public string B2BPartnerCode { get; set; }

        public string MessageDescription { get; set; }

        public CustomerBasic CustomerBasic { get; set; }

        /// <summary>Null when no e-mail is sent.</summary>
        public EmailMessage EmailMessage { get; set; }

        /// <summary>Null when no SMS is sent.</summary>
        public SMSMessage SMSMessage { get; set; }
    }

    /// <summary>One item of the answer: the local object <see cref="B2BID"/> is the B2C customer <see cref="ID"/>.</summary>
    [Serializable]
    public class CustomerMessageResponse
    {
        public string B2BID { get; set; }

        public string ID { get; set; }
    }
}
