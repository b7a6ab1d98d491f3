// Stand-in for the B2C API server client (outside server, not available here): an in-memory register of order
// messages and the tickets they open, written from src/'s callers (Sale/OrderOutMessageSend.cs,
// Sale/OrderOutB2COperationLog.cs).
using System;
using System.Linq;
using System.Threading.Tasks;
using BRATEREX.B2C.Contracts.Common;
using BRATEREX.B2C.Contracts.Sale;

namespace BRATEREX.B2C.API
{
    /// <summary>
    /// The sale part of the B2C API. APIKey and BaseUrl are kept but not used: the answers come from the shared
    /// in-memory register (what was posted, and what <see cref="Register"/> put in).
    /// </summary>
    public class SaleClient
    {
        public string APIKey { get; set; }

        public string BaseUrl { get; set; }

        /// <summary>Host/test side: puts the ticket <paramref name="idTicket"/> with its tasks and operations in.</summary>
        public static void Register(int idTicket, TicketOrder ticketOrder)
        {
            lock (B2CRegister.Sync)
            {
                foreach (TaskOrder taskOrder in ticketOrder.TaskOrderList ?? Array.Empty<TaskOrder>())
                {
                    B2CRegister.AddOperations(taskOrder.OperationList ?? Array.Empty<Operation>());
                }

                B2CRegister.TicketOrders[idTicket] = ticketOrder;
            }
        }

        /// <summary>Host/test side: the order messages posted so far, oldest first.</summary>
        public static OrderMessageRequest[] GetPostedOrderMessages()
        {
            lock (B2CRegister.Sync)
            {
                return B2CRegister.OrderMessages.ToArray();
            }
        }

        /// <summary>The ticket <paramref name="idTicket"/>, or null when there is none.</summary>
        public Task<TicketOrder> GetTicketOrderAsync(int idTicket, string ticketType, string shop)
        {
            return Task.Run(() =>
            {
                lock (B2CRegister.Sync)
                {
                    TicketOrder ticketOrder;
                    return B2CRegister.TicketOrders.TryGetValue(idTicket, out ticketOrder) ? ticketOrder : null;
                }
            });
        }

        /// <summary>
        /// Keeps the message, finds or makes the customer's B2C ID, opens a ticket when the message names none (or
        /// one not known yet), adds a task with one operation per e-mail or SMS sent, and answers both IDs.
        /// </summary>
        public Task<OrderMessageResponse> PostOrderMessageAsync(OrderMessageRequest request)
        {
            return Task.Run(() =>
            {
                lock (B2CRegister.Sync)
                {
                    int idCustomer = B2CRegister.GetCustomerID(request.CustomerBasic);
                    int idTicket = request.TicketID ?? B2CRegister.NextID(B2CRegister.TicketOrders.Keys);
                    TicketOrder ticketOrder;
                    if (!B2CRegister.TicketOrders.TryGetValue(idTicket, out ticketOrder))
                    {
                        ticketOrder = new TicketOrder() { TaskOrderList = Array.Empty<TaskOrder>() };
                        B2CRegister.TicketOrders[idTicket] = ticketOrder;
                    }

                    Operation[] operations = B2CRegister.NewOperations(request.MessageDescription, request.EmailMessage, request.SMSMessage);
                    ticketOrder.TaskOrderList = (ticketOrder.TaskOrderList ?? Array.Empty<TaskOrder>())
                        .Concat(new TaskOrder[] { new TaskOrder() { OperationList = operations } })
                        .ToArray();
                    B2CRegister.OrderMessages.Add(request);

                    return new OrderMessageResponse() { TicketID = idTicket, CustomerID = idCustomer };
                }
            });
        }
    }
}
