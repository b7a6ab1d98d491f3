// Stand-in for the project's stored procedures that read a document's business conditions (the customer's terms for a
// document without its own), a document's texts one per text type, a customer's credit statistics from the debts of
// its documents, write a payment of debts and tell whether a document's VAT date may change (not available): part of the
// in-memory database (MemoryDatabase.cs, answered as the computed procedures of MemoryDatabase.Computed.cs are), written
// from their callers in src/Doc (DocBizCond, DocTextCollection, FlowPayment, DocDateVATCanUpdate, DocDate) and
// src/Store (DocBizCondCustomerStats).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using AvalancheX.Components;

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
                { "pFlowPayment_IU", (db, map) => db.PaymentWrite(map) },
                { "pDocDateVATCanUpdate_S", (db, map) => db.VATDateCanUpdate(map) },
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

        /// <summary>
        /// pFlowPayment_IU: each call writes a new payment row (IDFlowDebt), as a saved payment is read-only and is cancelled
        /// by a negated copy (FlowPayment.DeleteSelf); its FlowAffectedList keeps the debts with the opposite sign to the
        /// payment, as FlowPayment.Fetch reads them, and goes back as it was sent. What the call does not send (the account's
        /// type, role, currency, target...) is the account's as its earlier payment on the flow (IDFlow, IDAccount) holds it.
        /// </summary>
        private List<Dictionary<string, object>> PaymentWrite(DataMap map)
        {
            var row = new Dictionary<string, object>(RowsOf("FlowPayment").LastOrDefault(p => Same(Cell(p, "IDFlow"), Value(map, "IDFlow"))
                && Same(Cell(p, "IDAccount"), Value(map, "IDAccount"))) ?? new Dictionary<string, object>(), Names);
            foreach (KeyValuePair<DataMapping, object> entry in map.Where(e => !e.Key.IsOutput)) row[Column(entry.Key.Name)] = Stored(entry.Value);
            XDocument list = XDocument.Parse((string)Value(map, "FlowAffectedList"));
            foreach (XElement price in list.Root.Descendants("Price")) price.Value = (-(decimal)price).ToString(CultureInfo.InvariantCulture);
            row["IDFlowDebt"] = NextNumber("IDFlowDebt");
            row["FlowAffectedList"] = list.ToString();
            Stamp(row, map);
            Table("FlowPayment").Add(row);
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(row, Names) { ["FlowAffectedList"] = Value(map, "FlowAffectedList") } };
        }

        /// <summary>
        /// pDocDateVATCanUpdate_S: Result 1 when the VAT date is on or after the first day of this month, or of the previous
        /// month while today's day is at most the VATDateChangeMinDay of the document's branch (ContactBranchInfoDialX,
        /// 10 when not set), as DocDate.ValidateVATDate tells; else 0.
        /// </summary>
        private List<Dictionary<string, object>> VATDateCanUpdate(DataMap map)
        {
            object branch = RowsOf("Doc").Where(d => Same(Cell(d, "IDDoc"), Value(map, "IDDoc"))).Select(d => Cell(d, "IDOwnerBranch")).FirstOrDefault();
            object minDay = Entry("ContactBranchInfoDialX", branch, "VATDateChangeMinDay");
            DateTime from = DateTimeSupport.CESTToday;
            if (from.Day <= (IsEmpty(minDay) ? 10 : Convert.ToInt32(minDay, CultureInfo.InvariantCulture))) from = from.AddMonths(-1);
            bool allowed = Convert.ToDateTime(Value(map, "DocDateVAT"), CultureInfo.InvariantCulture) >= from.AddDays(1 - from.Day);
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names) { ["Result"] = allowed ? 1 : 0 } };
        }
    }
}
