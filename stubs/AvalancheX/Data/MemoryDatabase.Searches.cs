// Stand-in for the project's stored procedures that read a ticket's event types with their operations as XML, find a
// customer contact by national ID in a country and search documents by state, text and date (not available): part of
// the in-memory database (MemoryDatabase.cs, answered as the computed procedures of MemoryDatabase.Computed.cs are),
// written from their callers in src/Common (Ticket2EventType, Ticket2EventTypeCollection), src/Core
// (ContactCustomerIDSelect) and src/Doc (DocExtFilter).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> SearchProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pTicket2EventType_S", (db, map) => db.TicketEventTypes(map) },
                { "pContactCustomer_ID_S", (db, map) => db.ContactCustomerByNumID(map) },
                { "pDocExtFilter_S", (db, map) => db.DocSearch(map) },
            };

        /// <summary>pTicket2EventType_S: the ticket's event types, each with its saved operation ids (IDOperationTable) as the
        /// XML IDOperationXml.</summary>
        private List<Dictionary<string, object>> TicketEventTypes(DataMap map)
        {
            return Select("Ticket2EventType", map, null).Select(r => new Dictionary<string, object>(r, Names) { ["IDOperationXml"] = Read(Cell(r, "IDOperationTable")) }).ToList();
        }

        /// <summary>pContactCustomer_ID_S: the customer contact with the national ID whose postal address is in the country;
        /// IDContact int.MinValue for none.</summary>
        private List<Dictionary<string, object>> ContactCustomerByNumID(DataMap map)
        {
            object idContact = RowsOf("ContactCustomer").Where(c => Same(Cell(c, "NumID"), Value(map, "NumID"))).Select(c => Cell(c, "IDContact"))
                .FirstOrDefault(id => RowsOf("ContactAddressPost").Any(a => Same(Cell(a, "IDContact"), id) && Same(Cell(a, "IDCountry"), Value(map, "IDCountry"))));
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names) { ["IDContact"] = idContact ?? int.MinValue } };
        }

        /// <summary>
        /// pDocExtFilter_S: the documents matching the lists given (states...), whose number (DocNumber) is LIKE SearchedText
        /// and whose document date (its DocDate of the type coded DOCDATE) lies from DocDateFrom till DocDateTo, each when given.
        /// </summary>
        private List<Dictionary<string, object>> DocSearch(DataMap map)
        {
            object text = Value(map, "SearchedText"), from = Value(map, "DocDateFrom"), till = Value(map, "DocDateTo");
            return Select("DocExtFilter", WithoutEmptyLists(map), null).Where(d =>
            {
                object date = OfType("DocDate", "IDDateType", "DOCDATE", "IDDoc", Cell(d, "IDDoc"), "Date");
                return (IsEmpty(text) || RowsOf("DocNumber").Any(n => Same(Cell(n, "IDDoc"), Cell(d, "IDDoc")) && Like(Cell(n, "Number"), text)))
                    && (IsEmpty(from) || Holds(date, ">=", from)) && (IsEmpty(till) || Holds(date, "<=", till));
            }).ToList();
        }
    }
}
