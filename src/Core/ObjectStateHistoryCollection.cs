/*
 * Loads the state history of one object as a list of ObjectStateHistory rows. Each public Get
 * wraps the object id in the private Criteria. The callback overload starts an asynchronous portal
 * fetch. The synchronous one fetches in-process when the execution location is Client, and
 * otherwise calls DataPortal.Fetch, which reaches DataPortalFetch. Both routes end in the private
 * Fetch, which runs the history query and turns each row into an item through
 * ObjectStateHistory.Get.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Transport;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectStateHistoryCollection : BusinessListBase<ObjectStateHistoryCollection, ObjectStateHistory>
    {
        #region Criteria

        /// <summary>
        /// Carries only the object id, and is serializable so it can travel with a portal fetch
        /// request.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);

            public int IDObject
            {
                get { return ReadProperty<int>(ObjectStateHistoryCollection.Criteria.IDObjectProperty); }
                private set { LoadProperty<int>(ObjectStateHistoryCollection.Criteria.IDObjectProperty, value); }
            }

            public Criteria(int idObject)
            {
                IDObject = idObject;
            }

#pragma warning disable IDE0051 // Remove unused private members
            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
                : base(info, context)
            { }
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Returns at once; the loaded list or the error arrives through the callback when the
        /// portal fetch completes.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ObjectStateHistoryCollection>> callback, int idObject)
        {
            DataPortal.BeginFetch(new ObjectStateHistoryCollection.Criteria(idObject), callback);
        }

        public static ObjectStateHistoryCollection Get(int idObject)
        {
            return Get(new Criteria(idObject));
        }

        private static ObjectStateHistoryCollection Get(Criteria criteria)
        {
            // On Client the list is filled in-process and no portal call is made.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                ObjectStateHistoryCollection list = new ObjectStateHistoryCollection();
                list.Fetch(criteria);
                return list;
            }
            return DataPortal.Fetch<ObjectStateHistoryCollection>(criteria);
        }

        #endregion

        #region Construction

        private ObjectStateHistoryCollection()
        { }

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectStateHistoryCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        { }

        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            // Passes the procedure name, the criteria and the row factory; each returned row
            // becomes one ObjectStateHistory item.
            Fetch("pObjectStateHistory_S", criteria, ObjectStateHistory.Get);
        }

        protected override void DataPortalFetch(object criteria)
        {
            // The cast requires this class's own Criteria; any other criteria object throws
            // InvalidCastException.
            Fetch((ObjectStateHistoryCollection.Criteria)criteria);
        }

        #endregion
    }
}
