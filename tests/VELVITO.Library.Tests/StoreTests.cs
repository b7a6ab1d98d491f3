using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AvalancheX.Data;
using VELVITO.Example;
using VELVITO.Library.Core;
using VELVITO.Library.Sale;
using VELVITO.Library.Store;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class StoreTests
    {
        private static int _lastID = 1870000;

        public StoreTests() => Host.Start();

        private static int NewID() => Interlocked.Increment(ref _lastID);

        // ST-1: stores of a branch (dial StoreInfoDialX), stock per location, usage flags.

        [Fact]
        public void StoresOfABranchAreFilteredByRoleValuationAndDescriptor()
        {
            StoreInfoCollection all = StoreInfoCollection.Get(18, true, true, true);
            Assert.Equal(new[] { 1801, 1802, int.MinValue }, all.Select(s => s.IDStore));
            Assert.Equal("S18 - Goods - FIFO", all[0].FullName);
            Assert.True(all[0].HasLocations);

            Assert.Equal(new[] { 1801 }, StoreInfoCollection.Get(18, false, false).Select(s => s.IDStore));
            Assert.Equal(new[] { 1802 }, StoreInfoCollection.Get(18, 60, true, true).Select(s => s.IDStore));
            Assert.Empty(StoreInfoCollection.Get(18, 19, false));
        }

        [Fact]
        public void StockAmountsAreThoseOfTheSignedInUsersBranch()
        {
            var amounts = ContactLocationStoreAmountCollection.Get().Select(a => (a.IDContactLocation, a.Amount)).ToList();
            Assert.Contains((1811, 12m), amounts);
            Assert.Contains((1812, 4.5m), amounts);
            Assert.DoesNotContain(amounts, a => a.IDContactLocation == 1901);
        }

        [Theory]
        [InlineData(0, new[] { 0 })]
        [InlineData(13, new[] { 1, 4, 8 })]
        public void UsageFlagsAreSplitIntoTheirBits(int value, int[] expected)
        {
            IContactLocationUsageFlagSupport support = new ContactLocationUsageFlagSupport();
            Assert.Equal(expected, support.GetList(value));
            Assert.Equal("Storage", support.GetDial().Single(p => p.Item1 == 1).Item2);
        }

        // ST-2: blocking stock for an order line, placing store movements at locations, the location queue.

        [Fact]
        public void BlockingStockReturnsTheAmountsTheStoreRecorded()
        {
            OrderOutFlowRestStore.Execute(NewID(), 1801, 1, 3m, 2m, out decimal block, out decimal backorder);
            Assert.Equal((3m, 2m), (block, backorder));
        }

        [Theory]
        [InlineData(int.MinValue, 1801, 1, "idFlow")]
        [InlineData(1, int.MinValue, 1, "idStore")]
        [InlineData(1, 1801, int.MinValue, "idUnit")]
        public void BlockingStockWithoutFlowStoreOrUnitIsRefused(int idFlow, int idStore, int idUnit, string missing)
        {
            var ex = Assert.Throws<ArgumentException>(() => OrderOutFlowRestStore.Execute(idFlow, idStore, idUnit, 1m, 0m, out _, out _));
            Assert.Equal(missing, ex.Message);
        }

        /// <summary>
        /// The store movements of a document, as the database keeps them for a closed document (it derives them from the
        /// document's lines): one line per movement, with what is left to place and what is stored at a location.
        /// </summary>
        private static int AddMovements(params (int IDFlow, decimal AmountLeft, int IDContactLocation, decimal AmountStore)[] lines)
        {
            int idDoc = NewID();
            foreach (var (idFlow, amountLeft, idContactLocation, amountStore) in lines)
            {
                Host.Database.Insert("FlowStoreLocation", new Dictionary<string, object>
                {
                    ["IDFlowStore"] = NewID(), ["IDFlow"] = idFlow, ["IDDoc"] = idDoc, ["IDState"] = 0, ["IDStore"] = 1801, ["IDUnit"] = 1,
                    ["IDItem"] = 1850, ["ItemCode"] = "I1850", ["Amount"] = amountStore, ["AmountStore"] = amountStore, ["AmountLeft"] = amountLeft,
                    ["IDContactLocation"] = idContactLocation == 0 ? null : (object)idContactLocation, ["IDStoreDescriptor"] = null,
                    ["IDStoreIdent"] = null, ["IDIdentType"] = null,
                });
            }
            return idDoc;
        }

        [Fact]
        public void MovementsPlacedAtALocationAreReadBackPlaced()
        {
            int flow1 = NewID(), flow2 = NewID();
            FlowStoreLocationCollection toPlace = FlowStoreLocationCollection.Get(AddMovements((flow1, 4m, 0, 0m), (flow2, 2m, 0, 0m)), false);
            Assert.True(toPlace.CanPlaceAll());

            toPlace.PlaceAll(1812, true);

            FlowStoreLocationCollection placed = FlowStoreLocationCollection.Get(new[] { flow1, flow2 }, false);
            Assert.Equal(new[] { (flow1, 1812), (flow2, 1812) }, placed.Select(l => (l.IDFlow, l.IDContactLocation)).OrderBy(l => l.IDFlow));
            Assert.True(placed.CanDeleteAll());
        }

        [Fact]
        public void RemovingAllPlacementsBooksTheStoredAmountsBack()
        {
            int flow = NewID();
            FlowStoreLocationCollection placed = FlowStoreLocationCollection.Get(AddMovements((flow, 0m, 1811, 3m)), false);
            Assert.True(placed.CanDeleteAll());

            placed.DeleteAll();

            DataMap sent = Host.Database.Calls.Last(c => c.Procedure == "pFlowStoreLocation_IUD" && Equals(c.Parameters["IDFlow"], flow)).Parameters;
            Assert.Equal((1811, -3m), ((int)sent["IDContactLocation"], (decimal)sent["AmountDiff"]));
            Assert.True(placed.Single().IsNew);
        }

        [Theory]
        [InlineData(4, 6, "Quantity must be at least 0.00., Quantity must be at most 4.00.")]
        [InlineData(-5, -4, "Quantity must be at least -3.00., Quantity must be at most 0.00.")]
        public void AnAmountBeyondWhatIsLeftOrFreeAtTheLocationIsRefused(int amountLeft, int amount, string message)
        {
            FlowStoreLocation line = FlowStoreLocationCollection.Get(AddMovements((NewID(), amountLeft, 0, 0m)), false).Single();
            line.IDContactLocation = 1811;
            line.Amount = amount;

            Assert.False(line.IsValid);
            Assert.Equal(message, line.BrokenRulesCollection.Single().Description);
        }

        [Fact]
        public void TheLocationQueueOfAnItemGivesTheFreeAmountPerLocation()
        {
            StoreLocationDescrQueueCollection queue = StoreLocationDescrQueueCollection.Get(1801, 1, 1850, int.MinValue);
            Assert.True(queue.ItemLocations);
            Assert.Equal(new[] { ("A-01", 3m), ("A-02", 6m) }, queue.Select(q => (q.LocationCode, q.AmountFree)).OrderBy(q => q.LocationCode));
        }

        [Fact]
        public void FreeStockPerItemIsReadForTheGivenBranchesAndStoreTypes()
        {
            List<Tuple<int, decimal>> items = StoreLocationDescrQueueItemIDList.Execute(new[] { 18 }, new[] { 10 }, true, false);
            Assert.Equal(new[] { (1850, 9m), (1851, 0m) }, items.Select(i => (i.Item1, i.Item2)).OrderBy(i => i.Item1));
            Assert.Throws<ArgumentNullException>(() => StoreLocationDescrQueueItemIDList.Execute(new[] { 18 }, null, true, false));
        }

        // ST-3: customers' wheels kept in the wheel store.

        [Fact]
        public void StoredWheelsOfAVehicleAreSummedUpByDescriptionAndLocation()
        {
            VehicleWheelStoreCollection wheels = VehicleWheelStoreCollection.Get(Host.IDOwner, 18, 1861);
            Assert.Equal("4 × 205/55 R16 Nokian WR D4", wheels.GetSimpleSummary(10));
            Assert.Equal("W-01 2 × 205/55 R16 Nokian WR D4" + Environment.NewLine + "W-02 2 × 205/55 R16 Nokian WR D4", wheels.GetStoreLocationSummary(10));
        }

        /// <summary>
        /// The wheels an order moved into the wheel store for a vehicle, as the database keeps them (the order's save writes
        /// them through the document that holds the list, which this tree does not have): two winter tyres on alloy rims
        /// with covers and one tyre alone.
        /// </summary>
        private static int AddStoredWheels(int idVehicle)
        {
            int idDoc = NewID();
            foreach (var (disc, depth) in new[] { ("AL", 7m), ("AL", 6m), ((string)null, 5m) })
            {
                Host.Database.Insert("OrderOutExternalFlowStore", new Dictionary<string, object>
                {
                    ["ID"] = NewID(), ["IDDoc"] = idDoc, ["IDState"] = 0, ["IDStore"] = 1802, ["IDUnit"] = 1, ["Amount"] = 1m,
                    ["IDContactVehicle"] = idVehicle, ["IDStoreExternalType"] = 10, ["IDContactLocation"] = 1821, ["IDStoreDescriptor"] = NewID(),
                    ["IDStoreDescriptorSource"] = null, ["IDSeason"] = 2, ["PneuDimension"] = "205/55 R16", ["PneuBrandModel"] = "Nokian WR D4",
                    ["DiscTypeCode"] = disc, ["HasWheelCover"] = disc != null, ["TreadDepth"] = depth,
                });
            }
            return idDoc;
        }

        [Fact]
        public void WheelsStoredOnAnOrderAreSummedUpBySeasonRimAndTreadDepth()
        {
            int idVehicle = NewID();
            OrderOutFlowStoreExternalCollection wheels = OrderOutFlowStoreExternalCollection.Get(AddStoredWheels(idVehicle), 1802, idVehicle);

            Assert.Equal("3 × Z205/55 R16 Nokian WR D4", wheels.GetSimpleSummary(10));
            Assert.Equal("W-01 3 × Z205/55 R16 Nokian WR D4", wheels.GetStoreLocationSummary(10));
            Assert.Equal("2 × Winter, Nokian WR D4, 205/55 R16, Alloy rim + Wheel cover, 7, 6 mm; 1 × Winter, Nokian WR D4, 205/55 R16, Tyres only, 5 mm",
                wheels.GetDetailedSummary(10));
        }

        [Fact]
        public void WheelsCannotBeAddedToAnOrderWithoutAVehicle()
        {
            OrderOutFlowStoreExternalCollection wheels = OrderOutFlowStoreExternalCollection.New(NewID(), 1802);
            Assert.False(wheels.CanAddNew(10));
            Assert.Equal("IDContactVehicle not set.", Assert.Throws<InvalidOperationException>(() => wheels.AddNew(10)).Message);
        }

        [Fact]
        public void TheWheelStoreBrowserSearchesTheBranchsFleet()
        {
            VehicleWheelStoreBrowser browser = VehicleWheelStoreBrowser.Get(Host.IDOwner, 18);
            Assert.Empty(browser.Collection);
            browser.Search();
            Assert.Equal(new[] { 1861, 1862 }, browser.Collection.Select(w => w.IDVehicle).Distinct().OrderBy(v => v));
        }
    }
}
