// Stand-in for the project's stored procedures of sales documents that save table-valued parameters, read joined views,
// or close a document (not available): part of the in-memory database
// (MemoryDatabase.cs), written from their callers in src/Doc and src/Sale.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        // Batch procedures whose table-valued parameter's columns fill these columns of the procedure's table, in order.
        private static readonly Dictionary<string, string[]> Batches = new Dictionary<string, string[]>(Names)
        {
            { "pDocContactRole_Batch_IUD", new[] { "IDDoc", "IDDocContactRoleType", "IDContact" } },
            { "pDocNumber_Batch_IUD", new[] { "IDDoc", "IDDocNumberType", "Number" } },
            { "pDocDate_Batch_IUD", new[] { "IDDoc", "IDDateType", "Date" } },
            { "pDocText_Batch_IUD", new[] { "IDDoc", "IDTextType", "Text" } },
            { "pDocVAT_Batch_IU", new[] { "IDDoc", "IDTaxVAT", "TaxVATRate", "VATBase", "VATValue" } },
            { "pFlowNumber_Batch_IUD", new[] { "IDFlow", "IDFlowNumberType", "Number" } },
            { "pFlowText_Batch_IUD", new[] { "IDFlow", "IDTextType", "Text" } },
        };

        // Views over a base table (first, with the [column=value] its rows must have) whose rows are joined with the row of
        // each other table that has the same value in the column named after the dot, or else the same ID<table> (a code the
        // row refers to), or else the same ID<base> (a table extending the base, written by that key): an order is a document;
        // an order line (with what it blocks in its store), a debt or an advance is a flow of its object type with its item
        // data, debt data and VAT, a payment one of its type; a document's tax data names its tax rule; the document search
        // reads the documents.
        private static readonly Dictionary<string, string[]> Joins = new Dictionary<string, string[]>(Names)
        {
            { "OrderOut", new[] { "Doc", "OrderOut" } },
            { "OrderOutFlow", new[] { "Flow[IDObjectType=20010]", "FlowItem", "FlowVAT", "OrderOutFlow", "OrderOutFlowRestStore", "FlowItemData.IDItem" } },
            { "FlowForDebt", new[] { "Flow[IDObjectType=20050]", "FlowForDebt", "FlowVAT" } },
            { "FlowForAdvance", new[] { "Flow[IDObjectType=20020]", "FlowForDebt", "FlowVAT" } },
            { "FlowForAdvanceApply", new[] { "Flow[IDObjectType=20040]", "FlowForAdvanceApply", "FlowVAT" } },
            { "FlowForPayment", new[] { "Flow[IDObjectType=20060]" } },
            { "DocTax", new[] { "DocTax", "TaxRule" } },
            { "DocExtFilter", new[] { "Doc" } },
            { "DocExtData", new[] { "Doc" } },
        };
        private static readonly Regex BasePattern = new Regex(@"^(?<table>\w+)(?:\[(?<column>\w+)=(?<value>-?\d+)\])?$");

        // Columns a view returns as NULL when none of its joined rows holds them (what is not written for a row).
        private static readonly Dictionary<string, string[]> ViewColumns = new Dictionary<string, string[]>(Names)
        {
            { "OrderOutFlow", new[] { "IDFlowParent", "IDFlowStore", "IDFlowOrderIn", "IDFlowAccessoryParent", "IDAttribute", "IDStoreShift", "IDVATReverseChargeType", "IDTaxPHE", "TaxPHEValue" } },
        };

        /// <summary>The rows of a view (Joins); null for any other table.</summary>
        private List<Dictionary<string, object>> SelectView(string table, DataMap map, string skip)
        {
            if (!Joins.TryGetValue(table, out string[] tables)) return null;
            Match spec = BasePattern.Match(tables[0]);
            string key = "ID" + spec.Groups["table"].Value;
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> row in SelectRows(spec.Groups["table"].Value, map, null))
            {
                if (spec.Groups["column"].Success && !Same(row.TryGetValue(spec.Groups["column"].Value, out object c) ? c : null, int.Parse(spec.Groups["value"].Value, CultureInfo.InvariantCulture))) continue;
                var merged = new Dictionary<string, object>(row, Names);
                object id = row.TryGetValue(key, out object k) ? k : null;
                if (!merged.ContainsKey("ID")) merged["ID"] = id;
                foreach (string join in tables.Skip(1))
                {
                    string joined = join.Split('.')[0];
                    if (!_tables.ContainsKey(joined)) continue;
                    string by = join.Contains('.') ? join.Split('.')[1] : merged.ContainsKey("ID" + joined) ? "ID" + joined : key;
                    object value = merged.TryGetValue(by, out object b) ? b : null;
                    Dictionary<string, object> more = _tables[joined].FirstOrDefault(e => Same(e.TryGetValue(by, out object v) ? v : null, value));
                    if (more == null) continue;
                    foreach (KeyValuePair<string, object> pair in more.Where(p => !merged.ContainsKey(p.Key))) merged[pair.Key] = pair.Value;
                }
                foreach (string column in ViewColumns.TryGetValue(table, out string[] columns) ? columns : new string[0])
                {
                    if (!merged.ContainsKey(column)) merged[column] = null;
                }
                result.Add(merged);
            }
            return result;
        }

        /// <summary>The key of a table's row: ID&lt;Table&gt;, or for a table a view joins to its base, the base's key when ID&lt;Table&gt; is not given.</summary>
        private static string OwnKey(string table, List<string> names)
        {
            string own = "ID" + table;
            string[] joined = Joins.Values.FirstOrDefault(v => v.Skip(1).Contains(table, Names));
            return joined != null && !names.Contains(own, Names) ? "ID" + BasePattern.Match(joined[0]).Groups["table"].Value : own;
        }

        /// <summary>The user who writes a row is kept as its creator (a new row) and its last modifier, with the time.</summary>
        private static void Stamp(Dictionary<string, object> row, DataMap map)
        {
            object user = Value(map, "IDUser");
            if (IsEmpty(user)) return;
            if (!row.ContainsKey("IDUserCreate"))
            {
                row["IDUserCreate"] = user;
                row["CreateTime"] = DateTime.Now;
            }
            row["IDUserModify"] = user;
            row["ModifyTime"] = DateTime.Now;
        }

        /// <summary>
        /// Writes each row of the table-valued parameter of a known batch procedure into its table: the parameter's columns in
        /// order fill the columns listed in <see cref="Batches"/>; the first two name the row, and a row with no other value
        /// deletes it. Any other batch procedure is only recorded.
        /// </summary>
        private void WriteBatch(string procedure, string table, DataMap map)
        {
            DataTable data = map.Select(e => e.Value).OfType<DataTable>().FirstOrDefault();
            if (Batches.TryGetValue(procedure, out string[] columns) && data != null)
            {
                List<Dictionary<string, object>> rows = Table(table);
                foreach (DataRow source in data.Rows)
                {
                    Dictionary<string, object> row = rows.FirstOrDefault(r => Same(r.TryGetValue(columns[0], out object a) ? a : null, source[0])
                        && Same(r.TryGetValue(columns[1], out object b) ? b : null, source[1]));
                    if (row != null) rows.Remove(row);
                    if (Enumerable.Range(2, columns.Length - 2).All(i => Stored(source[i]) == null)) continue;
                    row = row ?? new Dictionary<string, object>(Names);
                    for (int i = 0; i < columns.Length; i++) row[columns[i]] = Stored(source[i]);
                    rows.Add(row);
                }
            }
            WriteBack(map, null, false);
        }

        /// <summary>
        /// p&lt;Table&gt;_Close: closes the row named by ID&lt;Table&gt;, or else by the first ID&lt;Other&gt; parameter naming a row of
        /// another table (pInvoice_Close with IDDoc closes the Doc row): state 1 (or the given state column's value) and the next version.
        /// </summary>
        private Dictionary<string, object> Close(string table, DataMap map, string column = "IDState", int state = 1)
        {
            Dictionary<string, object> row = FindByKey(table, map);
            foreach (KeyValuePair<DataMapping, object> entry in map)
            {
                string name = Column(entry.Key.Name);
                if (row != null) break;
                if (name.StartsWith("ID", StringComparison.OrdinalIgnoreCase) && !Names.Equals(name, "IDUser")) row = FindByKey(name.Substring(2), map);
            }
            if (row != null)
            {
                row[column] = state;
                StepVersion(row);
            }
            return row;
        }

        /// <summary>Gives the row the next version (1 for a row without one).</summary>
        private static void StepVersion(Dictionary<string, object> row)
        {
            row["Version"] = (row.TryGetValue("Version", out object version) && version != null ? Convert.ToInt32(version, CultureInfo.InvariantCulture) : 0) + 1;
        }
    }
}
