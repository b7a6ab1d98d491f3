// Stand-in for the project's stored procedures that sum a sales document (not available): the VAT of each line taken out
// of its amount including VAT, the document's VAT summary per rate and the document browser's columns (total, customer,
// notes, lines, dates, currency): part of the in-memory database (MemoryDatabase.cs, answered as the computed procedures
// of MemoryDatabase.Computed.cs are), written from their callers in src/Doc (FlowBiz, DocVATCollection,
// DocExtDataCollection), src/Sale (OrderOutFlowCollection) and src/Tax (TaxDial.RemDPHCore).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> DocSumProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pOrderOutFlow_S", (db, map) => db.Select("OrderOutFlow", map, null).Select(db.WithLineVAT).ToList() },
                { "pDocVAT_S", (db, map) => db.DocVATs(map) },
                { "pDocExtData_S", (db, map) => db.DocExtData(map) },
            };

        /// <summary>
        /// A line (a row holding its FlowVAT columns) with its VAT as the database keeps it: a line with an amount including
        /// VAT (<see cref="Gross"/>) has VATValue = that amount x the rate's share rate / (1 + rate), and
        /// VATBase = the amount - VATValue, rounded in the document's currency by roles 3012 (share), 3010 (VAT) and 3011
        /// (base) as TaxDial.RemDPHCore takes VAT out of a gross amount. It is taken when read: the C# leaves a priced line's VAT
        /// to the database (OrderOutFlow.CalcVAT false: pFlowVAT_IU is sent 0), writes the line's price after its VAT row and
        /// changes the price without resending that row. A line without such an amount (an advance) keeps the VAT it was sent.
        /// </summary>
        private Dictionary<string, object> WithLineVAT(Dictionary<string, object> line)
        {
            object gross = Gross(Cell(line, "IDFlow"));
            if (IsEmpty(gross) || IsEmpty(Cell(line, "TaxVATRate"))) return line;
            object currency = RowsOf("DocBizCond").Where(c => Same(Cell(c, "IDDoc"), Cell(line, "IDDoc"))).Select(c => Cell(c, "IDCurrency")).FirstOrDefault();
            decimal amount = Convert.ToDecimal(gross, CultureInfo.InvariantCulture), rate = Convert.ToDecimal(Cell(line, "TaxVATRate"), CultureInfo.InvariantCulture);
            decimal vat = Rounded(currency, 3010, amount * Rounded(currency, 3012, rate / (1 + rate)));
            return new Dictionary<string, object>(line, Names) { ["VATValue"] = vat, ["VATBase"] = Rounded(currency, 3011, amount - vat) };
        }

        /// <summary>A line's amount including VAT: its flow price of type PriceTotal.</summary>
        private object Gross(object idFlow) => OfType("FlowPrice", "IDFlowPriceType", "PriceTotal", "IDFlow", idFlow, "ValueInclVAT");

        /// <summary>
        /// pDocVAT_S: the document's VAT rows per IDTaxVAT: the row the C# wrote (pDocVAT_Batch_IU, VAT it computed itself)
        /// plus the sums of base and VAT of the document's lines whose VAT the database takes out of their amount.
        /// </summary>
        private List<Dictionary<string, object>> DocVATs(DataMap map)
        {
            object idDoc = Value(map, "IDDoc");
            List<Dictionary<string, object>> rows = RowsOf("DocVAT").Where(r => Same(Cell(r, "IDDoc"), idDoc)).Select(r => new Dictionary<string, object>(r, Names)).ToList();
            List<Dictionary<string, object>> lines = RowsOf("Flow").Where(f => Same(Cell(f, "IDDoc"), idDoc) && !IsEmpty(Gross(Cell(f, "IDFlow"))))
                .SelectMany(f => RowsOf("FlowVAT").Where(v => Same(Cell(v, "IDFlow"), Cell(f, "IDFlow"))).Select(v => WithLineVAT(new Dictionary<string, object>(v, Names) { ["IDDoc"] = idDoc }))).ToList();
            foreach (IGrouping<int, Dictionary<string, object>> rate in lines.GroupBy(v => Convert.ToInt32(Cell(v, "IDTaxVAT"), CultureInfo.InvariantCulture)))
            {
                Dictionary<string, object> row = rows.FirstOrDefault(r => Same(Cell(r, "IDTaxVAT"), rate.Key));
                if (row == null)
                {
                    row = new Dictionary<string, object>(Names) { ["IDDoc"] = idDoc, ["IDTaxVAT"] = rate.Key, ["TaxVATRate"] = Cell(rate.First(), "TaxVATRate"), ["VATBase"] = 0m, ["VATValue"] = 0m };
                    rows.Add(row);
                }
                foreach (string column in new[] { "VATBase", "VATValue" })
                    row[column] = Convert.ToDecimal(Cell(row, column) ?? 0m, CultureInfo.InvariantCulture) + rate.Sum(v => Convert.ToDecimal(Cell(v, column), CultureInfo.InvariantCulture));
            }
            return rows;
        }

        /// <summary>
        /// pDocExtData_S: the listed documents (IDDocTable), each with its total (the document price of type PriceTotal), its
        /// customer (the contact of role CUSTOMER: its name, national ID and city from its contact row, the anonymous
        /// customer's name from PartnerAnonymousX as OrderOut.LoadCustomer takes it), its notes (texts NOTE and NOTEINTERNAL),
        /// its item lines' count and amount, its document and VAT dates and its conditions' currency.
        /// </summary>
        private List<Dictionary<string, object>> DocExtData(DataMap map)
        {
            return Select("DocExtData", map, null).Select(d =>
            {
                object idDoc = Cell(d, "IDDoc");
                object customer = OfType("DocContactRole", "IDDocContactRoleType", "CUSTOMER", "IDDoc", idDoc, "IDContact");
                Dictionary<string, object> contact = NamedRows("Contact").FirstOrDefault(c => Same(Cell(c, "IDContact"), customer))
                    ?? RowsOf("PartnerAnonymousX").FirstOrDefault(c => Same(Cell(c, "ID"), customer));
                List<object> amounts = RowsOf("Flow").Where(f => Same(Cell(f, "IDDoc"), idDoc))
                    .SelectMany(f => RowsOf("FlowItem").Where(i => Same(Cell(i, "IDFlow"), Cell(f, "IDFlow")))).Select(i => Cell(i, "Amount")).ToList();
                return new Dictionary<string, object>(d, Names)
                {
                    ["DocPriceTotalInclVAT"] = OfType("DocPrice", "IDDocPriceType", "PriceTotal", "IDDoc", idDoc, "ValueInclVAT"),
                    ["DocPriceTotalExclVAT"] = OfType("DocPrice", "IDDocPriceType", "PriceTotal", "IDDoc", idDoc, "ValueExclVAT"),
                    ["IDContact"] = customer,
                    ["ContactName"] = contact == null ? null : Cell(contact, "Name"),
                    ["ContactNumID"] = contact == null ? null : Cell(contact, "NumID"),
                    ["ContactCity"] = contact == null ? null : Cell(contact, "City"),
                    ["DocNote"] = OfType("DocText", "IDTextType", "NOTE", "IDDoc", idDoc, "Text"),
                    ["InternalNote"] = OfType("DocText", "IDTextType", "NOTEINTERNAL", "IDDoc", idDoc, "Text"),
                    ["FlowItemCount"] = (decimal)amounts.Count,
                    ["FlowAmountSum"] = amounts.Sum(a => Convert.ToDecimal(a ?? 0m, CultureInfo.InvariantCulture)),
                    ["DocDate"] = OfType("DocDate", "IDDateType", "DOCDATE", "IDDoc", idDoc, "Date"),
                    ["VATDate"] = OfType("DocDate", "IDDateType", "VATDATE", "IDDoc", idDoc, "Date"),
                    ["IDCurrency"] = RowsOf("DocBizCond").Where(c => Same(Cell(c, "IDDoc"), idDoc)).Select(c => Cell(c, "IDCurrency")).FirstOrDefault(),
                };
            }).ToList();
        }

        /// <summary>The column of the row of a document's (or line's) table whose type is the one of that code in
        /// &lt;table&gt;TypeX (DocDate of type DOCDATE); null when there is none.</summary>
        private object OfType(string table, string typeColumn, string code, string key, object id, string column)
        {
            object type = RowsOf(table + "TypeX").Where(t => Same(Cell(t, "Code"), code)).Select(t => Cell(t, "ID")).FirstOrDefault();
            return type == null ? null : RowsOf(table).Where(r => Same(Cell(r, key), id) && Same(Cell(r, typeColumn), type)).Select(r => Cell(r, column)).FirstOrDefault();
        }

        /// <summary>The value rounded as PriceRoundDial.RoundInst rounds it by a rule of method 10: by the first PriceRoundValueX
        /// rule of that method (in Sort order) of the currency and role whose band [PriceFrom, PriceTo) holds it, to the nearest
        /// multiple of the step ResultExpr (written with a decimal comma), halves away from zero; unchanged when no such rule.</summary>
        private decimal Rounded(object idCurrency, int role, decimal value)
        {
            Dictionary<string, object> rule = RowsOf("PriceRoundValueX").Where(r => Same(Cell(r, "IDCurrency"), idCurrency) && Same(Cell(r, "IDPriceRoundRole"), role)
                && Same(Cell(r, "IDRoundMethod"), 10) && Holds(Cell(r, "PriceFrom"), "<=", value) && Holds(Cell(r, "PriceTo"), ">", value))
                .OrderBy(r => Convert.ToInt32(Cell(r, "Sort"), CultureInfo.InvariantCulture)).FirstOrDefault();
            if (rule == null) return value;
            decimal step = decimal.Parse((string)Cell(rule, "ResultExpr"), new NumberFormatInfo { NumberDecimalSeparator = "," });
            return Math.Round(value / step, 0, MidpointRounding.AwayFromZero) * step;
        }
    }
}
