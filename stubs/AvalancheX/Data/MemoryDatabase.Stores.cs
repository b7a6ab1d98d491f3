// Stand-in for the project's stored procedures of the stores (not available): a new document line's item data, what an
// order line blocks in its store, the placing of a document's stock lines at storage locations and the free stock of a
// location, the customers' wheels an order moves in or out of the wheel store and the reports over them: part of the
// in-memory database (MemoryDatabase.cs, answered as the computed procedures of MemoryDatabase.Computed.cs are), written
// from their callers in src/Doc (FlowItem), src/Store (FlowStoreLocation, FlowStoreLocationUpdate,
// FlowStoreLocationCollection, StoreLocationDescrQueueCollection, VehicleWheelStoreCollection) and src/Sale (OrderOutFlow,
// OrderOutFlowRestStore, OrderOutFlowStoreExternal, OrderOutFlowStoreExternalCollection).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> StoreProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pFlowItem_Create", (db, map) => db.FlowItemCreate(map) },
                { "pFlowStoreLocation_IUD", (db, map) => db.FlowStorePlace(map) },
                { "pFlowStoreLocation_S", (db, map) => db.FlowStoreLines(map) },
                { "pStoreLocationDescrQueue_S", (db, map) => db.LocationQueue(map) },
                { "pOrderOutFlowRestStore_IU", (db, map) => db.RestStoreWrite(map) },
                { "pOrderOutExternalFlowStore_IU", (db, map) => db.WheelMovementWrite(map) },
                { "pOrderOutExternalFlowStore_S", (db, map) => db.WheelLines(map) },
                { "pVehicleWheelStore_S", (db, map) => db.VehicleWheels(map, false) },
                { "pVehicleWheelStoreOutReport_S", (db, map) => db.VehicleWheels(map, true) },
            };

        /// <summary>
        /// pFlowItem_Create: what a new line of the item starts with: its code, name and object type, its unit of the unit
        /// role (else its first unit, or its object type's), and the VAT and recycling fee (PHE) it carries (ItemTax) of the
        /// tax rule's business type, with their rates; HasAccessory when it has accessory links. No row for an unknown item.
        /// </summary>
        private List<Dictionary<string, object>> FlowItemCreate(DataMap map)
        {
            object idItem = Stored(Value(map, "IDItem"));
            Dictionary<string, object> item = RowsOf("Item").FirstOrDefault(r => Same(Cell(r, "IDItem"), idItem));
            if (item == null) return new List<Dictionary<string, object>>();
            object unit = UnitOf(RowsOf("ItemUnit").Where(r => Same(Cell(r, "IDItem"), idItem)).ToList(), null, Value(map, "IDUnitRole")) is Dictionary<string, object> own
                ? Cell(own, "IDUnit") : UnitsOf(idItem, Cell(item, "IDObjectType")).Select(u => Cell(u, "ID")).FirstOrDefault();
            object bizType = RowsOf("TaxRule").Where(r => Same(Cell(r, "IDTaxRule"), Value(map, "IDTaxRule"))).Select(r => Cell(r, "IDTaxBizType")).FirstOrDefault();
            List<Dictionary<string, object>> taxes = RowsOf("TaxDialX").Where(t => Same(Cell(t, "IDTaxBizType"), bizType)
                && RowsOf("ItemTax").Any(r => Same(Cell(r, "IDItem"), idItem) && Same(Cell(r, "IDTax"), Cell(t, "ID")))).ToList();
            Dictionary<string, object> vat = taxes.FirstOrDefault(t => Same(Cell(t, "IDTaxType"), 1)), phe = taxes.FirstOrDefault(t => Same(Cell(t, "IDTaxType"), 2));
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>(Names)
                {
                    ["IDItem"] = idItem, ["ItemIDObjectType"] = Cell(item, "IDObjectType"), ["ItemCode"] = Cell(item, "Code"), ["ItemName"] = Cell(item, "Name"),
                    ["IDUnit"] = unit, ["IndivisibleAmount"] = IndivisibleAmount(unit),
                    ["IDTaxVAT"] = vat == null ? null : Cell(vat, "ID"), ["TaxVATRate"] = vat == null ? null : Cell(vat, "ValidRate"),
                    ["IDTaxPHE"] = phe == null ? null : Cell(phe, "ID"), ["TaxPHEValue"] = phe == null ? null : Cell(phe, "ValidValue"),
                    ["TaxPHEName"] = phe == null ? null : Cell(phe, "Name"),
                    ["HasAccessory"] = RowsOf("ItemLink").Any(l => Same(Cell(l, "IDItemFrom"), idItem) && Same(Cell(l, "IDItemLinkType"), 10)),
                    ["IDVATReverseChargeType"] = Cell(item, "IDVATReverseChargeType"),
                },
            };
        }

        /// <summary>
        /// pFlowStoreLocation_IUD: places a stock line (IDFlowStore): AmountDiff is added to what is stored of it (or Amount
        /// is what is stored), at the location given, with the ident; where nothing is stored the line has no location.
        /// Table FlowStoreLocation keeps one row per stock line.
        /// </summary>
        private List<Dictionary<string, object>> FlowStorePlace(DataMap map)
        {
            List<Dictionary<string, object>> rows = Table("FlowStoreLocation");
            object key = Stored(Value(map, "IDFlowStore"));
            Dictionary<string, object> row = rows.FirstOrDefault(r => Same(Cell(r, "IDFlowStore"), key));
            if (row == null) rows.Add(row = new Dictionary<string, object>(Names) { ["IDFlowStore"] = key, ["AmountStore"] = 0m });
            object diff = Value(map, "AmountDiff"), amount = Value(map, "Amount");
            decimal stored = diff != null ? Convert.ToDecimal(row["AmountStore"], CultureInfo.InvariantCulture) + (decimal)diff
                : amount != null ? (decimal)amount : Convert.ToDecimal(row["AmountStore"], CultureInfo.InvariantCulture);
            row["AmountStore"] = stored;
            foreach (string column in new[] { "IDContactLocation", "IDStoreIdent", "StoreIdent" })
                row[column] = stored == 0 || IsEmpty(Value(map, column)) ? null : Stored(Value(map, column));
            return new List<Dictionary<string, object>> { row };
        }

        /// <summary>
        /// pFlowStoreLocation_S: the stock lines of the document (IDDoc) or of the flows (IDFlowTable): each saved line with an
        /// item (FlowItem) reserved in a store (OrderOutFlowRestStore), one stock line per flow (IDFlowStore is the flow's ID)
        /// that takes the amount out of the store; with what is placed of it (FlowStoreLocation: AmountStore, also Amount, at
        /// IDContactLocation), the line's amount as the most it may hold (AmountLeft: -Amount; FlowStoreLocation's rules and
        /// PlaceAll take it as the line's whole amount, and its sign as the direction), the item's code and name and the
        /// location's code.
        /// </summary>
        private List<Dictionary<string, object>> FlowStoreLines(DataMap map)
        {
            object idDoc = Value(map, "IDDoc");
            var flows = Value(map, "IDFlowTable") as IEnumerable<int>;
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> flow in RowsOf("Flow").Where(f => IsEmpty(idDoc) ? flows != null && flows.Any(id => Same(Cell(f, "IDFlow"), id)) : Same(Cell(f, "IDDoc"), idDoc)))
            {
                Dictionary<string, object> line = Joined(new Dictionary<string, object>(flow, Names) { ["IDFlowStore"] = Cell(flow, "IDFlow") }, ("FlowItem", "IDFlow"), ("OrderOutFlowRestStore", "IDFlow"), ("FlowStoreLocation", "IDFlowStore"));
                if (Cell(line, "IDStore") == null || Cell(line, "Amount") == null) continue;
                Dictionary<string, object> location = RowsOf("ContactLocationDialX").FirstOrDefault(r => Same(Cell(r, "ID"), Cell(line, "IDContactLocation")));
                decimal stored = Convert.ToDecimal(Cell(line, "AmountStore") ?? 0m, CultureInfo.InvariantCulture);
                result.Add(new Dictionary<string, object>(WithItem(line), Names)
                {
                    ["AmountStore"] = stored, ["Amount"] = stored,
                    ["AmountLeft"] = -Convert.ToDecimal(Cell(line, "Amount"), CultureInfo.InvariantCulture),
                    ["IDContactLocation"] = Cell(line, "IDContactLocation"), ["IDStoreIdent"] = Cell(line, "IDStoreIdent"), ["IDIdentType"] = null,
                    ["IDStoreDescriptor"] = null,
                    ["LocationCode"] = location == null ? null : Cell(location, "Code"), ["LocationUsageFlag"] = location == null ? null : Cell(location, "UsageFlag"),
                });
            }
            return result;
        }

        /// <summary>
        /// pStoreLocationDescrQueue_S: the goods of the store by location (table StoreLocationDescrQueue, by the parameters
        /// naming its columns), each with what is placed of the stock lines of the same store, item, unit, location and ident
        /// (pFlowStoreLocation_IUD): an outgoing amount (negative) adds to AmountFlowStoreOut, an incoming one to Amount.
        /// </summary>
        private List<Dictionary<string, object>> LocationQueue(DataMap map)
        {
            List<Dictionary<string, object>> placed = RowsOf("FlowStoreLocation")
                .Select(p => Joined(new Dictionary<string, object>(p, Names) { ["IDFlow"] = Cell(p, "IDFlowStore") }, ("FlowItem", "IDFlow"), ("OrderOutFlowRestStore", "IDFlow"))).ToList();
            return Select("StoreLocationDescrQueue", map, null).Select(q =>
            {
                List<decimal> amounts = placed.Where(p => new[] { "IDStore", "IDItem", "IDUnit", "IDContactLocation", "IDStoreIdent" }.All(c => Same(Cell(p, c), Cell(q, c))))
                    .Select(p => Convert.ToDecimal(Cell(p, "AmountStore"), CultureInfo.InvariantCulture)).ToList();
                return new Dictionary<string, object>(q, Names)
                {
                    ["Amount"] = Convert.ToDecimal(Cell(q, "Amount"), CultureInfo.InvariantCulture) + amounts.Where(a => a > 0).Sum(),
                    ["AmountFlowStoreOut"] = Convert.ToDecimal(Cell(q, "AmountFlowStoreOut"), CultureInfo.InvariantCulture) + amounts.Where(a => a < 0).Sum(),
                };
            }).ToList();
        }

        /// <summary>
        /// pOrderOutFlowRestStore_IU: what an order line (one row per IDFlow) blocks and backorders in its store, given back as
        /// recorded; the outputs naming a new item, store amount, price or store say "no change" (int.MinValue, -1).
        /// </summary>
        private List<Dictionary<string, object>> RestStoreWrite(DataMap map)
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>(RowOfFlow("OrderOutFlowRestStore", map), Names)
                {
                    ["IDItemNew"] = int.MinValue, ["ItemCodeNew"] = null, ["StoreAmountNew"] = -1m, ["StorePriceNew"] = -1m, ["IDStoreNew"] = int.MinValue,
                },
            };
        }

        /// <summary>
        /// pOrderOutExternalFlowStore_IU: the movement of a wheel line (one row per IDFlow, the last one written): its store,
        /// amount (FlowAmount: in is positive), type and location; a line without a descriptor gets a new IDStoreDescriptor.
        /// </summary>
        private List<Dictionary<string, object>> WheelMovementWrite(DataMap map)
        {
            Dictionary<string, object> row = RowOfFlow("OrderOutExternalFlowStore", map);
            if (IsNewKey(row["IDStoreDescriptor"])) row["IDStoreDescriptor"] = NextNumber("IDStoreDescriptor");
            return new List<Dictionary<string, object>> { row };
        }

        /// <summary>
        /// pOrderOutExternalFlowStore_S: the wheel lines of the document (IDDoc), of the store and vehicle (IDContactVehicle),
        /// each its flow (ID, IDDoc, RowNumber...), item line, VAT and movement with its wheel (StoreDescriptorVehicleWheel);
        /// then, as sources (IDDoc NULL), the vehicle's wheels in the store (type 10) or on the vehicle (20) as the other
        /// documents leave them, each pending (IsStoreDescriptorPending) while no line of the document is made from it
        /// (IDStoreDescriptorSource).
        /// </summary>
        private List<Dictionary<string, object>> WheelLines(DataMap map)
        {
            object idDoc = Value(map, "IDDoc");
            List<Dictionary<string, object>> lines = IsEmpty(idDoc) ? new List<Dictionary<string, object>>() : WheelRows().Where(r => Fits(r, map)).ToList();
            return lines.Concat(CurrentWheels(idDoc).Where(r => Fits(r, map, "IDDoc") && (Same(Cell(r, "IDStoreExternalType"), 10) || Same(Cell(r, "IDStoreExternalType"), 20)))
                .Select(r => new Dictionary<string, object>(r, Names)
                {
                    ["IDDoc"] = null,
                    ["IsStoreDescriptorPending"] = !lines.Any(l => Same(Cell(l, "IDStoreDescriptorSource"), Cell(r, "IDStoreDescriptor"))),
                })).ToList();
        }

        /// <summary>
        /// pVehicleWheelStore_S: the wheels the orders moved for vehicles, each in its latest movement (CurrentWheels), of the
        /// owner and branch of the order, with the vehicle's registration (ContactVehicle.SPZ), the order's customer, the
        /// vehicle's owner (the contact whose partner of the order's owner links to the vehicle, as pContactVehicleInfo_S
        /// finds it) and the order's date (DOCDATE) as StoreDate; filtered by IDVehicle, a tread depth under
        /// TreadDepthLessThen and SPZFilter / VehicleOwnerName as the start of a LIKE pattern, each when given.
        /// pVehicleWheelStoreOutReport_S (<paramref name="takenOut"/>): the wheels taken out of the store (a type other than
        /// 10) with a StoreDate from DateFrom till DateTo.
        /// </summary>
        private List<Dictionary<string, object>> VehicleWheels(DataMap map, bool takenOut)
        {
            object depth = Value(map, "TreadDepthLessThen"), spz = Value(map, "SPZFilter"), owner = Value(map, "VehicleOwnerName");
            object from = Value(map, "DateFrom"), till = Value(map, "DateTo");
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> line in CurrentWheels(null))
            {
                Dictionary<string, object> doc = RowsOf("Doc").FirstOrDefault(d => Same(Cell(d, "IDDoc"), Cell(line, "IDDoc"))) ?? new Dictionary<string, object>(Names);
                Dictionary<string, object> vehicleOwner = VehicleOwner(Cell(line, "IDContactVehicle"), Cell(doc, "IDOwnerCompany"));
                var wheel = new Dictionary<string, object>(line, Names)
                {
                    ["IDFlowStore"] = Cell(line, "IDFlow"), ["IDVehicle"] = Cell(line, "IDContactVehicle"),
                    ["IDOwner"] = Cell(doc, "IDOwnerCompany"), ["IDBranch"] = Cell(doc, "IDOwnerBranch"),
                    ["VehicleSPZ"] = RowsOf("ContactVehicle").Where(v => Same(Cell(v, "IDContact"), Cell(line, "IDContactVehicle"))).Select(v => Cell(v, "SPZ")).FirstOrDefault(),
                    ["IDCustomer"] = OfType("DocContactRole", "IDDocContactRoleType", "CUSTOMER", "IDDoc", Cell(line, "IDDoc"), "IDContact"),
                    ["IDVehicleOwner"] = vehicleOwner == null ? null : Cell(vehicleOwner, "IDContact"),
                    ["VehicleOwnerName"] = vehicleOwner == null ? null : Cell(vehicleOwner, "ContactName"),
                    ["StoreDate"] = OfType("DocDate", "IDDateType", "DOCDATE", "IDDoc", Cell(line, "IDDoc"), "Date"),
                    ["DocNumber"] = RowsOf("DocNumber").Where(n => Same(Cell(n, "IDDoc"), Cell(line, "IDDoc"))).Select(n => Cell(n, "Number")).FirstOrDefault(),
                };
                if (!Fits(wheel, map, "VehicleOwnerName") || (!IsEmpty(depth) && !Holds(Cell(wheel, "TreadDepth"), "<", depth))
                    || (!IsEmpty(spz) && !Like(Cell(wheel, "VehicleSPZ"), spz + "%")) || (!IsEmpty(owner) && !Like(Cell(wheel, "VehicleOwnerName"), owner + "%"))) continue;
                if (takenOut && (Same(Cell(wheel, "IDStoreExternalType"), 10) || !Holds(Cell(wheel, "StoreDate"), ">=", from)
                    || (!IsEmpty(till) && !Holds(Cell(wheel, "StoreDate"), "<=", till)))) continue;
                result.Add(wheel);
            }
            return result;
        }

        /// <summary>
        /// The wheels as the movements of the documents other than <paramref name="exceptDoc"/> leave them: of each wheel
        /// (IDStoreDescriptor) its latest movement (the highest IDFlow), unless a movement of another wheel was made from it
        /// (IDStoreDescriptorSource: a wheel taken from the vehicle into the store is given a new descriptor).
        /// </summary>
        private List<Dictionary<string, object>> CurrentWheels(object exceptDoc)
        {
            List<Dictionary<string, object>> moves = WheelRows().Where(r => IsEmpty(exceptDoc) || !Same(Cell(r, "IDDoc"), exceptDoc)).ToList();
            return moves.GroupBy(r => Convert.ToString(Cell(r, "IDStoreDescriptor"), CultureInfo.InvariantCulture))
                .Select(g => g.OrderByDescending(r => Convert.ToInt64(Cell(r, "IDFlow"), CultureInfo.InvariantCulture)).First())
                .Where(r => !moves.Any(m => Same(Cell(m, "IDStoreDescriptorSource"), Cell(r, "IDStoreDescriptor")) && !Same(Cell(m, "IDStoreDescriptor"), Cell(r, "IDStoreDescriptor"))))
                .ToList();
        }

        /// <summary>Each wheel line's movement (OrderOutExternalFlowStore) whose line is not deleted, with its flow, item line and
        /// item (its unit's IndivisibleAmount), VAT and wheel (ID is the flow's).</summary>
        private IEnumerable<Dictionary<string, object>> WheelRows()
        {
            return RowsOf("OrderOutExternalFlowStore").Where(m => RowsOf("Flow").Any(f => Same(Cell(f, "IDFlow"), Cell(m, "IDFlow"))))
                .Select(m => WithItem(Joined(new Dictionary<string, object>(Names) { ["ID"] = Cell(m, "IDFlow"), ["IDFlow"] = Cell(m, "IDFlow") },
                ("Flow", "IDFlow"), ("FlowItem", "IDFlow"), ("FlowVAT", "IDFlow"), ("OrderOutExternalFlowStore", "IDFlow"), ("StoreDescriptorVehicleWheel", "IDStoreDescriptor"))))
                .Select(r => new Dictionary<string, object>(r, Names) { ["IndivisibleAmount"] = IndivisibleAmount(Cell(r, "IDUnit")) }).ToList();
        }

        /// <summary>Writes the entries (none for an empty value) into the table's row of the flow (IDFlow), a new one when it has none.</summary>
        private Dictionary<string, object> RowOfFlow(string table, DataMap map)
        {
            List<Dictionary<string, object>> rows = Table(table);
            Dictionary<string, object> row = rows.FirstOrDefault(r => Same(Cell(r, "IDFlow"), Value(map, "IDFlow")));
            if (row == null) rows.Add(row = new Dictionary<string, object>(Names));
            foreach (KeyValuePair<DataMapping, object> entry in map) row[Column(entry.Key.Name)] = IsEmpty(entry.Value) ? null : Stored(entry.Value);
            return row;
        }

        /// <summary>The item's code and name (ItemCode, ItemName) added to the row of a line of it: the item's, or else those
        /// a new line of it takes (FlowItemData).</summary>
        private Dictionary<string, object> WithItem(Dictionary<string, object> line)
        {
            Dictionary<string, object> item = RowsOf("Item").FirstOrDefault(r => Same(Cell(r, "IDItem"), Cell(line, "IDItem")));
            Dictionary<string, object> data = RowsOf("FlowItemData").FirstOrDefault(r => Same(Cell(r, "IDItem"), Cell(line, "IDItem")));
            return new Dictionary<string, object>(line, Names)
            {
                ["ItemCode"] = item != null ? Cell(item, "Code") : data != null ? Cell(data, "ItemCode") : null,
                ["ItemName"] = item != null ? Cell(item, "Name") : data != null ? Cell(data, "ItemName") : null,
            };
        }

        /// <summary>The row with the columns it lacks taken from the first row of each table that has the row's value in the column.</summary>
        private Dictionary<string, object> Joined(Dictionary<string, object> row, params (string Table, string Column)[] joins)
        {
            var merged = new Dictionary<string, object>(row, Names);
            foreach (var (table, column) in joins)
            {
                object value = Cell(merged, column);
                Dictionary<string, object> more = value == null ? null : RowsOf(table).FirstOrDefault(r => Same(Cell(r, column), value));
                if (more == null) continue;
                foreach (KeyValuePair<string, object> pair in more.Where(p => !merged.ContainsKey(p.Key))) merged[pair.Key] = pair.Value;
            }
            return merged;
        }

        /// <summary>Whether the row equals every input given a value that names one of its columns (other than IDUser and those skipped).</summary>
        private static bool Fits(Dictionary<string, object> row, DataMap map, params string[] skip)
        {
            return map == null || map.All(e => e.Key.IsOutput || IsEmpty(e.Value) || Names.Equals(Column(e.Key.Name), "IDUser") || skip.Contains(Column(e.Key.Name), Names)
                || !row.ContainsKey(Column(e.Key.Name)) || Same(row[Column(e.Key.Name)], e.Value));
        }
    }
}
