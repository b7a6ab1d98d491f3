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

        [Fact]
        public void OrderWithLinesIsSavedAndFetchedBack()
        {
            OrderOut order = OrderOut.New(10013, Host.IDBranch, Host.IDOwner, 10);
            OrderOutFlow first = order.FlowCollection.AddNew(9001);
            first.Amount = 4;
            first.PriceUnitInclVAT = 2420m;
            OrderOutFlow second = order.FlowCollection.AddNew(9002);
            second.Amount = 2;
            second.PriceUnitInclVAT = 3025m;
            order = (OrderOut)order.Save();

            OrderOut fetched = OrderOut.Get(order.IDDoc);
            Assert.Equal(new[] { (9001, 4m, 9680m), (9002, 2m, 6050m) }, fetched.FlowCollection.Select(f => (f.IDItem, f.Amount, f.PriceTotalInclVAT)).OrderBy(f => f.Item1));
            Assert.Equal((15730m, 13000m), (fetched.PriceTotalInclVAT, fetched.PriceTotalExclVAT));
        }
    }
}
