// Stand-in for the project's stored procedures that save a ticket with its number, close and open a task, search tasks
// with their ticket and list the objects of a contact's tickets (not available): part of the in-memory database
// (MemoryDatabase.cs, answered as the computed procedures of MemoryDatabase.Computed.cs are), written from their
// callers in src/Common (Ticket, TicketInfo, TaskClose, TaskOpen, TaskFilter, TaskFilterExt) and src/Core
// (ContactB2COperationLog).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> TaskProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pTicket_IU", (db, map) => db.TicketWrite(map) },
                { "pTicketInfo_IU", (db, map) => db.TicketWrite(map) },
                { "pTask_Close", (db, map) => new List<Dictionary<string, object>> { db.Close("Task", map, "IDTaskState", 3) } },
                { "pTask_Open", (db, map) => new List<Dictionary<string, object>> { db.Close("Task", map, "IDTaskState", 0) } },
                { "pTaskFilter_S", (db, map) => db.TaskSearch(map) },
                { "pTaskFilterExt_S", (db, map) => db.TaskSearch(map) },
                { "pContactB2COperationLog_S", (db, map) => db.ContactTicketObjects(map) },
            };

        /// <summary>
        /// pTicket_IU / pTicketInfo_IU: the Ticket row written as any _IU writes it; a new ticket also stores its number, the
        /// reversed base-36 digits of its new key padded to six with '0' (Ticket.GetTicketNumberFromID).
        /// </summary>
        private List<Dictionary<string, object>> TicketWrite(DataMap map)
        {
            bool isNew = IsNewKey(Stored(Value(map, "IDTicket")));
            Write("Ticket", "IU", map);
            Dictionary<string, object> row = RowsOf("Ticket").First(r => Same(Cell(r, "IDTicket"), Value(map, "IDTicket")));
            if (isNew)
            {
                var number = new StringBuilder();
                for (int id = Convert.ToInt32(Cell(row, "IDTicket"), CultureInfo.InvariantCulture); id > 0; id /= 36) number.Append("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[id % 36]);
                row["Number"] = number.ToString().PadRight(6, '0');
            }
            return new List<Dictionary<string, object>> { row };
        }

        /// <summary>
        /// pTaskFilter_S / pTaskFilterExt_S: the tasks matching the parameters that name their columns (lists given empty
        /// leave out), whose ticket is of the project IDProject or of one in IDProjectTable and has a source LIKE
        /// TicketSource, assigned to a user of IDUserTable, created on a day from DateFrom till DateTo and in an hour of the
        /// day from HourFrom till HourTo, each when given.
        /// </summary>
        private List<Dictionary<string, object>> TaskSearch(DataMap map)
        {
            map = WithoutEmptyLists(map);
            object project = Value(map, "IDProject"), source = Value(map, "TicketSource"), from = Value(map, "DateFrom"), till = Value(map, "DateTo");
            object hourFrom = Value(map, "HourFrom"), hourTill = Value(map, "HourTo");
            var projects = Value(map, "IDProjectTable") as IEnumerable<int>;
            var users = Value(map, "IDUserTable") as IEnumerable<int>;
            return Select("Task", map, "IDUserTable").Where(t =>
            {
                Dictionary<string, object> ticket = RowsOf("Ticket").FirstOrDefault(r => Same(Cell(r, "IDTicket"), Cell(t, "IDTicket"))) ?? new Dictionary<string, object>(Names);
                DateTime? created = Cell(t, "CreateTime") as DateTime?;
                return (IsEmpty(project) || Same(Cell(ticket, "IDProject"), project)) && (projects == null || projects.Any(p => Same(Cell(ticket, "IDProject"), p)))
                    && (IsEmpty(source) || Like(Cell(ticket, "Source"), source)) && (users == null || users.Any(u => Same(Cell(t, "IDUserAssigned"), u)))
                    && (IsEmpty(from) || Holds(created?.Date, ">=", ((DateTime)from).Date)) && (IsEmpty(till) || Holds(created?.Date, "<=", ((DateTime)till).Date))
                    && (IsEmpty(hourFrom) || Holds(created?.Hour, ">=", hourFrom)) && (IsEmpty(hourTill) || Holds(created?.Hour, "<=", hourTill));
            }).ToList();
        }

        /// <summary>
        /// pContactB2COperationLog_S: IDObject and Name of the owner's tickets about documents naming the contact as customer
        /// (contact role 3010, OrderOut.DocContactRoleCustomer): the ticket's object and source (OrderOutMessageSend: the
        /// document and its number); only those of the object IDObject when given.
        /// </summary>
        private List<Dictionary<string, object>> ContactTicketObjects(DataMap map)
        {
            object idObject = Value(map, "IDObject");
            return RowsOf("Ticket").Where(t => Same(Cell(t, "IDOwner"), Value(map, "IDOwner")) && (IsEmpty(idObject) || Same(Cell(t, "IDObject"), idObject))
                    && RowsOf("DocContactRole").Any(r => Same(Cell(r, "IDDoc"), Cell(t, "IDObject")) && Same(Cell(r, "IDDocContactRoleType"), 3010) && Same(Cell(r, "IDContact"), Value(map, "IDContact"))))
                .Select(t => new Dictionary<string, object>(Names) { ["IDObject"] = Cell(t, "IDObject"), ["Name"] = Cell(t, "Source") }).ToList();
        }
    }
}
