// Stand-in for the B2C API server client (outside server, not available here): an in-memory register of customer
// messages and their operations, written from src/'s callers (Common/ObjectMessageSend.cs,
// Common/B2COperationCommand.cs, Core/ContactB2COperationLog.cs).
using System;
using System.Linq;
using System.Threading.Tasks;
using BRATEREX.B2C.Contracts.Common;
using BRATEREX.B2C.Contracts.Contact;

namespace BRATEREX.B2C.API
{
    /// <summary>
    /// The contact part of the B2C API. APIKey and BaseUrl are kept but not used: the answers come from the shared
    /// in-memory register (what was posted, and what <see cref="Register"/> put in).
    /// </summary>
    public class ContactClient
    {
        public string APIKey { get; set; }

        public string BaseUrl { get; set; }

        /// <summary>Host/test side: gives the B2C customer <paramref name="idContactB2C"/> a task with its operations.</summary>
        public static void Register(int idContactB2C, TaskLink taskLink)
        {
            lock (B2CRegister.Sync)
            {
                B2CRegister.AddOperations(taskLink.OperationList ?? Array.Empty<Operation>());
                B2CRegister.TaskLinks.Add(Tuple.Create(idContactB2C, taskLink));
            }
        }

        /// <summary>Host/test side: the customer messages posted so far, oldest first.</summary>
        public static CustomerMessageRequest[] GetPostedCustomerMessages()
        {
            lock (B2CRegister.Sync)
            {
                return B2CRegister.CustomerMessages.ToArray();
            }
        }

        /// <summary>The operation <paramref name="idOperation"/> when it is a <typeparamref name="T"/>, else null.</summary>
        public Task<T> GetOperationAsync<T>(int idOperation, string b2bPartnerCode, string shop) where T : Operation
        {
            return Task.Run(() =>
            {
                lock (B2CRegister.Sync)
                {
                    Operation operation;
                    return B2CRegister.Operations.TryGetValue(idOperation, out operation) ? operation as T : null;
                }
            });
        }

        /// <summary>
        /// The tasks of the B2C customer <paramref name="idContactB2C"/>; with <paramref name="isUseTicketSource"/>
        /// only those linked to one of <paramref name="idObjects"/>. Each task is a copy, so a caller may change it.
        /// </summary>
        public Task<TaskLink[]> GetOperationListAsync(int idContactB2C, string idOwner, bool isUseTicketSource, string[] idObjects, string idMenu, string shop)
        {
            return Task.Run(() =>
            {
                lock (B2CRegister.Sync)
                {
                    return B2CRegister.TaskLinks
                        .Where(i => i.Item1 == idContactB2C && (!isUseTicketSource || (idObjects ?? Array.Empty<string>()).Contains(i.Item2.B2BID)))
                        .Select(i => new TaskLink() { B2BID = i.Item2.B2BID, TicketSource = i.Item2.TicketSource, OperationList = i.Item2.OperationList ?? Array.Empty<Operation>() })
                        .ToArray();
                }
            });
        }

        /// <summary>
        /// Keeps the message, finds or makes the customer's B2C ID, adds a task for the object <c>B2BID</c> with one
        /// operation per e-mail or SMS sent, and answers that the customer's B2BID is that B2C ID.
        /// </summary>
        public Task<CustomerMessageResponse[]> PostCustomerMessageAsync(CustomerMessageRequest request)
        {
            return Task.Run(() =>
            {
                lock (B2CRegister.Sync)
                {
                    int idCustomer = B2CRegister.GetCustomerID(request.CustomerBasic);
                    Operation[] operations = B2CRegister.NewOperations(request.MessageDescription, request.EmailMessage, request.SMSMessage);
                    B2CRegister.TaskLinks.Add(Tuple.Create(idCustomer, new TaskLink() { B2BID = request.B2BID, OperationList = operations }));
                    B2CRegister.CustomerMessages.Add(request);

                    return new CustomerMessageResponse[]
                    {
                        new CustomerMessageResponse() { B2BID = request.CustomerBasic.B2BID, ID = idCustomer.ToString() }
                    };
                }
            });
        }
    }
}
