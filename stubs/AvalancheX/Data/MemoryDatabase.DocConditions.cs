// Stand-in for the project's stored procedures that read a document's business conditions (the customer's terms for a
// document without its own), a document's texts one per text type and a customer's credit statistics from the debts of
// its documents (not available): part of the in-memory database (MemoryDatabase.cs, answered as the computed procedures
// of MemoryDatabase.Computed.cs are), written from their callers in src/Doc (DocBizCond, DocTextCollection) and
// src/Store (DocBizCondCustomerStats).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> DocConditionProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pDocBizCond_S", (db, map) => db.DocConditions(map) },
                { "pDocText_S", (db, map) => db.DocTexts(map) },
                { "pDocBizCondCustomer_Stats_S", (db, map) => db.CustomerStats(map) },
            };

        /// <summary>
        /// pDocBizCond_S: the customer's terms of the owner (PartnerBizCond of IDContact and IDOwner: credit, country...) with
        /// the document's stored conditions (DocBizCond of IDDoc) over them, answered for IDDoc; MarkAsNew when the document
        /// has none stored yet (its save inserts them).
        /// </summary>
        private List<Dictionary<string, object>> DocConditions(DataMap map)
        {
            object idDoc = Value(map, "IDDoc");
            Dictionary<string, object> stored = IsEmpty(idDoc) ? null : RowsOf("DocBizCond").FirstOrDefault(r => Same(Cell(r, "IDDoc"), idDoc));
            Dictionary<string, object> terms = RowsOf("PartnerBizCond").FirstOrDefault(r => Same(Cell(r, "IDContact"), Value(map, "IDContact")) && Same(Cell(r, "IDOwner"), Value(map, "IDOwner")));
            if (stored == null && terms == null) return new List<Dictionary<string, object>>();
            var row = new Dictionary<string, object>(terms ?? stored, Names);
            foreach (KeyValuePair<string, object> pair in stored ?? terms) row[pair.Key] = pair.Value;
            row["IDDoc"] = idDoc;
            row["MarkAsNew"] = stored == null;
            return new List<Dictionary<string, object>> { row };
        }

        /// <summary>pDocText_S: one row per text type (DocTextTypeX) of the document IDDoc, with its stored text (DocText) or
        /// an empty one, as a new document holds them.</summary>
        private List<Dictionary<string, object>> DocTexts(DataMap map)
        {
            object idDoc = Value(map, "IDDoc");
            return RowsOf("DocTextTypeX").Select(t => new Dictionary<string, object>(Names)
            {
                ["IDDoc"] = idDoc, ["IDTextType"] = Cell(t, "ID"), ["TextTypeName"] = Cell(t, "Name"), ["TextTypeIcon"] = Cell(t, "Icon"),
                ["Text"] = RowsOf("DocText").Where(r => Same(Cell(r, "IDDoc"), idDoc) && Same(Cell(r, "IDTextType"), Cell(t, "ID"))).Select(r => Cell(r, "Text")).FirstOrDefault() ?? string.Empty,
            }).ToList();
        }

        /// <summary>
        /// pDocBizCondCustomer_Stats_S: the customer's account with the owner, from the debt rows (FlowForDebt) of its documents
        /// (those of IDOwnerCompany IDOwner whose CUSTOMER role is IDContact): a debt is open for what the payments naming it in
        /// their FlowAffectedList leave (there stored with the opposite sign to the payment, FlowPayment.Fetch) and overdue when
        /// its document's PAYDATE has passed. DebtTable sums the open debts per currency, DebtOverdueTable the overdue ones, as
        /// &lt;Rows&gt;&lt;Row&gt;&lt;IDCurrency/&gt;&lt;Price/&gt;&lt;/Row&gt;&lt;/Rows&gt;; the advance, block and backorder tables stay empty: no
        /// saved row tells them.
        /// </summary>
        private List<Dictionary<string, object>> CustomerStats(DataMap map)
        {
            List<XElement> paid = RowsOf("FlowPayment").Select(p => Cell(p, "FlowAffectedList")).OfType<string>().SelectMany(x => XDocument.Parse(x).Root.Descendants("Flow")).ToList();
            var debts = RowsOf("Doc").Where(d => Same(Cell(d, "IDOwnerCompany"), Value(map, "IDOwner"))
                    && Same(OfType("DocContactRole", "IDDocContactRoleType", "CUSTOMER", "IDDoc", Cell(d, "IDDoc"), "IDContact"), Value(map, "IDContact")))
                .SelectMany(d => Select("FlowForDebt", new DataMap { { "IDDoc", Cell(d, "IDDoc") } }, null).Select(f => (Currency: Convert.ToInt32(Cell(f, "IDCurrency")),
                    Open: Convert.ToDecimal(Cell(f, "Price")) + paid.Where(p => Same((int)p.Element("IDFlow"), Cell(f, "IDFlow"))).Sum(p => (decimal)p.Element("Price")),
                    Overdue: Holds(OfType("DocDate", "IDDateType", "PAYDATE", "IDDoc", Cell(d, "IDDoc"), "Date"), "<", DateTime.Today))))
                .Where(f => f.Open != 0).ToList();
            string Sums(IEnumerable<(int Currency, decimal Open, bool Overdue)> rows) => new XElement("Rows", rows.GroupBy(r => r.Currency)
                .Select(g => new XElement("Row", new XElement("IDCurrency", g.Key), new XElement("Price", g.Sum(r => r.Open))))).ToString();
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>(Names) { ["DebtTable"] = Sums(debts), ["DebtOverdueTable"] = Sums(debts.Where(d => d.Overdue)) },
            };
        }
    }
}
