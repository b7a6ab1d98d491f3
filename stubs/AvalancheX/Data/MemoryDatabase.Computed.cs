// Stand-in for the project's stored procedures that compute their answer from several rows of the database (not
// available): the item code and bar-code existence checks, items by code and by search text, the taxes an item may
// carry, the unit pairs of an item and the links between items with the linked item's code, name and units (also as
// XML with their rates), the items of an XML list, the units a link may use and a catalogue's hierarchies by role and
// text, written from their callers in src/Item (ItemCodeExists, ItemBarCodeExists, ItemIDByCodeSelect, ItemQuickSearch,
// ItemTaxCollection, ItemUnitIDCollection, ItemLink, ItemLinkCollection, ItemsLinksSelect, ItemsLinkRatesSelect,
// ItemInfoCollection, ItemLinkUnitCollection, ItemHierarchyDial).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// Procedures answered from the tables by a computation of their own: each gives its result rows (Fetch returns
        /// them, Execute writes the first one's values into the typed entries).
        /// </summary>
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> Computed =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pItemCode_Exists", (db, map) => db.ItemCodeExists(map) },
                { "pItemBarCode_Exists", (db, map) => db.ItemBarCodeExists(map) },
                { "pItem_IDByCode_S", (db, map) => db.ItemIDsByCode(map) },
                { "pItem_SearchArticle_S", (db, map) => db.ItemSearch(map) },
                { "pItemTax_S", (db, map) => db.ItemTaxes(map) },
                { "pItemUnit_ID_S", (db, map) => db.ItemUnitPairs(map) },
                { "pItemLink_Create", (db, map) => db.ItemLinkCreate(map) },
                { "pItemLink_S", (db, map) => db.ItemLinks(map) },
                { "pItemLinkDescendant_S", (db, map) => db.ItemLinks(map) },
                { "pItem_ItemLink_S", (db, map) => db.ItemLinksXml(map) },
                { "pItem_ItemLinkRate_S", (db, map) => db.ItemLinkRatesXml(map) },
                { "pItemInfo_S", (db, map) => db.ItemInfos(map) },
                { "pItemLinkUnit_S", (db, map) => db.ItemLinkUnits(map) },
                { "pItemHierarchyDial_S", (db, map) => db.ItemHierarchyDial(map) },
            };

        /// <summary>The body of a computed procedure, from the tables of this file and of the other partial files.</summary>
        private static bool FindComputed(string procedure, out Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>> body)
        {
            return Computed.TryGetValue(procedure, out body) || PartnerProcedures.TryGetValue(procedure, out body)
                || OwnerProcedures.TryGetValue(procedure, out body) || AttributeProcedures.TryGetValue(procedure, out body)
                || SearchProcedures.TryGetValue(procedure, out body) || TaskProcedures.TryGetValue(procedure, out body)
                || WorkPlanProcedures.TryGetValue(procedure, out body) || ViewProcedures.TryGetValue(procedure, out body)
                || DocSumProcedures.TryGetValue(procedure, out body) || PriceProcedures.TryGetValue(procedure, out body)
                || PaymentProcedures.TryGetValue(procedure, out body) || DocConditionProcedures.TryGetValue(procedure, out body)
                || StoreProcedures.TryGetValue(procedure, out body);
        }

        /// <summary>Records and answers a computed procedure run for its typed entries; false for any other procedure.</summary>
        private bool TryComputed(string procedure, DataMap map)
        {
            if (!FindComputed(procedure, out Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>> body)) return false;
            Record(procedure, map);
            WriteBack(map, body(this, map).FirstOrDefault(), false);
            return true;
        }

        /// <summary>Records and answers a computed procedure read for rows; false for any other procedure.</summary>
        private bool TryComputed(string procedure, DataMap map, DataMapping[] columns, out DataMap[] rows)
        {
            rows = null;
            if (!FindComputed(procedure, out Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>> body)) return false;
            Record(procedure, map);
            rows = body(this, map ?? new DataMap()).Select(r => Project(r, columns)).ToArray();
            return true;
        }

        private IEnumerable<Dictionary<string, object>> RowsOf(string table)
        {
            return _tables.TryGetValue(table, out List<Dictionary<string, object>> rows) ? rows : Enumerable.Empty<Dictionary<string, object>>();
        }

        private static object Cell(Dictionary<string, object> row, string column) => row.TryGetValue(column, out object value) ? Stored(value) : null;

        /// <summary>
        /// One row (Code, Result) per row of the table-valued parameter: Result 1 when an item of the catalogue (if given),
        /// of one of the object types (if given) and other than IDItemExcept (if given) has that code.
        /// </summary>
        private List<Dictionary<string, object>> ItemCodeExists(DataMap map)
        {
            var result = new List<Dictionary<string, object>>();
            foreach (DataRow asked in map.Select(e => e.Value).OfType<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()))
            {
                object code = Stored(asked["Code"]), except = Stored(asked["IDItemExcept"]), catalog = Stored(asked["IDCatalog"]);
                string[] types = (Stored(asked["IDObjectTypeList"]) as string)?.Split(',');
                bool exists = RowsOf("Item").Any(r => Same(Cell(r, "Code"), code)
                    && (catalog == null || Same(Cell(r, "IDCatalog"), catalog))
                    && (except == null || !Same(Cell(r, "IDItem"), except))
                    && (types == null || types.Any(t => Same(Cell(r, "IDObjectType"), int.Parse(t)))));
                result.Add(new Dictionary<string, object>(Names) { ["Code"] = code, ["Result"] = exists ? 1 : 0 });
            }
            return result;
        }

        /// <summary>Result 1 when another item (of the catalogue, where both name one) has a bar code of that value.</summary>
        private List<Dictionary<string, object>> ItemBarCodeExists(DataMap map)
        {
            object value = Stored(Value(map, "Value")), item = Stored(Value(map, "IDItem")), catalog = Stored(Value(map, "IDCatalog"));
            bool exists = RowsOf("ItemBarCode").Any(r => Same(Cell(r, "Value"), value) && !Same(Cell(r, "IDItem"), item)
                && (IsEmpty(catalog) || Cell(r, "IDCatalog") == null || Same(Cell(r, "IDCatalog"), catalog)));
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names) { ["Result"] = exists ? 1 : 0 } };
        }

        /// <summary>
        /// (ItemCode, IDItem) of the catalogue's items whose code is in ItemCodeTable; with IDItemCodeType, of those having
        /// an additional code of that type in the list.
        /// </summary>
        private List<Dictionary<string, object>> ItemIDsByCode(DataMap map)
        {
            var codes = (Value(map, "ItemCodeTable") as IEnumerable<string> ?? Enumerable.Empty<string>()).ToList();
            object catalog = Stored(Value(map, "IDCatalog")), codeType = Stored(Value(map, "IDItemCodeType"));
            List<Dictionary<string, object>> items = RowsOf("Item").Where(r => IsEmpty(catalog) || Same(Cell(r, "IDCatalog"), catalog)).ToList();
            IEnumerable<(object Code, object IDItem)> found = IsEmpty(codeType)
                ? items.Select(r => (Cell(r, "Code"), Cell(r, "IDItem")))
                : RowsOf("ItemCode").Where(c => Same(Cell(c, "IDItemCodeType"), codeType) && items.Any(r => Same(Cell(r, "IDItem"), Cell(c, "IDItem"))))
                    .Select(c => (Cell(c, "Value"), Cell(c, "IDItem")));
            return found.Where(f => codes.Any(code => Same(f.Code, code)))
                .Select(f => new Dictionary<string, object>(Names) { ["ItemCode"] = f.Code, ["IDItem"] = f.IDItem }).ToList();
        }

        /// <summary>
        /// FoundResults: &lt;Items&gt;&lt;Item IDItem=".."/&gt;&lt;/Items&gt; of the articles whose code or name is LIKE SearchedText, of the
        /// catalogues in IDCatalogTable and in a hierarchy of IDHierarchyTable when given.
        /// </summary>
        private List<Dictionary<string, object>> ItemSearch(DataMap map)
        {
            string pattern = (string)Value(map, "SearchedText") ?? "%";
            var catalogs = Value(map, "IDCatalogTable") as IEnumerable<int>;
            var hierarchies = Value(map, "IDHierarchyTable") as IEnumerable<int>;
            IEnumerable<Dictionary<string, object>> found = RowsOf("Item").Where(r => Same(Cell(r, "IDObjectType"), 2001) && (Like(Cell(r, "Code"), pattern) || Like(Cell(r, "Name"), pattern))
                && (catalogs == null || catalogs.Any(c => Same(Cell(r, "IDCatalog"), c)))
                && (hierarchies == null || RowsOf("ItemHierarchy").Any(h => Same(Cell(h, "IDItem"), Cell(r, "IDItem")) && hierarchies.Any(id => Same(Cell(h, "IDHierarchy"), id)))));
            var xml = new XElement("Items", found.Select(r => new XElement("Item", new XAttribute("IDItem", Cell(r, "IDItem")))));
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names) { ["FoundResults"] = xml.ToString() } };
        }

        /// <summary>SQL LIKE: % stands for any text, _ for one character; case is ignored.</summary>
        private static bool Like(object text, string pattern)
        {
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return text is string t && System.Text.RegularExpressions.Regex.IsMatch(t, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        /// <summary>The rows of the items listed in ItemIDs (&lt;Items&gt;&lt;Item IDItem=".."/&gt;&lt;/Items&gt;).</summary>
        private List<Dictionary<string, object>> ItemInfos(DataMap map)
        {
            List<int> ids = XElement.Parse((string)Value(map, "ItemIDs")).Elements("Item").Select(i => (int)i.Attribute("IDItem")).ToList();
            return RowsOf("Item").Where(r => ids.Any(id => Same(Cell(r, "IDItem"), id))).ToList();
        }

        /// <summary>The hierarchies (ID, Code, Name...) of the catalogue and role, with the ID IDItemHierarchy or a code or name LIKE
        /// SearchedText when given.</summary>
        private List<Dictionary<string, object>> ItemHierarchyDial(DataMap map)
        {
            object id = Stored(Value(map, "IDItemHierarchy"));
            string text = (string)Value(map, "SearchedText");
            return RowsOf("Hierarchy").Where(h => Same(Cell(h, "IDCatalog"), Value(map, "IDCatalog")) && Same(Cell(h, "IDHierarchyRole"), Value(map, "IDHierarchyRole"))
                && (IsEmpty(id) || Same(Cell(h, "ID"), id)) && (text == null || Like(Cell(h, "Code"), text) || Like(Cell(h, "Name"), text))).ToList();
        }

        /// <summary>
        /// The taxes an item may carry: each row of the table Tax (filtered by the parameters naming its columns) with the
        /// item's own ItemTax row of that tax (its key, Selected, Amount...), or unselected when it has none.
        /// </summary>
        private List<Dictionary<string, object>> ItemTaxes(DataMap map)
        {
            object item = Stored(Value(map, "IDItem"));
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> tax in Select("Tax", map, null))
            {
                var row = new Dictionary<string, object>(tax, Names) { ["IDItem"] = item, ["IDItemTax"] = null, ["Selected"] = false };
                Dictionary<string, object> own = RowsOf("ItemTax").FirstOrDefault(r => Same(Cell(r, "IDItem"), item) && Same(Cell(r, "IDTax"), Cell(tax, "IDTax")));
                if (own != null)
                {
                    foreach (KeyValuePair<string, object> pair in own) row[pair.Key] = pair.Value;
                }
                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// For each item of the XML list (IDItem, IDUnitFrom, IDUnitTo), the item's two ItemUnit rows: named by the unit,
        /// or else the one whose role list holds IDUnitRoleFrom / IDUnitRoleTo; items missing either side give no row.
        /// </summary>
        private List<Dictionary<string, object>> ItemUnitPairs(DataMap map)
        {
            var result = new List<Dictionary<string, object>>();
            foreach (XElement asked in XDocument.Parse((string)Value(map, "ItemUnitIDDataXml")).Root.Elements("ItemUnitIDData"))
            {
                int idItem = (int)asked.Element("IDItem");
                List<Dictionary<string, object>> units = RowsOf("ItemUnit").Where(r => Same(Cell(r, "IDItem"), idItem)).ToList();
                Dictionary<string, object> from = UnitOf(units, asked.Element("IDUnitFrom"), Value(map, "IDUnitRoleFrom"));
                Dictionary<string, object> to = UnitOf(units, asked.Element("IDUnitTo"), Value(map, "IDUnitRoleTo"));
                if (from == null || to == null) continue;
                result.Add(new Dictionary<string, object>(Names)
                {
                    ["IDItem"] = idItem,
                    ["IDUnitFrom"] = Cell(from, "IDUnit"), ["IDUnitRoleFrom"] = Stored(Value(map, "IDUnitRoleFrom")),
                    ["UnitFromAmountFrom"] = Cell(from, "AmountFrom"), ["UnitFromAmountTo"] = Cell(from, "AmountTo"),
                    ["UnitFromIndivisibleAmount"] = Cell(from, "IndivisibleAmount"),
                    ["IDUnitTo"] = Cell(to, "IDUnit"), ["IDUnitRoleTo"] = Stored(Value(map, "IDUnitRoleTo")),
                    ["UnitToAmountFrom"] = Cell(to, "AmountFrom"), ["UnitToAmountTo"] = Cell(to, "AmountTo"),
                    ["UnitToIndivisibleAmount"] = Cell(to, "IndivisibleAmount"),
                });
            }
            return result;
        }

        private static Dictionary<string, object> UnitOf(List<Dictionary<string, object>> units, XElement unit, object role)
        {
            if (unit != null) return units.FirstOrDefault(r => Same(Cell(r, "IDUnit"), (int)unit));
            if (IsEmpty(role)) return null;
            return units.FirstOrDefault(r => Cell(r, "IDUnitRoleList") is IEnumerable<int> roles && roles.Any(id => Same(id, role)));
        }
        /// <summary>
        /// What a new link to IDItemTo starts with: the item's code and name, its units (IDUnitToList) and the first unit
        /// of the linking item's object type (IDUnitFrom, IndivisibleAmountFrom).
        /// </summary>
        private List<Dictionary<string, object>> ItemLinkCreate(DataMap map)
        {
            object idItemTo = Stored(Value(map, "IDItemTo"));
            Dictionary<string, object> to = RowsOf("Item").FirstOrDefault(r => Same(Cell(r, "IDItem"), idItemTo));
            Dictionary<string, object> unitFrom = RowsOf("UnitX").FirstOrDefault(u => Same(Cell(u, "IDObjectType"), Stored(Value(map, "IDObjectTypeFrom"))));
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>(Names)
                {
                    ["CodeItemTo"] = to == null ? null : Cell(to, "Code"), ["NameItemTo"] = to == null ? null : Cell(to, "Name"),
                    ["IDUnitFrom"] = unitFrom == null ? null : Cell(unitFrom, "ID"),
                    ["IndivisibleAmountFrom"] = unitFrom == null ? null : Cell(unitFrom, "IndivisibleAmount"),
                    ["IDUnitToList"] = to == null ? null : UnitList(to),
                },
            };
        }

        /// <summary>
        /// The links of an item (ItemLink rows filtered by the parameters naming their columns, the linked item's object
        /// type within IDItemTypeToList when given), each with the linked item's code, name, object type and units
        /// (IDUnitRoleList) and the indivisible amounts of the link's units.
        /// </summary>
        private List<Dictionary<string, object>> ItemLinks(DataMap map)
        {
            var types = Value(map, "IDItemTypeToList") as IEnumerable<int>;
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> link in Select("ItemLink", map, null))
            {
                Dictionary<string, object> to = RowsOf("Item").FirstOrDefault(r => Same(Cell(r, "IDItem"), Cell(link, "IDItemTo")));
                if (to == null || (types != null && !types.Any(t => Same(Cell(to, "IDObjectType"), t)))) continue;
                result.Add(new Dictionary<string, object>(link, Names)
                {
                    ["CodeItemTo"] = Cell(to, "Code"), ["NameItemTo"] = Cell(to, "Name"), ["IDObjectTypeTo"] = Cell(to, "IDObjectType"),
                    ["IDUnitRoleList"] = UnitList(to) ?? string.Empty, ["IsForeignItemLink"] = false, ["IsReversed"] = false,
                    ["IDHierarchyRole"] = null, ["HierarchyCategory"] = null,
                    ["IndivisibleAmountFrom"] = IndivisibleAmount(Cell(link, "IDUnitFrom")), ["IndivisibleAmountTo"] = IndivisibleAmount(Cell(link, "IDUnitTo")),
                });
            }
            return result;
        }

        /// <summary>Result: &lt;ItemLinks&gt; with an ItemLink (IDItemFrom, IDItemTo, IDItemToType) per link of the type from the
        /// items of IDItemFromTable.</summary>
        private List<Dictionary<string, object>> ItemLinksXml(DataMap map)
        {
            var from = Value(map, "IDItemFromTable") as IEnumerable<int> ?? Enumerable.Empty<int>();
            var xml = new XElement("ItemLinks", LinksOfType(map, link => from.Any(id => Same(Cell(link, "IDItemFrom"), id)))
                .Select(l => new XElement("ItemLink", new XElement("IDItemFrom", Cell(l.Link, "IDItemFrom")), new XElement("IDItemTo", Cell(l.Link, "IDItemTo")),
                    new XElement("IDItemToType", Cell(l.To, "IDObjectType")))));
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names) { ["Result"] = xml.ToString() } };
        }

        /// <summary>Result: &lt;ItemLinkRates&gt; with an ItemLinkRate (codes, IDs, type and amounts) per link of the type from the
        /// catalogue's items whose codes are in ItemCodeFromTable.</summary>
        private List<Dictionary<string, object>> ItemLinkRatesXml(DataMap map)
        {
            var codes = Value(map, "ItemCodeFromTable") as IEnumerable<string> ?? Enumerable.Empty<string>();
            object catalog = Stored(Value(map, "IDCatalog"));
            List<Dictionary<string, object>> from = RowsOf("Item").Where(r => Same(Cell(r, "IDCatalog"), catalog) && codes.Any(c => Same(Cell(r, "Code"), c))).ToList();
            string Text(object value) => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            var xml = new XElement("ItemLinkRates", LinksOfType(map, link => from.Any(r => Same(Cell(r, "IDItem"), Cell(link, "IDItemFrom"))))
                .Select(l => new XElement("ItemLinkRate",
                    new XElement("ItemCodeFrom", Cell(from.First(r => Same(Cell(r, "IDItem"), Cell(l.Link, "IDItemFrom"))), "Code")),
                    new XElement("IDItemFrom", Cell(l.Link, "IDItemFrom")), new XElement("AmountFrom", Text(Cell(l.Link, "AmountFrom"))),
                    new XElement("ItemCodeTo", Cell(l.To, "Code")), new XElement("IDItemTo", Cell(l.Link, "IDItemTo")),
                    new XElement("IDItemToType", Cell(l.To, "IDObjectType")), new XElement("AmountTo", Text(Cell(l.Link, "AmountTo"))))));
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names) { ["Result"] = xml.ToString() } };
        }

        /// <summary>The links of type IDItemLinkType that pass the filter, each with its linked item's row.</summary>
        private IEnumerable<(Dictionary<string, object> Link, Dictionary<string, object> To)> LinksOfType(DataMap map, Func<Dictionary<string, object>, bool> filter)
        {
            return RowsOf("ItemLink").Where(l => Same(Cell(l, "IDItemLinkType"), Value(map, "IDItemLinkType")) && filter(l))
                .Select(l => (l, RowsOf("Item").FirstOrDefault(r => Same(Cell(r, "IDItem"), Cell(l, "IDItemTo"))))).Where(l => l.Item2 != null).ToList();
        }

        /// <summary>The item's chosen units as &lt;Items&gt;&lt;Item IDUnit Name IndivisibleAmount/&gt;&lt;/Items&gt; (those of its object type when it has
        /// none of its own); null when there are none.</summary>
        private string UnitList(Dictionary<string, object> item)
        {
            List<Dictionary<string, object>> units = UnitsOf(Cell(item, "IDItem"), Cell(item, "IDObjectType"));
            if (units.Count == 0) return null;
            return new XElement("Items", units.Select(u => new XElement("Item", new XAttribute("IDUnit", Cell(u, "ID")), new XAttribute("Name", Cell(u, "Name")),
                new XAttribute("IndivisibleAmount", Convert.ToString(Cell(u, "IndivisibleAmount"), System.Globalization.CultureInfo.InvariantCulture))))).ToString();
        }

        /// <summary>The UnitX rows of the item's chosen units, or of the object type's units when it has none of its own.</summary>
        private List<Dictionary<string, object>> UnitsOf(object idItem, object idObjectType)
        {
            List<object> ids = RowsOf("ItemUnit").Where(r => Same(Cell(r, "IDItem"), idItem) && !Equals(Cell(r, "Selected"), false)).Select(r => Cell(r, "IDUnit")).ToList();
            return RowsOf("UnitX").Where(u => ids.Count > 0 ? ids.Any(id => Same(Cell(u, "ID"), id)) : Same(Cell(u, "IDObjectType"), idObjectType)).ToList();
        }

        /// <summary>The units (IDUnit, Name, IndivisibleAmount) a link of the item may use: its own, or those of IDObjectType (else the
        /// item's type) when it has none.</summary>
        private List<Dictionary<string, object>> ItemLinkUnits(DataMap map)
        {
            object idItem = Stored(Value(map, "IDItem")), type = Stored(Value(map, "IDObjectType"));
            if (IsEmpty(type)) type = RowsOf("Item").Where(r => Same(Cell(r, "IDItem"), idItem)).Select(r => Cell(r, "IDObjectType")).FirstOrDefault();
            return UnitsOf(idItem, type).Select(u => new Dictionary<string, object>(Names)
            {
                ["IDUnit"] = Cell(u, "ID"), ["Name"] = Cell(u, "Name"), ["IndivisibleAmount"] = Cell(u, "IndivisibleAmount"),
            }).ToList();
        }

        private object IndivisibleAmount(object idUnit) => RowsOf("UnitX").Where(u => Same(Cell(u, "ID"), idUnit)).Select(u => Cell(u, "IndivisibleAmount")).FirstOrDefault();
    }
}
