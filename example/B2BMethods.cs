using System;
using VELVITO.Library.B2B;

namespace VELVITO.Example
{
    /// <summary>
    /// A B2B method as the host ships it: B2BTask.Process() finds this class by the full name in the task's B2BMethodX
    /// entry (its Code), makes it through its public constructor and calls the named method with the task.
    /// </summary>
    public class B2BMethods
    {
        /// <summary>Imports the order named by the task's ORDERNO value: the task's caption becomes "Order &lt;number&gt;".</summary>
        public static void Import(B2BTask task)
        {
            string orderNo = task.B2BTaskValueCollection["ORDERNO"]?.Value;
            if (string.IsNullOrEmpty(orderNo))
                throw new InvalidOperationException("The task has no ORDERNO value.");

            task.UpdateCaption("Order " + orderNo);
        }
    }
}
