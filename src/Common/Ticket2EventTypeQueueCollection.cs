/*
 * Loads the queue entries that match a set of event type IDs and an age code, and deletes from the
 * database the entries a caller has removed from the list. Get runs Fetch in place on the server
 * and goes through the client DataPortal otherwise, while GetAsync always uses the data portal.
 * Both pass a Criteria holding the two filter values to the pTicket2EventTypeQueue_S procedure,
 * and each returned row is mapped through Ticket2EventTypeQueue.Get. Saving reaches Update through
 * DataPortalUpdate and handles only deleted entries.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class Ticket2EventTypeQueueCollection
        : AvalancheX.BusinessListBase<Ticket2EventTypeQueueCollection, Ticket2EventTypeQueue>
    {
        #region Factory Methods

        public static Ticket2EventTypeQueueCollection Get(int[] idEventTypeTable, string ageCode)
        {
            return Get(
                new Criteria(idEventTypeTable, ageCode)
                );
        }

        private static Ticket2EventTypeQueueCollection Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var list = new Ticket2EventTypeQueueCollection();
                list.Fetch(criteria);
                return list;
            }
            else
                return AvalancheX.Transport.Client.DataPortal.Fetch<Ticket2EventTypeQueueCollection>(criteria);
        }

        /// <summary>
        /// The signature returns a plain Task, so callers awaiting it get no collection through
        /// this return type.
        /// </summary>
        public static System.Threading.Tasks.Task GetAsync(int[] idEventTypeTable, string ageCode)
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<Ticket2EventTypeQueueCollection>(new Criteria(idEventTypeTable, ageCode));
        }

        #endregion

        #region Constructor

        private Ticket2EventTypeQueueCollection()
        { /* Require use of factory method */ }

        #endregion

        #region Serialization Support

        private Ticket2EventTypeQueueCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region Data Access

        [Serializable]
        private sealed class Criteria
            : AvalancheX.CriteriaBase<Criteria>
        {
            private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int[]> IDEventTypeTableProperty = RegisterProperty<int[]>(p => p.IDEventTypeTable);
            public int[] IDEventTypeTable
            {
                get { return ReadProperty<int[]>(IDEventTypeTableProperty); }
                private set { LoadProperty<int[]>(IDEventTypeTableProperty, value); }
            }

            private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> AgeCodeProperty = RegisterProperty<string>(p => p.AgeCode);
            public string AgeCode
            {
                get { return ReadProperty<string>(AgeCodeProperty); }
                private set { LoadProperty<string>(AgeCodeProperty, value); }
            }

            /// <summary>
            /// Neither value is checked here; a null or empty array and a null age code are passed
            /// on to the fetch procedure as given.
            /// </summary>
            public Criteria(int[] idEventTypeTable, string ageCode)
            {
                IDEventTypeTable = idEventTypeTable;
                AgeCode = ageCode;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// The whole Criteria, with both filter values, goes to the procedure, and each row becomes
        /// one entry via Ticket2EventTypeQueue.Get.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            Fetch("pTicket2EventTypeQueue_S",
              criteria, VELVITO.Library.Common.Ticket2EventTypeQueue.Get, -1);
        }
        #endregion

        #region Aditional update logic
        public void Update()
        {
            // Only the DeletedList is processed; entries still in the list are never written, even
            // if changed.
            using (CollectionChangedBatch())
            {
                // Deleted list contains deleted items that need to be removed from database
                foreach (Ticket2EventTypeQueue item in this.DeletedList)
                    item.DeleteSelf();

                // Clear deleted list, leaving it in known good state
                // (so we don't try to delete again if save called again).
                this.DeletedList.Clear();
            }
        }
        #endregion

        #region DataPortal methods
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // No transaction scope is opened here, unlike
            // Ticket2EventTypeCollection.DataPortalUpdate, so each DeleteSelf call runs as its own
            // procedure call.
            Update();
        }
        #endregion
    }
}
