/*
 * Keeps the FlowNumber items of one flow, one item per flow number type, and lets callers read or
 * set a number by its type. Get loads the collection in-process when running on the client and
 * goes through DataPortal.Fetch elsewhere. DataPortalFetch forwards to Fetch, which reads stored
 * rows for a positive flow ID and then makes sure each obligatory type has an item flagged as
 * obligatory. Saving runs Update inside a transaction scope, sending removed and changed items as
 * rows of one table to a single batch procedure and then updating each item's state. The flow ID
 * is shared with every item and is carried through serialization.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Services;
using System.Data;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class FlowNumberCollection : BusinessListBase<FlowNumberCollection, FlowNumber>, AvalancheX.Business.ObjectLogging.ILogChange
    {
        #region Properties

        /// <summary>
        /// int.MinValue marks a collection whose flow ID has not been set yet; Fetch overwrites it
        /// with the criteria's ID.
        /// </summary>
        int _idFlow = int.MinValue;
        /// <summary>
        /// Number flow ID or owner ID
        /// </summary>
        public int IDFlow
        {
            get { return _idFlow; }
            internal set
            {
                // Assigning the current value does nothing. A new value is copied to every item so
                // that the items follow the collection's flow ID.
                if (!_idFlow.Equals(value))
                {
                    _idFlow = value;
                    foreach (var fn in this)
                    {
                        fn.IDFlow = _idFlow;
                    }
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// A missing item is created and added only when the number is non-empty, so setting null
        /// or "" for an absent type adds nothing. An existing item always takes the value, even
        /// null or empty.
        /// </summary>
        public void SetNumber(int idFlowNumberType, string number)
        {
            var fn = this.FirstOrDefault(dn => dn.IDFlowNumberType == idFlowNumberType);

            if(fn == null && !string.IsNullOrEmpty(number))
            {
                Add(fn = FlowNumber.Get(_idFlow, idFlowNumberType));
            }

            if(fn != null)
            {
                fn.Number = number;
            }
        }

        #endregion

        #region ILogChange Members
        public AvalancheX.Business.ObjectLogging.LogType LogType => AvalancheX.Business.ObjectLogging.LogType.TrackingList;

        #endregion

        #region Get

        /// <summary>
        /// Returns string.Empty when no item has the type; otherwise returns the item's Number as
        /// stored, which may be null.
        /// </summary>
        public string GetNumber(int idFlowNumberType)
        {
            var retV = string.Empty;
            var fn = this.FirstOrDefault(dn => dn.IDFlowNumberType == idFlowNumberType);

            if (fn != null)
            {
                retV = fn.Number;
            }

            return retV;
        }

        /// <summary>
        /// Asynchronous overload: the fetched collection or the error reaches the caller through
        /// the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<FlowNumberCollection>> callback, int idFlow, int[] obligatoryIDFlowNumberTypeList)
        {
            DataPortal.BeginFetch<FlowNumberCollection>(new Criteria(idFlow, obligatoryIDFlowNumberTypeList), callback);
        }
        public static FlowNumberCollection Get(int idFlow, int[] obligatoryIDFlowNumberTypeList)
        {
            return Get(new Criteria(idFlow, obligatoryIDFlowNumberTypeList));
        }
        private static FlowNumberCollection Get(Criteria criteria)
        {
            // On the client the collection fetches itself in-process; in any other execution
            // location the fetch is handed to DataPortal.Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                FlowNumberCollection fnv = new FlowNumberCollection();
                fnv.Fetch(criteria);
                return fnv;
            }
            else
            {
                return DataPortal.Fetch<FlowNumberCollection>(criteria);
            }
        }


        #endregion

        #region Overrides

        private FlowNumberCollection() { }

        private FlowNumberCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// _idFlow is written here and read back in OnSetState under the same key; without this a
        /// deserialized collection would fall back to int.MinValue.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            info.AddValue(nameof(_idFlow), _idFlow);
        }
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            _idFlow = info.GetValue<int>(nameof(_idFlow));
        }

        /// <summary>
        /// Carries the flow ID and the list of obligatory number types from Get to Fetch.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
            public int IDFlow
            {
                get { return ReadProperty<int>(IDFlowProperty); }
                private set { LoadProperty<int>(IDFlowProperty, value); }
            }
            private static IPropertyInfo<int[]> ObligatoryIDFlowNumberTypeListProperty = RegisterProperty<int[]>(p => p.ObligatoryIDFlowNumberTypeList);
            public int[] ObligatoryIDFlowNumberTypeList
            {
                get { return ReadProperty<int[]>(ObligatoryIDFlowNumberTypeListProperty); }
                private set { LoadProperty<int[]>(ObligatoryIDFlowNumberTypeListProperty, value); }
            }
            public Criteria(int idFlow, int[] obligatoryIDFlowNumberTypeList)
            {
                IDFlow = idFlow;
                ObligatoryIDFlowNumberTypeList = obligatoryIDFlowNumberTypeList;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        #region Fetch
        /// <summary>
        /// A null obligatory list counts as empty. Stored rows are read only for a positive ID; for
        /// zero or a negative ID only obligatory items are created. For example, with obligatory
        /// {1, 3} and a stored type 1 item, that item is flagged and a new type 3 item is added.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            var obligatoryTypeList = criteria.ObligatoryIDFlowNumberTypeList ?? new int[] { };

            _idFlow = criteria.IDFlow;

            if (criteria.IDFlow > 0)
            {
                DataMap map = new DataMap();
                map.Add(nameof(criteria.IDFlow), criteria.IDFlow);

                Fetch("pFlowNumber_Ext_S", map, FlowNumber.Get);
            }

            // A type listed twice finds the item added on its first pass, so no duplicate item is
            // created.
            foreach (int idFlowNumberType in obligatoryTypeList)
            {
                var fn = this.FirstOrDefault(i => i.IDFlowNumberType == idFlowNumberType);

                if (fn == null)
                {
                    Add(fn = FlowNumber.Get(_idFlow, idFlowNumberType));
                }

                fn.IsObligatory = true;
                // Rules are checked after IsObligatory is set so that they see the flag.
                fn.CheckRules();
            }
        }
        #endregion

        internal void Update()
        {
            if (IsDirty == false)
            {
                return;
            }

            const string cTable = "dtObjectCode";
            const string cIDObject = "IDObject";
            const string cIDType = "IDType";
            const string cCode = "Code";

            DataTable dt = new DataTable(cTable);
            dt.Columns.Add(cIDObject, typeof(int));
            dt.Columns.Add(cIDType, typeof(int));
            dt.Columns.Add(cCode, typeof(string));

            // Only removed items that are dirty and not new become rows, with a DBNull code.
            // Removed new items were never stored, so they are skipped.
            var deleted = DeletedList.Where(p => p.IsDirty && p.IsNew == false).ToArray();

            foreach (FlowNumber deletedItem in deleted)
            {
                dt.Rows.Add(deletedItem.IDFlow, deletedItem.IDFlowNumberType, DBNull.Value);
            }

            // Each dirty item still in the list becomes a row carrying its current number.
            var updated = this.Where(p => p.IsDirty).ToArray();

            foreach (FlowNumber updatedItem in updated)
            {
                dt.Rows.Add(updatedItem.IDFlow, updatedItem.IDFlowNumberType, updatedItem.Number);
            }

            // When there are no rows the procedure is not called and DeletedList is left as it is.
            if (dt.Rows.Count > 0)
            {
                var persister = ServiceProvider.GetService<IPersister>();
                DataMap map = new DataMap();
                map.Add("FlowNumberTable", dt);
                
                persister.Execute("pFlowNumber_Batch_IUD", map);

                // Item states change only after Execute returns. If it throws, no item is marked
                // and DeletedList keeps its entries.
                foreach (var deletedItem in deleted)
                {
                    deletedItem.DeleteSelfBatch();
                }

                DeletedList.Clear();

                foreach (var updatedItem in updated)
                {
                    updatedItem.UpdateBatch();
                }

            }
        }

        #region DataPortal

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        protected override void DataPortalUpdate()
        {
            // Complete is reached only when Update returns without throwing; on an error the scope
            // is disposed without it.
            using (var txScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                txScope.Complete();
            }
        }

        #endregion

        #endregion
    }
}
