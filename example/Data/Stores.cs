using System;
using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Reference data of the stores: stores of branch 18 and their storage locations, the stock the database holds at
        /// those locations, the tyre seasons and disc types, and the stored wheels the fleet reports read.
        /// </summary>
        static partial void FillStores(MemoryDatabase db)
        {
            // Stores (StoreInfoDialX): 1801 goods store (role 10, valued, with locations), 1802 the wheel store (role 60,
            // descriptor type 20, store type 100), 1803 a store of another branch. A NULL column is the code's int.MinValue.
            Row(db, "Dial", ("Code", "StoreInfoDialX"), ("BOType", "VELVITO.Library.Store.StoreInfoDial"));
            Row(db, "StoreInfoDialX", ("ID", 1801), ("Code", "S1801"), ("Name", "Goods"), ("IDBranch", 18), ("IDStoreRole", 10), ("IDStoreEval", 1),
                ("IDStoreDescriptorType", null), ("IDStoreType", 10), ("StoreTypeCode", "GOODS"), ("StoreTypeName", "Goods"), ("StockCode", "S18"),
                ("StockName", "Stock 18"), ("StoreEvalName", "FIFO"), ("IDCurrency", 1), ("IsDefault", true), ("IDStock", 18), ("IDContactLocationRoot", 1810));
            Row(db, "StoreInfoDialX", ("ID", 1802), ("Code", "S1802"), ("Name", "Wheels"), ("IDBranch", 18), ("IDStoreRole", 60), ("IDStoreEval", null),
                ("IDStoreDescriptorType", 20), ("IDStoreType", 100), ("StoreTypeCode", "WHEELS"), ("StoreTypeName", "Customer wheels"), ("StockCode", "S18"),
                ("StockName", "Stock 18"), ("StoreEvalName", null), ("IDCurrency", 1), ("IsDefault", false), ("IDStock", 18), ("IDContactLocationRoot", 1820));
            Row(db, "StoreInfoDialX", ("ID", 1803), ("Code", "S1803"), ("Name", "Goods"), ("IDBranch", 19), ("IDStoreRole", 10), ("IDStoreEval", 1),
                ("IDStoreDescriptorType", null), ("IDStoreType", 10), ("StoreTypeCode", "GOODS"), ("StoreTypeName", "Goods"), ("StockCode", "S19"),
                ("StockName", "Stock 19"), ("StoreEvalName", "FIFO"), ("IDCurrency", 1), ("IsDefault", true), ("IDStock", 19), ("IDContactLocationRoot", null));

            // Storage locations (ContactLocationDialX): the stores each serves (StoresXml), sort order and usage flags
            // (1 store, 2 sale, 8 transfer).
            Row(db, "Dial", ("Code", "ContactLocationDialX"), ("BOType", "VELVITO.Library.Core.ContactLocationDial"));
            foreach (var (id, code, store, sort, usage) in new[]
            {
                (1811, "A-01", 1801, 1, 1), (1812, "A-02", 1801, 2, 3), (1821, "W-01", 1802, 1, 1), (1822, "W-02", 1802, 2, 1), (1829, "W-TR", 1802, 9, 8),
            })
            {
                Row(db, "ContactLocationDialX", ("ID", id), ("Code", code), ("Name", code), ("Sort", sort), ("UsageFlag", usage),
                    ("StoresXml", "<Stores><ID>" + store + "</ID></Stores>"));
            }

            // Stock amounts per location of each branch (pContactLocationStoreAmount_S reads them by branch).
            Row(db, "ContactLocationStoreAmount", ("IDContactLocation", 1811), ("IDBranch", IDBranch), ("Amount", 12m));
            Row(db, "ContactLocationStoreAmount", ("IDContactLocation", 1812), ("IDBranch", IDBranch), ("Amount", 4.5m));
            Row(db, "ContactLocationStoreAmount", ("IDContactLocation", 1901), ("IDBranch", 19), ("Amount", 7m));

            // Goods of store 1801 by location (the location queue): item 1850 lies at, item 1851 at A-01.
            // AmountFlowStoreOut is what outgoing movements already took (negative).
            foreach (var (location, code, item, amount, taken) in new[] { (1811, "A-01", 1850, 5m, -2m), (1812, "A-02", 1850, 6m, 0m), (1811, "A-01", 1851, 10m, -10m) })
            {
                Row(db, "StoreLocationDescrQueue", ("IDStoreLocationDescrQueue", location * 10000 + item), ("IDStore", 1801), ("IDUnit", 1), ("IDItem", item),
                    ("ItemCode", "I" + item), ("ItemName", "Item " + item), ("IDStoreDescriptor", null), ("IDContactLocation", location), ("LocationCode", code),
                    ("LocationSort", location - 1810), ("LocationUsageFlag", 1), ("Amount", amount), ("AmountFlowStoreOut", taken), ("IDStoreIdent", null),
                    ("StoreIdent", null), ("IDIdentType", null));
            }

            // Free stock of branch 18's stores by store type, per item (pStoreLocationDescrQueueItem_ID_S).
            Row(db, "StoreLocationDescrQueueItem", ("IDStoreLocationDescrQueueItem", 1), ("IDContact", 18), ("IDStoreType", 10), ("IDItem", 1850), ("Amount", 9m));
            Row(db, "StoreLocationDescrQueueItem", ("IDStoreLocationDescrQueueItem", 2), ("IDContact", 18), ("IDStoreType", 10), ("IDItem", 1851), ("Amount", 0m));
            Row(db, "StoreLocationDescrQueueItem", ("IDStoreLocationDescrQueueItem", 3), ("IDContact", 19), ("IDStoreType", 10), ("IDItem", 1850), ("Amount", 3m));

            // Tyre seasons and rim (disc) types of stored wheels.
            foreach (var (id, code, name) in new[] { (1, "LL", "Summer"), (2, "Z", "Winter"), (3, "CR", "All-season") })
                Row(db, "ItemSeasonDialX", ("ID", id), ("Code", code), ("Name", name));
            foreach (var (id, code, name) in new[] { (1, "AL", "Alloy rim"), (2, "OC", "Steel rim") })
                Row(db, "ItemDiscTypeDialX", ("ID", id), ("Code", code), ("Name", name));

            // The wheels stored for vehicles of branch 18 in the wheel store (pVehicleWheelStore_S): vehicle 1861 has four
            // winter tyres at W-01 and W-02, vehicle 1862 two summer tyres at W-01 and one on the vehicle (type 20).
            foreach (var (id, vehicle, type, location, dimension, brand, depth) in new[]
            {
                (1, 1861, 10, 1821, "205/55 R16", "Nokian WR D4", 6.5m), (2, 1861, 10, 1821, "205/55 R16", "Nokian WR D4", 6.5m),
                (3, 1861, 10, 1822, "205/55 R16", "Nokian WR D4", 5m), (4, 1861, 10, 1822, "205/55 R16", "Nokian WR D4", 5m),
                (5, 1862, 10, 1821, "225/45 R17", "Michelin PS4", 3m), (6, 1862, 10, 1821, "225/45 R17", "Michelin PS4", 3m),
                (7, 1862, 20, 0, "225/45 R17", "Michelin PS4", 7m),
            })
            {
                Row(db, "VehicleWheelStore", ("IDVehicleWheelStore", 1860 + id), ("IDOwner", IDOwner), ("IDBranch", 18), ("IDStore", 1802),
                    ("IDVehicle", vehicle), ("VehicleSPZ", vehicle == 1861 ? "1AB 1861" : "2CD 1862"), ("VehicleOwnerName", vehicle == 1861 ? "Novak" : "Svoboda"),
                    ("IDStoreExternalType", type), ("IDContactLocation", location == 0 ? (object)null : location), ("IDSeason", vehicle == 1861 ? 2 : 1),
                    ("PneuDimension", dimension), ("PneuBrandModel", brand), ("TreadDepth", depth), ("Amount", 1m), ("StoreDate", new DateTime(2025, 10, 20)));
            }
        }
    }
}
