using System.Linq;
using VELVITO.Example;
using VELVITO.Library.B2B;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class B2BTests
    {
        public B2BTests() => Host.Start();

        [Fact]
        public void TaskWithValuesIsSavedAndFetchedBack()
        {
            B2BTask task = B2BTask.New(1, 1);
            task.B2BTaskValueCollection.AddOrUpdate("ORDERNO", "ORD-1");
            task.B2BTaskValueCollection.AddOrUpdate("NOTE", "first");
            task = task.Save();

            B2BTask fetched = B2BTask.Get(task.IDB2BTask);
            Assert.Equal(new[] { "first", "ORD-1" }, fetched.B2BTaskValueCollection.Select(v => v.Value).OrderBy(v => v));
        }
    }
}
