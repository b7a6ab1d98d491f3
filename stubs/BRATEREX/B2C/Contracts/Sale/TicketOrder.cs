// Stand-in for the B2C API contracts (outside library, not available): a B2C ticket of a sales order with its tasks,
// written from src/'s caller (Sale/OrderOutB2COperationLog.cs).
using System;
using BRATEREX.B2C.Contracts.Common;

namespace BRATEREX.B2C.Contracts.Sale
{
    /// <summary>The tasks of one B2C ticket.</summary>
    [Serializable]
    public class TicketOrder
    {
        public TaskOrder[] TaskOrderList { get; set; }
    }

    /// <summary>One task of a ticket, with its operations.</summary>
    [Serializable]
    public class TaskOrder
    {
        public Operation[] OperationList { get; set; }
    }
}
