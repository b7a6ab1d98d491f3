// Stand-in for the project's stored procedures that store a new payment order and its attempts in their first state and
// read the payment methods a service may offer (not available): part of the in-memory database (MemoryDatabase.cs,
// answered as the computed procedures of MemoryDatabase.Computed.cs are), written from their callers in src/Payment
// (PaymentOrder, PaymentOrderTrans, PaymentServiceMethod, PaymentServiceMethodCollection, PaymentMethodEntry).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// The provider's methods are the rows of PaymentMethod (IDPaymentMethod, IDPaymentProvider, IDCountry, Code, Name,
        /// MinValue, MaxValue, ImageUrl, EnabledByProvider), one per country; a service's own choices are the rows of
        /// PaymentServiceMethod (IDPaymentService, IDPaymentMethod, EnabledByService, SortOrder) that pPaymentServiceMethod_IU writes.
        /// </summary>
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> PaymentProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pPaymentOrder_IU", (db, map) => db.WriteInFirstState("PaymentOrder", "IDPaymentOrderState", map) },
                { "pPaymentOrderTrans_I", (db, map) => db.WriteInFirstState("PaymentOrderTrans", "IDPaymentOrderTransState", map) },
                { "pPaymentServiceMethod_S", (db, map) => db.PaymentServiceMethods(map) },
            };

        /// <summary>
        /// pPaymentOrder_IU, pPaymentOrderTrans_I: writes the row as an _IU does; a new row, whose state the code never sends
        /// (PaymentOrder.Create, PaymentOrderTrans.Create: state 1, not inserted), starts in state 1.
        /// </summary>
        private List<Dictionary<string, object>> WriteInFirstState(string table, string state, DataMap map)
        {
            Write(table, "IU", map);
            Dictionary<string, object> row = RowsOf(table).First(r => Same(Cell(r, "ID" + table), Value(map, "ID" + table)));
            if (Cell(row, state) == null) row[state] = 1;
            return new List<Dictionary<string, object>> { row };
        }

        /// <summary>
        /// pPaymentServiceMethod_S: the provider's methods in IDCountry, each with the service's choice (EnabledByService,
        /// SortOrder) for IDPaymentService, or not enabled (SortOrder 0) where the service has none.
        /// </summary>
        private List<Dictionary<string, object>> PaymentServiceMethods(DataMap map)
        {
            object service = Stored(Value(map, "IDPaymentService"));
            return RowsOf("PaymentMethod").Where(m => Same(Cell(m, "IDCountry"), Value(map, "IDCountry"))).Select(m =>
            {
                Dictionary<string, object> chosen = RowsOf("PaymentServiceMethod").FirstOrDefault(s => Same(Cell(s, "IDPaymentService"), service) && Same(Cell(s, "IDPaymentMethod"), Cell(m, "IDPaymentMethod")));
                return new Dictionary<string, object>(m, Names)
                {
                    ["IDPaymentService"] = service,
                    ["EnabledByService"] = chosen == null ? false : Cell(chosen, "EnabledByService"),
                    ["SortOrder"] = chosen == null ? (short)0 : Cell(chosen, "SortOrder"),
                };
            }).ToList();
        }
    }
}
