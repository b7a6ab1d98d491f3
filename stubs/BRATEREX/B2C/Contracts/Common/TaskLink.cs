// Stand-in for the B2C API contracts (outside library, not available): a B2C task linked to a local object, with its
// operations, written from src/'s callers (Core/ContactB2COperationLog.cs, Common/B2COperationInfoCollection.cs).
using System;

namespace BRATEREX.B2C.Contracts.Common
{
    /// <summary>A B2C task of a customer, linked to the local object whose ID is <see cref="B2BID"/>.</summary>
    [Serializable]
    public class TaskLink
    {
        /// <summary>The local object's ID, as text.</summary>
        public string B2BID { get; set; }

        public string TicketSource { get; set; }

        public Operation[] OperationList { get; set; }
    }
}
