// Stand-in for the B2C API server (outside server, not available here): the in-memory register that ContactClient
// and SaleClient share. It keeps what is posted and answers from it and from what the host or a test put in.
using System;
using System.Collections.Generic;
using System.Linq;
using BRATEREX.B2C.Contracts.Common;
using BRATEREX.B2C.Contracts.Contact;
using BRATEREX.B2C.Contracts.Sale;
using VECTON.B2C.Contracts.Common;

namespace BRATEREX.B2C.API
{
    /// <summary>What the B2C server holds. Every access goes under <see cref="Sync"/>.</summary>
    internal static class B2CRegister
    {
        internal static readonly object Sync = new object();

        /// <summary>B2C customer ID by (partner code, the customer's B2BID).</summary>
        internal static readonly Dictionary<Tuple<string, string>, int> Customers = new Dictionary<Tuple<string, string>, int>();

        internal static readonly Dictionary<int, Operation> Operations = new Dictionary<int, Operation>();

        /// <summary>Task links by B2C customer ID.</summary>
        internal static readonly List<Tuple<int, TaskLink>> TaskLinks = new List<Tuple<int, TaskLink>>();

        internal static readonly Dictionary<int, TicketOrder> TicketOrders = new Dictionary<int, TicketOrder>();

        internal static readonly List<CustomerMessageRequest> CustomerMessages = new List<CustomerMessageRequest>();

        internal static readonly List<OrderMessageRequest> OrderMessages = new List<OrderMessageRequest>();

        /// <summary>The customer's B2C ID: the one it carries, else the one kept for its B2BID, else a new one.</summary>
        internal static int GetCustomerID(CustomerBasic customer)
        {
            Tuple<string, string> key = Tuple.Create(customer.B2BPartnerCode ?? string.Empty, customer.B2BID ?? string.Empty);
            int id;
            if (customer.ID.HasValue)
            {
                id = customer.ID.Value;
            }
            else if (!Customers.TryGetValue(key, out id))
            {
                id = NextID(Customers.Values.Concat(TaskLinks.Select(i => i.Item1)));
            }

            Customers[key] = id;
            return id;
        }

        /// <summary>Keeps the operations, giving each one without an ID the next free one.</summary>
        internal static void AddOperations(IEnumerable<Operation> operations)
        {
            foreach (Operation operation in operations)
            {
                if (operation.IDOperation <= 0)
                {
                    operation.IDOperation = NextID(Operations.Keys);
                }

                Operations[operation.IDOperation] = operation;
            }
        }

        /// <summary>The operations that a message makes: one per e-mail and one per SMS it carries.</summary>
        internal static Operation[] NewOperations(string description, EmailMessage email, SMSMessage sms)
        {
            List<Operation> result = new List<Operation>(2);
            if (email != null)
            {
                result.Add(new OperationEMail() { OperationTypeCode = "EMAIL.SEND" });
            }

            if (sms != null)
            {
                result.Add(new OperationSMS() { OperationTypeCode = "SMS.SEND" });
            }

            foreach (Operation operation in result)
            {
                operation.CreateTime = DateTime.Now;
                operation.Description = description;
            }

            AddOperations(result);
            return result.ToArray();
        }

        internal static int NextID(IEnumerable<int> used)
        {
            return used.DefaultIfEmpty(0).Max() + 1;
        }
    }
}
