/*
 * Test list of ten ChildItem objects built by Fetch, each taking the next id from ChildItem's
 * shared counter.
 */
using System;

namespace VELVITO.Library.Test
{

    [Serializable]
    public sealed class ChildItemCollection : AvalancheX.BusinessListBase<ChildItemCollection, ChildItem>
    {
        internal static ChildItemCollection Get()
        {
            ChildItemCollection childItemCollection = new();
            childItemCollection.Fetch();
            return childItemCollection;
        }

        #region Constructors

        private ChildItemCollection()
        {
        }

        private ChildItemCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
            base(info, context)
        {
        }

        #endregion Constructors

        private void Fetch()
        {
            // All ten Add calls run inside one CollectionChangedBatch scope, which is disposed
            // once the loop ends.
            using (CollectionChangedBatch())
            {
                for (int i = 0; i < 10; i++)
                {
                    Add(ChildItem.Get());
                }
            }
        }
    }
}
