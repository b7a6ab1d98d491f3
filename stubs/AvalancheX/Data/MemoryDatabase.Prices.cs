// Stand-in for the project's stored procedures that search prices for a scope of contacts, read an owner's price value
// types and read a supplier's catalogue preset (not available): part of the in-memory database (MemoryDatabase.cs,
// answered as the computed procedures of MemoryDatabase.Computed.cs are), written from their callers in src/PriceList
// (PriceSearch, PriceListValueTypeCollection, PriceSearchValueRoleCollection, PriceSearchValueTypeCollection,
// PriceSearchScopeCollection, PriceSearchContactRoleCollection) and src/Purchase (SupplierItemBySupplierSelect).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// The price-list values are the rows of PriceListItemDetail (the rows the item details edit): each belongs to the
        /// contact of its price list (IDContact), may name the supplier and mediator it is bought from (IDSupplier,
        /// IDMediator), the partner it is given for (IDContactPartner) and its zone (IDPriceListZone).
        /// </summary>
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> PriceProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pPriceSearchValueRole_S", (db, map) => db.PriceSearchValues(map) },
                { "pPriceSearchValueType_S", (db, map) => db.PriceSearchValues(map) },
                { "pSupplierItem_BySupplier_S", (db, map) => db.SupplierItemPreset(map) },
                { "pPriceListValueType_S", (db, map) => db.PriceListValueTypes(map) },
            };

        /// <summary>pPriceListValueType_S: the value types of the owner IDOwner and the system ones (IsSystem), which every owner reads.</summary>
        private List<Dictionary<string, object>> PriceListValueTypes(DataMap map)
        {
            return RowsOf("PriceListValueType").Where(r => Same(Cell(r, "IDOwner"), Value(map, "IDOwner")) || Equals(Cell(r, "IsSystem"), true)).ToList();
        }

        /// <summary>The column of a price row that a contact role names (PriceSearch.SearchContactRoleCollection: 20 supplier, 30 mediator).</summary>
        private static readonly Dictionary<int, string> PriceContactRoleColumns = new Dictionary<int, string> { { 20, "IDSupplier" }, { 30, "IDMediator" } };

        /// <summary>
        /// pPriceSearchValueRole_S / pPriceSearchValueType_S: the price rows of the asked (article, role or type) pairs that
        /// match the other parameters naming their columns (item type, zone, provider), each once per entry of the scope
        /// (PriceSearchScope: IDContact, ContactWeight) of its contact, with that entry's weight. Left out: the value types of
        /// PriceSearchTypeDenied (ID); with PriceSearchContactRole (IDContact, IDPriceListContactRole) the rows that lack one of
        /// its contacts in the role's column, or with PriceSearchContactRoleDenied the rows that have one; the rows given for
        /// another partner than IDContactPartner (or for any, when none is given).
        /// </summary>
        private List<Dictionary<string, object>> PriceSearchValues(DataMap map)
        {
            string[] handled = { "PriceSearchScope", "PriceSearchContactRole", "PriceSearchTypeDenied", "IDContactPartner" };
            var plain = new DataMap();
            foreach (KeyValuePair<DataMapping, object> entry in map.Where(e => !handled.Contains(Column(e.Key.Name), Names))) plain.Add(entry.Key, entry.Value);
            List<DataRow> scope = ((DataTable)Value(map, "PriceSearchScope")).Rows.Cast<DataRow>().ToList();
            List<DataRow> deniedTypes = (Value(map, "PriceSearchTypeDenied") as DataTable)?.Rows.Cast<DataRow>().ToList() ?? new List<DataRow>();
            List<DataRow> roles = (Value(map, "PriceSearchContactRole") as DataTable)?.Rows.Cast<DataRow>().ToList() ?? new List<DataRow>();
            bool rolesDenied = Value(map, "PriceSearchContactRoleDenied") is int denied && denied != 0;
            object partner = Stored(Value(map, "IDContactPartner"));
            bool HasRole(Dictionary<string, object> price, DataRow role) =>
                PriceContactRoleColumns.TryGetValue((int)role["IDPriceListContactRole"], out string column) && Same(Cell(price, column), role["IDContact"]);

            return Select("PriceListItemDetail", plain, null)
                .Where(r => !deniedTypes.Any(t => Same(Cell(r, "IDPriceListValueType"), t["ID"]))
                    && (rolesDenied ? !roles.Any(role => HasRole(r, role)) : roles.All(role => HasRole(r, role)))
                    && (IsEmpty(Cell(r, "IDContactPartner")) || Same(Cell(r, "IDContactPartner"), partner)))
                .SelectMany(r => scope.Where(s => Same(s["IDContact"], Cell(r, "IDContact")))
                    .Select(s => new Dictionary<string, object>(r, Names) { ["ContactWeight"] = Stored(s["ContactWeight"]) }))
                .ToList();
        }

        /// <summary>
        /// pSupplierItem_BySupplier_S: the owner's preset (SupplierItem) of the supplier through the mediator IDMediator, or
        /// the one without a mediator when none is given.
        /// </summary>
        private List<Dictionary<string, object>> SupplierItemPreset(DataMap map)
        {
            object mediator = Stored(Value(map, "IDMediator"));
            return Select("SupplierItem", map, null).Where(r => IsEmpty(mediator) ? IsEmpty(Cell(r, "IDMediator")) : Same(Cell(r, "IDMediator"), mediator)).ToList();
        }
    }
}
