/*
 * Loads a list of ObjectHistory items filtered by a set of object IDs, the user who made the
 * change and a change-time window. Each public Get overload wraps its four arguments in the
 * private Criteria and hands it on: as a callback, synchronously, or as a Task. The synchronous
 * path runs the fetch in-process when the execution location is Client. The fetch copies the user
 * and time filters onto the collection, then has the base list run "pObjectHistory_S" and turn
 * each DataMap into a child through ObjectHistory.Get. OnGetState and OnSetState write and read
 * back those three filter values, so they survive serialization.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectHistoryCollection : BusinessListBase<ObjectHistoryCollection, ObjectHistory>
    {
        /// <summary>
        /// Carries the filter across the data portal. Its values are registered properties loaded
        /// once by the public constructor, and the private setters keep them from being changed
        /// afterwards.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int[]> IDObjectListProperty = RegisterProperty<int[]>(p => p.IDObjectList);
            private static IPropertyInfo<int> IDUserChangeProperty = RegisterProperty<int>(p => p.IDUserChange);
            private static IPropertyInfo<DateTime> ChangeTimeFromProperty = RegisterProperty<DateTime>(p => p.ChangeTimeFrom);
            private static IPropertyInfo<DateTime> ChangeTimeTillProperty = RegisterProperty<DateTime>(p => p.ChangeTimeTill);

            public int[] IDObjectList
            {
                get { return ReadProperty(IDObjectListProperty); }
                private set { LoadProperty(IDObjectListProperty, value); }
            }

            public int IDUserChange
            {
                get { return ReadProperty(IDUserChangeProperty); }
                private set { LoadProperty(IDUserChangeProperty, value); }
            }

            public DateTime ChangeTimeFrom
            {
                get { return ReadProperty(ChangeTimeFromProperty); }
                private set { LoadProperty(ChangeTimeFromProperty, value); }
            }

            public DateTime ChangeTimeTill
            {
                get { return ReadProperty(ChangeTimeTillProperty); }
                private set { LoadProperty(ChangeTimeTillProperty, value); }
            }

            /// <summary>
            /// No argument is validated here, so whatever is passed, including a null or empty ID
            /// array, becomes the fetch criteria.
            /// </summary>
            public Criteria(int[] idObjectList, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
            {
                IDObjectList = idObjectList;
                IDUserChange = idUserChange;
                ChangeTimeFrom = changeTimeFrom;
                ChangeTimeTill = changeTimeTill;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// These hold the filter values from the last fetch, so a caller can see which user and
        /// time window the list was loaded for. The object ID list is kept only in the criteria,
        /// not on the collection.
        /// </summary>
        public int IDUserChange { get; private set; }

        public DateTime ChangeTimeFrom { get; private set; }

        public DateTime ChangeTimeTill { get; private set; }

        /// <summary>
        /// Callback form: the fetch always goes through the data portal, and the outcome arrives
        /// through the DataPortalResult passed to callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ObjectHistoryCollection>> callback, int[] idObjectList, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
        {
            DataPortal.BeginFetch<ObjectHistoryCollection>(new Criteria(idObjectList, idUserChange, changeTimeFrom, changeTimeTill), callback);
        }

        public static ObjectHistoryCollection Get(int[] idObjectList, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
        {
            return Get(new Criteria(idObjectList, idUserChange, changeTimeFrom, changeTimeTill));
        }

        public static Task<ObjectHistoryCollection> GetAsync(int[] idObjectList, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
        {
            return DataPortal.FetchAsync<ObjectHistoryCollection>(new Criteria(idObjectList, idUserChange, changeTimeFrom, changeTimeTill));
        }

        private static ObjectHistoryCollection Get(Criteria criteria)
        {
            ObjectHistoryCollection result;
            // On the client the list is built and filled in-process. Any other execution location
            // sends the same criteria through DataPortal.Fetch, and the DataPortalFetch override
            // below performs the same Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                result = new ObjectHistoryCollection();
                result.Fetch(criteria);
            }
            else
            {
                result = DataPortal.Fetch<ObjectHistoryCollection>(criteria);
            }
            return result;
        }

        /// <summary>
        /// Task form of the private path; unlike Get(Criteria), it makes no execution-location
        /// check.
        /// </summary>
        private static Task<ObjectHistoryCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ObjectHistoryCollection>(criteria);
        }

        private ObjectHistoryCollection()
        {
        }

        private ObjectHistoryCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Adds the three filter values under fixed names after the base state. The names must
        /// match those read in OnSetState, or the values are silently skipped on restore.
        /// </summary>
        protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("IDUserChange", IDUserChange);
            info.AddValue("ChangeTimeFrom", ChangeTimeFrom);
            info.AddValue("ChangeTimeTill", ChangeTimeTill);
        }

        protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnSetState(info);
            // Each value is restored only if its name is present. State saved without a name
            // leaves that property at its default, 0 or default(DateTime).
            var names = info.GetNameSet();
            if (names.Contains("IDUserChange"))
                IDUserChange = info.GetValue<int>("IDUserChange");
            if (names.Contains("ChangeTimeFrom"))
                ChangeTimeFrom = info.GetValue<DateTime>("ChangeTimeFrom");
            if (names.Contains("ChangeTimeTill"))
                ChangeTimeTill = info.GetValue<DateTime>("ChangeTimeTill");
        }

        private void Fetch(Criteria criteria)
        {
            FetchCore(criteria, ObjectHistory.Get);
        }

        /// <summary>
        /// The filter values are assigned before the base fetch runs, so they are set even if that
        /// fetch fails. getChild is the factory the base list uses to turn a DataMap into an
        /// ObjectHistory.
        /// </summary>
        private void FetchCore(Criteria criteria, Func<DataMap, ObjectHistory> getChild)
        {
            IDUserChange = criteria.IDUserChange;
            ChangeTimeFrom = criteria.ChangeTimeFrom;
            ChangeTimeTill = criteria.ChangeTimeTill;
            base.Fetch("pObjectHistory_S", criteria, getChild);
        }

        /// <summary>
        /// The criteria must be this class's Criteria; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
    }
}
