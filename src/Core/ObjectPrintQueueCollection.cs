/*
 * Holds the print queue entries of a branch and can merge in entries fetched later without
 * duplicating ones already present. The fetch sends the branch ID to "pObjectPrintQueue_S",
 * together with a fixed state value of 4, and builds each entry with ObjectPrintQueue.Get. When
 * int.MinValue is passed, the current user's branch is sent instead. Static factories create an
 * empty list or fetch one. FetchAsync on an existing instance loads a fresh collection, then moves
 * its new entries into this one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable]
    [RunLocal(DataPortalOperation.DataPortalGetOperationName)]
    public sealed class ObjectPrintQueueCollection : BusinessListBase<ObjectPrintQueueCollection, ObjectPrintQueue>
    {
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            static IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);
            public int IDBranch
            {
                get { return ReadProperty(IDBranchProperty); }
                private set { LoadProperty(IDBranchProperty, value); }
            }
            public Criteria(int idBranch)
            {
                IDBranch = idBranch;
            }
            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }

        #region implementation

        /// <summary>
        /// The returned array holds only the entries that were added, not everything that was
        /// fetched.
        /// </summary>
        public async Task<ObjectPrintQueue[]> FetchAsync(int idBranch)
        {
            var source = await FetchAsyncCore(idBranch);
            return AddSourceObjectPrintQueueItems(source);
        }

        private async Task<ObjectPrintQueueCollection> FetchAsyncCore(int idBranch)
        {
            // Busy is set only if not already set, but MarkIdle in the finally runs in every case,
            // including when GetAsync throws.
            if (!IsBusy) MarkBusy();
            try
            {
                return await GetAsync(idBranch);
            }
            finally
            {
                MarkIdle();
            }
        }

        private ObjectPrintQueue[] AddSourceObjectPrintQueueItems(ObjectPrintQueueCollection source)
        {
            // Example: if this list holds IDs 1 and 2 and source holds 2 and 3, only the entry
            // with ID 3 is moved and returned. ids is a lazy query over this list, re-run for each
            // source item, and ToArray finishes the filter before any Add. So entries in source
            // that share an ID with each other are all added.
            lock (this)
            {
                // new items is collection which doesn't already exist in 'this'
                var ids = this.Select(i => i.IDObjectPrintQueue);
                var newItems = source
                    .Where(i => !ids.Contains(i.IDObjectPrintQueue))
                    .ToArray();
                // Additions are batched with events suppressed, and each item is first unhooked
                // from source's event hooks before it joins this list.
                using (CollectionChangedBatch(noEvents: true))
                {
                    foreach (var item in newItems)
                    {
                        source.OnRemoveEventHooks(item);
                        Add(item);
                    }
                }

                return newItems;
            }
        }

        #endregion

        // factory
        public static ObjectPrintQueueCollection New()
        {
            // Create does nothing, so either path yields an empty list.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new ObjectPrintQueueCollection();
                result.Create();
                return result;
            }
            else
            {
                return DataPortal.Create<ObjectPrintQueueCollection>();
            }
        }

        // only necessary when get is marked with RunLocal attribute
        public static void Get(EventHandler<DataPortalResult<ObjectPrintQueueCollection>> callback, int idBranch)
        {
            DataPortal.BeginFetch<ObjectPrintQueueCollection>(new Criteria(idBranch), callback);
        }

        /// <summary>
        /// Unlike GetAsync, this runs the fetch in-process on the client and uses the data portal
        /// elsewhere.
        /// </summary>
        public static ObjectPrintQueueCollection Get(int idBranch)
        {
            var criteria = new Criteria(idBranch);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new ObjectPrintQueueCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<ObjectPrintQueueCollection>(criteria);
            }
        }

        public static Task<ObjectPrintQueueCollection> GetAsync(int idBranch)
        {
            return DataPortal.FetchAsync<ObjectPrintQueueCollection>(new Criteria(idBranch));
        }

        // ctor
        private ObjectPrintQueueCollection()
        {
        }

        private ObjectPrintQueueCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        // internals
        private void Create()
        {
        }

        private void Fetch(Criteria criteria)
        {
            // int.MinValue stands for no branch given, and the user's own branch is used instead.
            // For example, Get(int.MinValue) queries the caller's branch, while Get(7) queries
            // branch 7. The state filter is always 4.
            var map = new DataMap
            {
                { nameof(Criteria.IDBranch), criteria.IDBranch != int.MinValue ? criteria.IDBranch : ApplicationContext.User.Identity.IDBranch },
                { "IDPrintQueueState", 4 }
            };
            base.Fetch("pObjectPrintQueue_S", map, ObjectPrintQueue.Get);
        }

        // dataportal
        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        /// <summary>
        /// The cast requires this class's Criteria; any other criteria type throws
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
    }
}
