// Stand-in for the B2C API contracts (outside library, not available): a message about a sales order and its answer,
// written from src/'s caller (Sale/OrderOutMessageSend.cs).
using System;
using BRATEREX.B2C.Contracts.Contact;
using VECTON.B2C.Contracts.Common;

namespace BRATEREX.B2C.Contracts.Sale
{
    /// <summary>A message (e-mail and/or SMS) about a sales document, sent to its customer.</summary>
    [Serializable]
    public class OrderMessageRequest
    {
        /// <summary>The B2C ticket of the order; null on the first message, when the server opens one.</summary>
        public int? TicketID { get; set; }

        /// <summary>The local document's ID, as text.</summary>
        public string B2BID { get; set; }

        public string B2BPartnerCode { get; set; }

        public string MessageDescription { get; set; }

        public CustomerBasic CustomerBasic { get; set; }

        /// <summary>Null when no e-mail is sent.</summary>
        public EmailMessage EmailMessage { get; set; }

        /// <summary>Null when no SMS is sent.</summary>
        public SMSMessage SMSMessage { get; set; }
    }

    /// <summary>The answer: the order's B2C ticket and the customer's B2C ID.</summary>
    [Serializable]
    public class OrderMessageResponse
    {
        public int TicketID { get; set; }

        public int CustomerID { get; set; }
    }
}
