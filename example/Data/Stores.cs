using System.Linq;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using VELVITO.Library.Sale;
using VELVITO.Library.Store;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Reference data of the stores: stores of branch 18 and their storage locations (and the transfer location of the
        /// wheel store 61, Common.cs's), the stock the database holds at those locations, and the tyre seasons and disc types.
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
                (1619, "T-61", 61, 40, 8),
            })
            {
                Row(db, "ContactLocationDialX", ("ID", id), ("Code", code), ("Name", code), ("Sort", sort), ("UsageFlag", usage),
                    ("StoresXml", "<Stores><ID>" + store + "</ID></Stores>"));
            }

            // Stock amounts per location of each branch (pContactLocationStoreAmount_S reads them by branch).
            Row(db, "ContactLocationStoreAmount", ("IDContactLocation", 1811), ("IDBranch", IDBranch), ("Amount", 12m));
            Row(db, "ContactLocationStoreAmount", ("IDContactLocation", 1812), ("IDBranch", IDBranch), ("Amount", 4.5m));
            Row(db, "ContactLocationStoreAmount", ("IDContactLocation", 1901), ("IDBranch", 19), ("Amount", 7m));

            // Goods of store 1801 by location (the location queue): item 1850 lies at, item 1851 at A-01; tyre 9001
            // of the sales store 11 at S-01. AmountFlowStoreOut is what outgoing movements already took (negative).
            foreach (var (store, location, code, item, amount, taken) in new[]
            {
                (1801, 1811, "A-01", 1850, 5m, -2m), (1801, 1812, "A-02", 1850, 6m, 0m), (1801, 1811, "A-01", 1851, 10m, -10m), (11, 4, "S-01", 9001, 5m, -2m),
            })
            {
                Row(db, "StoreLocationDescrQueue", ("IDStoreLocationDescrQueue", location * 10000 + item), ("IDStore", store), ("IDUnit", 1), ("IDItem", item),
                    ("ItemCode", "I" + item), ("ItemName", "Item " + item), ("IDStoreDescriptor", null), ("IDContactLocation", location), ("LocationCode", code),
                    ("LocationSort", location % 10), ("LocationUsageFlag", 1), ("Amount", amount), ("AmountFlowStoreOut", taken), ("IDStoreIdent", null),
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
        }

        /// <summary>
        /// The customer's wheels of the vehicle that the order moves in or out of its branch's wheel store
        /// (StoreInfoDial.GetDefaultIDStoreVehicleWheels): a child list of the order document, which no property of the
        /// document holds, so the host joins it to the order here, once, and saves it with the order (SaveWithStoredWheels).
        /// </summary>
        public static OrderOutFlowStoreExternalCollection StoredWheels(OrderOut order, int idContactVehicle)
        {
            OrderOutFlowStoreExternalCollection wheels = OrderOutFlowStoreExternalCollection.Get(order.IDDoc,
                StoreInfoDial.GetDefaultIDStoreVehicleWheels(order.IDOwnerBranch), idContactVehicle);
            wheels.SetParent(order);
            return wheels;
        }

        /// <summary>Saves the order and then its wheels with the saved order's IDDoc, in one transaction; returns the saved order.
        /// Wheels that break a rule are refused, as a list that is saved by itself is.</summary>
        public static OrderOut SaveWithStoredWheels(OrderOut order, OrderOutFlowStoreExternalCollection wheels)
        {
            if (!wheels.IsValid)
            {
                throw new AvalancheException($"{wheels.GetType().Name} is not valid and was not saved: "
                    + string.Join(" ", wheels.SelectMany(w => w.BrokenRulesCollection).Where(r => r.Severity == RuleSeverity.Error)), ExceptionReportMode.DisplayToUser);
            }
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                OrderOut saved = (OrderOut)order.Save();
                wheels.SetParent(saved);
                wheels.IDDoc = saved.IDDoc;
                wheels.Update();
                scope.Complete();
                return saved;
            }
        }
    }
}
