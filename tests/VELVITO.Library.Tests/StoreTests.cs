/*
 * Exercises the store layer against the database Host.Start prepares: store lists of a branch,
 * stock per location, usage-flag bits, blocking stock for an order line, placing an order's stock
 * lines at a location with its free-amount queue, and wheels of customers' vehicles kept in the
 * wheel store. Orders are built and saved through SavedOrder and SavedOrderWithWheels, then read
 * back with the collection Get methods, so each assertion checks what the save stored. The tests
 * expect fixed rows such as stores 1801 and 1802, items 9001, 9002 and 1850, and location 4 with
 * code S-01. NewID hands out distinct numbers from one shared static counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VELVITO.Example;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Sale;
using VELVITO.Library.Store;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class StoreTests
    {
        private static int _lastID = 1870000;

        /// <summary>
        /// xUnit builds a new instance of the class for every test, so Host.Start runs before each
        /// one.
        /// </summary>
        public StoreTests() => Host.Start();

        /// <summary>
        /// Interlocked.Increment gives concurrent callers different values; the static counter
        /// keeps rising across the per-test instances, and the first call returns 1870001.
        /// </summary>
        private static int NewID() => Interlocked.Increment(ref _lastID);

        // ST-1: stores of a branch (dial StoreInfoDialX), stock per location, usage flags.

        [Fact]
        public void StoresOfABranchAreFilteredByRoleValuationAndDescriptor()
        {
            StoreInfoCollection all = StoreInfoCollection.Get(18, true, true, true);
            // With all three flags set, the branch's stores come back as 1801 and 1802 followed by
            // an entry whose IDStore is int.MinValue; the first store reports locations.
            Assert.Equal(new[] { 1801, 1802, int.MinValue }, all.Select(s => s.IDStore));
            Assert.Equal("S18 - Goods - FIFO", all[0].FullName);
            Assert.True(all[0].HasLocations);

            // The other overloads narrow the list: with both flags false only 1801 remains, the
            // second number 60 keeps only 1802, and 19 with false matches nothing, giving an empty
            // collection rather than null.
            Assert.Equal(new[] { 1801 }, StoreInfoCollection.Get(18, false, false).Select(s => s.IDStore));
            Assert.Equal(new[] { 1802 }, StoreInfoCollection.Get(18, 60, true, true).Select(s => s.IDStore));
            Assert.Empty(StoreInfoCollection.Get(18, 19, false));
        }

        [Fact]
        public void StockAmountsAreThoseOfTheSignedInUsersBranch()
        {
            // Projected to (location, amount) pairs so the checks can use tuple equality; location
            // 1901 must not appear.
            var amounts = ContactLocationStoreAmountCollection.Get().Select(a => (a.IDContactLocation, a.Amount)).ToList();
            Assert.Contains((1811, 12m), amounts);
            Assert.Contains((1812, 4.5m), amounts);
            Assert.DoesNotContain(amounts, a => a.IDContactLocation == 1901);
        }

        /// <summary>
        /// 13 is binary 1101, so GetList yields the bits 1, 4 and 8; a value of 0 yields a single 0
        /// rather than an empty list.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { 0 })]
        [InlineData(13, new[] { 1, 4, 8 })]
        public void UsageFlagsAreSplitIntoTheirBits(int value, int[] expected)
        {
            IContactLocationUsageFlagSupport support = new ContactLocationUsageFlagSupport();
            Assert.Equal(expected, support.GetList(value));
            // GetDial pairs each bit value (Item1) with its label (Item2).
            Assert.Equal("Storage", support.GetDial().Single(p => p.Item1 == 1).Item2);
        }

        // ST-2: blocking stock for an order line, placing store movements at locations, the location queue.

        [Fact]
        public void BlockingStockReturnsTheAmountsTheStoreRecorded()
        {
            // The out values are read back from the store call; here they equal the requested
            // block of 3 and backorder of 2.
            OrderOutFlowRestStore.Execute(NewID(), 1801, 1, 3m, 2m, out decimal block, out decimal backorder);
            Assert.Equal((3m, 2m), (block, backorder));
        }

        [Theory]
        [InlineData(int.MinValue, 1801, 1, "idFlow")]
        [InlineData(1, int.MinValue, 1, "idStore")]
        [InlineData(1, 1801, int.MinValue, "idUnit")]
        public void BlockingStockWithoutFlowStoreOrUnitIsRefused(int idFlow, int idStore, int idUnit, string missing)
        {
            // int.MinValue stands for an unset ID: each case leaves one of flow, store or unit
            // unset, and the exception message is exactly that parameter's name.
            var ex = Assert.Throws<ArgumentException>(() => OrderOutFlowRestStore.Execute(idFlow, idStore, idUnit, 1m, 0m, out _, out _));
            Assert.Equal(missing, ex.Message);
        }

        /// <summary>A saved order of the anonymous customer with one line per (item, amount): its stock lines take the amounts
        /// out of the sales store 11.</summary>
        private static int SavedOrder(params (int IDItem, decimal Amount)[] lines)
        {
            OrderOut order = OrderOut.New(10013, Host.IDBranch, Host.IDOwner, 10);
            foreach (var (idItem, amount) in lines)
            {
                OrderOutFlow flow = order.FlowCollection.AddNew(idItem);
                flow.Amount = amount;
                flow.PriceUnitInclVAT = 1210m;
            }
            // Save returns the stored object, so the new document ID is read from the result and
            // not from the unsaved order.
            return ((OrderOut)order.Save()).IDDoc;
        }

        [Fact]
        public void AnOrdersStockLinesPlacedAtALocationAreReadBackPlacedAndTakeItsFreeStock()
        {
            int idDoc = SavedOrder((9001, 3m), (9002, 5m));
            // The order is edited once more: its lines keep their store.
            OrderOut order = OrderOut.Get(idDoc);
            // The check below sees -4 for item 9002, so the stock line follows the edited amount.
            order.FlowCollection.Single(f => f.IDItem == 9002).Amount = 4m;
            order.Save();
            FlowStoreLocationCollection toPlace = FlowStoreLocationCollection.Get(idDoc, false);
            // Outflows are negative: before placing, AmountLeft holds the whole line and
            // AmountStore, the part placed at a location, is 0.
            Assert.Equal(new[] { (9001, -3m, 0m), (9002, -4m, 0m) }, toPlace.Select(l => (l.IDItem, l.AmountLeft, l.AmountStore)).OrderBy(l => l.IDItem));

            // Places every line of the collection at location 4.
            toPlace.PlaceAll(4, true);

            FlowStoreLocationCollection placed = FlowStoreLocationCollection.Get(idDoc, false);
            // After placing, AmountStore equals AmountLeft for both lines, and each reports
            // location 4 with its code next to the item code.
            Assert.Equal(new[] { ("T-205-55-16", 4, "S-01", -3m, -3m), ("T-225-45-17", 4, "S-01", -4m, -4m) },
                placed.Select(l => (l.ItemCode, l.IDContactLocation, l.LocationCode, l.AmountStore, l.AmountLeft)).OrderBy(l => l.ItemCode));
            // The placed lines can be removed, which the cleanup further down relies on.
            Assert.True(placed.CanDeleteAll());
            // S-01 had 3 pieces of 9001 free (5 stored, 2 taken out): the 3 placed take them all, so another order's line
            // of 2 cannot be placed there.
            Assert.Equal(0m, StoreLocationDescrQueueCollection.Get(11, 1, 9001, 4).Single().AmountFree);
            FlowStoreLocation second = FlowStoreLocationCollection.Get(SavedOrder((9001, 2m)), false).Single();
            second.IDContactLocation = 4;
            second.Amount = -2m;
            // With nothing free left at location 4 the allowed range shrinks to 0 to 0, and both
            // bounds arrive as one broken rule whose description joins the two messages.
            Assert.Equal("Quantity must be at least 0.00., Quantity must be at most 0.00.", second.BrokenRulesCollection.Single().Description);

            // Removing the placements (of the lines read by their flows) books the stored amounts back.
            FlowStoreLocationCollection.Get(placed.Select(l => l.IDFlow).ToArray(), false).DeleteAll();

            // Read again by document, the line is unplaced: location back to int.MinValue,
            // AmountStore 0 and the whole -3 left to place, as before PlaceAll.
            FlowStoreLocation line = FlowStoreLocationCollection.Get(idDoc, false).Single(l => l.IDItem == 9001);
            Assert.Equal((int.MinValue, 0m, -3m), (line.IDContactLocation, line.AmountStore, line.AmountLeft));
            // Free stock of 9001 at S-01 is back to 3, the amount the later tests on that location
            // work with.
            Assert.Equal(3m, StoreLocationDescrQueueCollection.Get(11, 1, 9001, 4).Single().AmountFree);
        }

        [Fact]
        public void AnAmountBeyondWhatIsFreeAtTheLocationIsRefused()
        {
            FlowStoreLocation line = FlowStoreLocationCollection.Get(SavedOrder((9001, 5m)), false).Single();
            line.IDContactLocation = 4;
            // -4 takes out one more piece than the 3 free at location 4.
            line.Amount = -4m;

            Assert.False(line.IsValid);
            // The lower bound -3 is minus the free amount there; the upper bound 0 rules out a
            // positive amount on this line.
            Assert.Equal("Quantity must be at least -3.00., Quantity must be at most 0.00.", line.BrokenRulesCollection.Single().Description);
        }

        [Fact]
        public void TheLocationQueueOfAnItemGivesTheFreeAmountPerLocation()
        {
            // int.MinValue leaves the last filter unset; ItemLocations says the item has
            // locations, and the free amount comes back per location code.
            StoreLocationDescrQueueCollection queue = StoreLocationDescrQueueCollection.Get(1801, 1, 1850, int.MinValue);
            Assert.True(queue.ItemLocations);
            Assert.Equal(new[] { ("A-01", 3m), ("A-02", 6m) }, queue.Select(q => (q.LocationCode, q.AmountFree)).OrderBy(q => q.LocationCode));
        }

        [Fact]
        public void FreeStockPerItemIsReadForTheGivenBranchesAndStoreTypes()
        {
            List<Tuple<int, decimal>> items = StoreLocationDescrQueueItemIDList.Execute(new[] { 18 }, new[] { 10 }, true, false);
            // Item 1850 totals 9, the 3 at A-01 plus the 6 at A-02 from the queue test, and item
            // 1851 is listed with 0 rather than left out; null store types throw
            // ArgumentNullException.
            Assert.Equal(new[] { (1850, 9m), (1851, 0m) }, items.Select(i => (i.Item1, i.Item2)).OrderBy(i => i.Item1));
            Assert.Throws<ArgumentNullException>(() => StoreLocationDescrQueueItemIDList.Execute(new[] { 18 }, null, true, false));
        }

        // ST-3: customers' wheels kept in the wheel store.

        /// <summary>A saved vehicle with a licence plate of its own.</summary>
        private static int NewVehicle()
        {
            ContactVehicle vehicle = ContactVehicle.New();
            // The plate is 9XY plus the last four digits of a fresh ID, so vehicles made in one
            // run get distinct plates unless their IDs differ by a multiple of 10000; the name
            // gets the same text.
            vehicle.SPZ = vehicle.Name = "9XY" + (NewID() % 10000).ToString("0000");
            return ((ContactVehicle)vehicle.Save()).IDContact;
        }

        /// <summary>
        /// A saved order that moves the vehicle's winter tyres of the given tread depths (on alloy rims with covers) by the
        /// movement type (10 into the wheel store at A-01, 20 onto the vehicle), through the list the host joins to it.
        /// </summary>
        private static OrderOut SavedOrderWithWheels(int idVehicle, int idStoreExternalType, params decimal[] treadDepths)
        {
            OrderOut order = OrderOut.New(10013, Host.IDBranch, Host.IDOwner, 10);
            OrderOutFlowStoreExternalCollection wheels = Host.StoredWheels(order, idVehicle);
            foreach (decimal depth in treadDepths)
            {
                OrderOutFlowStoreExternal wheel = wheels.AddNew(idStoreExternalType);
                wheel.PneuDimension = "205/55 R16";
                wheel.PneuBrandModel = "Nokian WR D4";
                wheel.IDSeason = 2;
                wheel.DiscTypeCode = "AL";
                wheel.HasWheelCover = true;
                wheel.TreadDepth = depth;
                // Only movement type 10 sets a storage place; a type 20 wheel is saved without
                // one.
                if (idStoreExternalType == 10) wheel.IDContactLocation = 1;
            }
            return Host.SaveWithStoredWheels(order, wheels);
        }

        [Fact]
        public void WheelsAddedToAnOrderAreSavedFetchedBackAndSummedUp()
        {
            int idVehicle = NewVehicle();
            OrderOut order = SavedOrderWithWheels(idVehicle, 10, 7m, 6m);

            OrderOutFlowStoreExternalCollection wheels = OrderOutFlowStoreExternalCollection.Get(order.IDDoc, 61, idVehicle);
            // Each of the two wheels gets its own positive store descriptor.
            Assert.Equal(2, wheels.Select(w => w.IDStoreDescriptor).Where(d => d > 0).Distinct().Count());
            // Every wheel line belongs to the order and is priced as item 110 with code STORAGE at
            // a VAT rate of 0.21.
            Assert.All(wheels, w => Assert.Equal((order.IDDoc, 110, "STORAGE", 0.21m), (w.IDDoc, w.IDItem, w.ItemCode, w.TaxVATRate)));
            // Identical wheels are counted together as 2 ×; the location summary puts the place
            // first, and the detailed one adds season, rim, cover and each tread depth.
            Assert.Equal("2 × Z205/55 R16 Nokian WR D4", wheels.GetSimpleSummary(10));
            Assert.Equal("A-01 2 × Z205/55 R16 Nokian WR D4", wheels.GetStoreLocationSummary(10));
            Assert.Equal("2 × Winter, Nokian WR D4, 205/55 R16, Alloy rim + Wheel cover, 7, 6 mm", wheels.GetDetailedSummary(10));

            // The store listing of the vehicle shows the same place and wheels, without the
            // leading Z of the order summaries.
            VehicleWheelStoreCollection stored = VehicleWheelStoreCollection.Get(Host.IDOwner, Host.IDBranch, idVehicle);
            Assert.Equal("A-01 2 × 205/55 R16 Nokian WR D4", stored.GetStoreLocationSummary(10));

            // A saved wheel line is edited in the order again.
            OrderOut again = OrderOut.Get(order.IDDoc);
            OrderOutFlowStoreExternalCollection edited = Host.StoredWheels(again, idVehicle);
            // Setting the 6 mm line's Amount to 2 changes that line only; the 7 mm line keeps 1.
            edited.Single(w => w.TreadDepth == 6m).Amount = 2;
            Host.SaveWithStoredWheels(again, edited);
            Assert.Equal(new[] { (6m, 2m), (7m, 1m) }, OrderOutFlowStoreExternalCollection.Get(order.IDDoc, 61, idVehicle).Select(w => (w.TreadDepth, w.Amount)).OrderBy(w => w.TreadDepth));
        }

        [Fact]
        public void StoredWheelsSwappedOntoTheVehicleOrDiscardedLeaveTheStoreOnce()
        {
            // A vehicle of the fleet of a company (its partner links to the vehicle's).
            ContactCompany company = ContactCompany.New();
            // The ID suffix keeps each run's company name distinct.
            company.Name = "Majitel Flotily " + NewID();
            company = (ContactCompany)company.Save();
            PartnerLinkCollection links = PartnerLinkCollection.New();
            // PartnerInsert makes the company a partner, and the vehicle is created as the contact
            // of a link from that partner, which puts it in the fleet.
            links.IDPartner = PartnerInsert.Execute(Host.IDOwner, company.IDContact, 3010, Host.IDUser, 1, 1, 2);
            var fleetVehicle = (PartnerVehicleEdit)links.AddNew(1200, PartnerLinkDirection.From2To, idPartnerLinkType: 2, idPartnerType: 3010).Contact;
            fleetVehicle.Name = fleetVehicle.SPZ = "3EF" + (NewID() % 10000).ToString("0000");
            links.Save();
            // The vehicle's ID exists only after links.Save, so it is read back through the
            // partner's saved link.
            int idVehicle = PartnerLinkCollection.Get(links.IDPartner, PartnerLinkDirection.From2To).Single().IDContact;
            // Four wheels go into the store: two at 7 mm and two at 3 mm.
            SavedOrderWithWheels(idVehicle, 10, 7m, 7m, 3m, 3m);

            // The next order is offered the four stored wheels: two go onto the vehicle, two are discarded.
            OrderOut next = OrderOut.New(10013, Host.IDBranch, Host.IDOwner, 10);
            OrderOutFlowStoreExternalCollection wheels = Host.StoredWheels(next, idVehicle);
            Assert.Equal("4 × Z205/55 R16 Nokian WR D4", wheels.GetSimpleSummary(10));
            // Each offered wheel comes from a store descriptor and can still be swapped or
            // discarded.
            Assert.All(wheels, w => Assert.True(w.IsStoreDescriptorSource && w.CanSwap() && w.CanDiscard()));
            // Each Swap or Discard adds a line to wheels, which grows from 4 to 8, so the loop
            // walks a copy taken before the additions.
            foreach (OrderOutFlowStoreExternal wheel in wheels.ToList())
            {
                if (wheel.TreadDepth == 7m) wheel.Swap(); else wheel.Discard("worn out");
            }
            // A wheel is taken once: its source can be neither swapped nor discarded again.
            OrderOutFlowStoreExternal taken = wheels.First(w => w.IsStoreDescriptorSource);
            taken.Swap();
            Assert.False(taken.CanSwap() || taken.CanDiscard());
            // The second Swap added nothing, so there are 8 lines; no line is of type 10 any more,
            // and the two 7 mm wheels are the type 20 lines.
            Assert.Equal((8, "", "2 × Z205/55 R16 Nokian WR D4"), (wheels.Count, wheels.GetSimpleSummary(10), wheels.GetSimpleSummary(20)));
            Host.SaveWithStoredWheels(next, wheels);

            // After saving, the 7 mm wheels are type 20 and the 3 mm ones type 30; no wheel of
            // this vehicle is listed as type 10.
            Assert.Equal(new[] { (20, 7m), (20, 7m), (30, 3m), (30, 3m) }, VehicleWheelStoreCollection.Get(Host.IDOwner, Host.IDBranch, idVehicle)
                .Select(w => (w.IDStoreExternalType, w.TreadDepth)).OrderBy(w => w));
            OrderOut later = OrderOut.New(10013, Host.IDBranch, Host.IDOwner, 10);
            OrderOutFlowStoreExternalCollection offered = Host.StoredWheels(later, idVehicle);
            // A later order offers only the two type 20 wheels, both swappable; the type 30 ones
            // are not offered.
            Assert.Equal(new[] { (20, 7m, true), (20, 7m, true) }, offered.Select(w => (w.IDStoreExternalType, w.TreadDepth, w.CanSwap())));
            DateTime today = DateTime.Today;
            // The date-range overload finds all four of today's movements of the vehicle.
            Assert.Equal(4, VehicleWheelStoreCollection.Get(Host.IDOwner, Host.IDBranch, today, today).Count(w => w.IDVehicle == idVehicle));
            // A wheel taken off the vehicle into the store needs a place and a tread depth; it is stored under a new
            // descriptor and is still one wheel.
            offered.First().Swap();
            // Swapping a type 20 wheel adds a line that is not a descriptor source, the wheel
            // going back into the store.
            OrderOutFlowStoreExternal back = offered.Single(w => !w.IsStoreDescriptorSource);
            Assert.Equal("OrderOutFlowStoreExternalCollection is not valid and was not saved: Storage place is required. Tread depth is required.",
                Assert.ThrowsAny<Exception>(() => Host.SaveWithStoredWheels(later, offered)).Message);
            back.IDContactLocation = 1;
            back.TreadDepth = 6.5m;
            later = Host.SaveWithStoredWheels(later, offered);
            // One 7 mm wheel is now stored again as type 10 at 6.5 mm, while the other stays type
            // 20.
            Assert.Equal(new[] { (10, 6.5m), (20, 7m), (30, 3m), (30, 3m) }, VehicleWheelStoreCollection.Get(Host.IDOwner, Host.IDBranch, idVehicle)
                .Select(w => (w.IDStoreExternalType, w.TreadDepth)).OrderBy(w => w));

            // Taking that line out of the saved order puts the wheel back on the vehicle: its source is pending again.
            OrderOutFlowStoreExternalCollection again = Host.StoredWheels(OrderOut.Get(later.IDDoc), idVehicle);
            again.Single(w => !w.IsStoreDescriptorSource).DeleteOrderOutFlowStoreExternal();
            // With the new line gone, every remaining line waits on its descriptor again, and
            // after saving the store lists 20, 20, 30, 30 as before the swap.
            Assert.All(again, w => Assert.True(w.IsStoreDescriptorPending));
            Host.SaveWithStoredWheels(OrderOut.Get(later.IDDoc), again);
            Assert.Equal(new[] { 20, 20, 30, 30 }, VehicleWheelStoreCollection.Get(Host.IDOwner, Host.IDBranch, idVehicle).Select(w => w.IDStoreExternalType).OrderBy(t => t));

            VehicleWheelStoreBrowser browser = VehicleWheelStoreBrowser.Get(Host.IDOwner, Host.IDBranch);
            // The first 16 characters are the fixed part of the company name set above, so the
            // search matches on owner name and the result is narrowed to this vehicle before
            // comparing.
            browser.VehicleOwnerName = company.Name.Substring(0, 16);
            browser.Search();
            // Every row of the vehicle names the company as its owner.
            Assert.Equal(new[] { (company.IDContact, company.Name) }, browser.Collection.Where(w => w.IDVehicle == idVehicle).Select(w => (w.IDVehicleOwner, w.VehicleOwnerName)).Distinct());
        }

        [Fact]
        public void WheelsCannotBeAddedToAnOrderWithoutAVehicle()
        {
            OrderOutFlowStoreExternalCollection wheels = OrderOutFlowStoreExternalCollection.New(NewID(), 61);
            // The collection was made without a vehicle, so CanAddNew reports false and AddNew
            // throws InvalidOperationException.
            Assert.False(wheels.CanAddNew(10));
            Assert.Equal("IDContactVehicle not set.", Assert.Throws<InvalidOperationException>(() => wheels.AddNew(10)).Message);
        }

        [Fact]
        public void TheWheelStoreBrowserFindsStoredWheelsByLicencePlateAndTreadDepth()
        {
            int idVehicle = NewVehicle(), other = NewVehicle();
            SavedOrderWithWheels(idVehicle, 10, 7m, 6m);
            SavedOrderWithWheels(other, 10, 5m);
            string spz = ContactVehicle.Get(idVehicle).SPZ;

            VehicleWheelStoreBrowser browser = VehicleWheelStoreBrowser.Get(Host.IDOwner, Host.IDBranch);
            // The browser starts empty and fills only on Search; without filters the wheels of
            // both vehicles are found.
            Assert.Empty(browser.Collection);
            browser.Search();
            Assert.Contains(browser.Collection, w => w.IDVehicle == idVehicle);
            Assert.Contains(browser.Collection, w => w.IDVehicle == other);

            browser.SPZFilter = spz;
            // The plate keeps only the first vehicle, and TreadDepthLessThen 7 drops its 7 mm
            // wheel, so the comparison is strict.
            browser.TreadDepthLessThen = 7;
            browser.Search();
            Assert.Equal(new[] { (idVehicle, spz, 6m) }, browser.Collection.Select(w => (w.IDVehicle, w.VehicleSPZ, w.TreadDepth)));
        }

        [Fact]
        public void TheOutReportGivesTheWheelsTakenOutBetweenTheDates()
        {
            int idVehicle = NewVehicle();
            SavedOrderWithWheels(idVehicle, 20, 4m);
            SavedOrderWithWheels(idVehicle, 10, 8m);
            DateTime today = DateTime.Today;

            // Only the type 20 wheel appears for a range around today; the type 10 wheel of the
            // second order does not.
            Assert.Equal(new[] { (20, 4m) }, VehicleWheelStoreCollection.Get(Host.IDOwner, Host.IDBranch, today.AddDays(-1), today.AddDays(1))
                .Where(w => w.IDVehicle == idVehicle).Select(w => (w.IDStoreExternalType, w.TreadDepth)));
            // A range starting tomorrow holds no movement of this vehicle.
            Assert.DoesNotContain(VehicleWheelStoreCollection.Get(Host.IDOwner, Host.IDBranch, today.AddDays(1), today.AddDays(2)), w => w.IDVehicle == idVehicle);
        }
    }
}
