using System;
using System.Linq;
using VELVITO.Example;
using VELVITO.Library.Doc;
using VELVITO.Library.Sale;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class DocumentTests
    {
        public DocumentTests() => Host.Start();

        /// <summary>A new document of the type for the anonymous customer with one line per (item, amount, unit price incl. VAT).</summary>
        private static OrderOut NewDocument(int idDocType, params (int IDItem, decimal Amount, decimal PriceUnitInclVAT)[] lines)
        {
            OrderOut document = OrderOut.New(idDocType, Host.IDBranch, Host.IDOwner, 10);
            foreach (var line in lines)
            {
                OrderOutFlow flow = document.FlowCollection.AddNew(line.IDItem);
                flow.Amount = line.Amount;
                flow.PriceUnitInclVAT = line.PriceUnitInclVAT;
            }
            return document;
        }

        [Fact]
        public void OrderWithLinesIsSavedAndFetchedBack()
        {
            OrderOut order = (OrderOut)NewDocument(10013, (9001, 4, 2420m), (9002, 2, 3025m)).Save();

            OrderOut fetched = OrderOut.Get(order.IDDoc);
            Assert.Equal(new[] { (9001, 4m, 9680m), (9002, 2m, 6050m) }, fetched.FlowCollection.Select(f => (f.IDItem, f.Amount, f.PriceTotalInclVAT)).OrderBy(f => f.Item1));
            Assert.Equal((15730m, 13000m), (fetched.PriceTotalInclVAT, fetched.PriceTotalExclVAT));
        }

        [Fact]
        public void LineWithoutPriceIsNotSaved()
        {
            OrderOut order = NewDocument(10013, (9001, 1, 0m));

            Exception refused = Assert.ThrowsAny<Exception>(() => order.Save());
            Assert.Contains("The unit price cannot be zero.", refused.Message);
        }

        [Fact]
        public void DeletedOrderIsGone()
        {
            OrderOut order = OrderOut.Get(((OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save()).IDDoc);

            order.Delete();
            order.Save();

            Assert.ThrowsAny<Exception>(() => OrderOut.Get(order.IDDoc));
        }

        [Fact]
        public async System.Threading.Tasks.Task SavedOrderIsClosed()
        {
            OrderOut order = OrderOut.Get(((OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save()).IDDoc);
            int version = order.Version;

            await order.Close();

            OrderOut closed = OrderOut.Get(order.IDDoc);
            Assert.Equal((true, version + 1), (closed.IsClosed, closed.Version));
        }

        [Fact]
        public async System.Threading.Tasks.Task CloseRefusesUnsavedChangesAndAnEmptyDocument()
        {
            OrderOut order = OrderOut.Get(((OrderOut)NewDocument(10013, (9001, 1, 2420m)).Save()).IDDoc);
            order.FlowCollection.First().Amount = 3;
            OrderOut empty = OrderOut.Get(((OrderOut)NewDocument(10013).Save()).IDDoc);

            Assert.Equal("Cannot close unsaved document.", (await Assert.ThrowsAsync<InvalidOperationException>(() => order.Close())).Message);
            Assert.Equal("Cannot close document.", (await Assert.ThrowsAsync<InvalidOperationException>(() => empty.Close())).Message);
        }

        [Fact]
        public void CashTotalIsRoundedToWholeCrowns()
        {
            // A simple invoice is paid in cash: 2 x 1210.20 = 2420.40 is rounded to 2420; the -0.40 holds -0.33 without VAT.
            OrderOut invoice = NewDocument(10011, (9001, 2, 1210.20m));

            Assert.Equal((2420m, -0.40m, -0.33m), (invoice.PriceTotalInclVAT, invoice.PriceTotalRoundInclVAT, invoice.PriceTotalRoundExclVAT));
        }

        [Fact]
        public void StaffDiscountIsSharedByTheLines()
        {
            OrderOut order = NewDocument(10013, (9001, 4, 2420m), (9002, 2, 3025m));

            order.DiscountPriceTotalSTAFFRate = 10;

            Assert.Equal(new[] { 8712m, 5445m }, order.FlowCollection.OrderBy(f => f.IDItem).Select(f => f.PriceTotalInclVAT));
            Assert.Equal((14157m, 1573m), (order.PriceTotalInclVAT, order.DiscountPriceTotalInclVATSTAFF));
        }
    }
}
