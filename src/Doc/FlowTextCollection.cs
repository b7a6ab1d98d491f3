/*
 * Holds the text entries of one flow, or of several flows at once, each keyed by a text-type id,
 * and saves them together. The factory methods build a Criteria and then either run Create or
 * Fetch in place when already on the server, or hand the criteria to DataPortal, whose overrides
 * at the end call the same Create and Fetch. Fetch picks a single-flow or a batch procedure
 * depending on which Criteria constructor was used. SetText and GetText read and write entries by
 * text type, GetForFlow splits a batch result per flow, and Update sends every changed and removed
 * entry in one table-valued call inside the transaction opened by DataPortalUpdate.
 */
namespace VELVITO.Library.Doc
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Runtime.Serialization;

    using AvalancheX;
    using AvalancheX.Data;
    using AvalancheX.Services;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Serialization;
    using AvalancheX.Transport;
    using AvalancheX.Transport.Client;

    using BRATEREX.Library.Properties;
    using AvalancheX.Business.ObjectLogging;

    [Serializable]
    [RunLocal]
    public sealed class FlowTextCollection : BusinessListBase<FlowTextCollection, FlowText>, ILogChange
    {
        #region Factory Methods

        public static FlowTextCollection New(int idFlow)
        {
            Criteria criteria = new Criteria(idFlow);

            return New(criteria);
        }

        /// <summary>
        /// On the server the object is built and Create is called directly; elsewhere the criteria
        /// go to DataPortal.Create, and the DataPortalCreate override below casts them back and
        /// runs the same Create.
        /// </summary>
        private static FlowTextCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var newObj = new FlowTextCollection();
                newObj.Create(criteria);
                return newObj;
            }

            return DataPortal.Create<FlowTextCollection>(criteria);
        }

        /// <summary>
        /// Unlike the synchronous Get, this always goes through DataPortal.BeginFetch, also on the
        /// server, and hands the outcome to callback instead of returning it.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<FlowTextCollection>> callback, int idFlow)
        {
            Criteria criteria = new Criteria(idFlow);

            DataPortal.BeginFetch<FlowTextCollection>(criteria, callback);
        }

        public static FlowTextCollection Get(int idFlow)
        {
            Criteria criteria = new Criteria(idFlow);

            return Get(criteria);
        }

        /// <summary>
        /// Loads the texts of several flows in one call. The result's IDFlow stays int.MinValue
        /// because Fetch sets it only on the single-flow branch, so GetForFlow is the way to get a
        /// per-flow collection.
        /// </summary>
        public static FlowTextCollection Get(int[] idFlowTable)
        {
            Criteria criteria = new Criteria(idFlowTable);

            return Get(criteria);
        }

        private static FlowTextCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var newObj = new FlowTextCollection();
                newObj.Fetch(criteria);
                return newObj;
            }

            return DataPortal.Fetch<FlowTextCollection>(criteria);
        }

        /// <summary>
        /// Always goes through DataPortal.FetchAsync, without the server shortcut that Get takes.
        /// </summary>
        public static Task<FlowTextCollection> GetAsync(int idFlow)
        {
            Criteria criteria = new Criteria(idFlow);

            return DataPortal.FetchAsync<FlowTextCollection>(criteria);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Stays int.MinValue until Create or a single-flow Fetch stores a real id. SetText passes
        /// this value to every text it creates.
        /// </summary>
        private int _idFlow = int.MinValue;
        public int IDFlow
        { 
            get
            {
                return _idFlow;
            }
            // Assigning the current value does nothing. A new value is copied onto every text
            // already in the collection, so the entries keep pointing at this flow.
            internal set
            {
                if (!_idFlow.Equals(value))
                {
                    _idFlow = value;
                    foreach (FlowText ft in this)
                        ft.IDFlow = _idFlow;
                }
            }
        }

        public LogType LogType
        {
            get { return LogType.Collection; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the first text of the given type and creates one only when none exists and text
        /// is non-empty. For example, SetText(3, "") on a collection without type 3 adds nothing,
        /// while SetText(3, "a") adds FlowText.Get(_idFlow, 3) and sets its text. On an existing
        /// entry, an empty or null text is assigned as is and the entry stays in the list.
        /// </summary>
        public void SetText(int idTextType, string text)
        {
            var ft = this.FirstOrDefault(dn => dn.IDTextType == idTextType);

            if (ft == null && !string.IsNullOrEmpty(text))
                this.Add(ft = FlowText.Get(_idFlow, idTextType));

            if (ft != null)
                ft.Text = text;
        }

        /// <summary>
        /// Returns string.Empty when no entry has this text type, so a missing entry looks the same
        /// as one with an empty text. Otherwise the Text of the first match is returned.
        /// </summary>
        public string GetText(int idTextType)
        {
            string txt = string.Empty;

            var ft = this.FirstOrDefault(dn => dn.IDTextType == idTextType);

            if (ft != null)
                txt = ft.Text;

            return txt;
        }

        /// <summary>
        /// Builds a new collection for idFlow through New, which uses DataPortal.Create when not on
        /// the server. It then adds each entry of this collection whose IDFlow matches. With no
        /// match, the result is empty but still carries idFlow.
        /// </summary>
        public FlowTextCollection GetForFlow(int idFlow)
        {
            var list = FlowTextCollection.New(idFlow);

            // The adds run inside the CollectionChangedBatch(false) scope, which the using block
            // closes after the last item.
            using (list.CollectionChangedBatch(false))
            {
                foreach (var item in this.Where(p => p.IDFlow == idFlow))
                {
                    list.Add(item);
                }
            }

            return list;
        }

        #endregion

        private FlowTextCollection() 
        { /* Require use of factory methods */ }

        private FlowTextCollection(
            SerializationInfo info, StreamingContext context)
          : base(info, context) 
        { /* Required for serialization */ }

        /// <summary>
        /// _idFlow is a plain field, not a registered property, so it is written here by hand. The
        /// key must match the one OnSetState reads.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            info.AddValue("_idFlow", _idFlow);
        }

        /// <summary>
        /// Restores _idFlow after the base state, so the collection keeps its flow id after a
        /// serialization round trip.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            _idFlow = info.GetValue<int>("_idFlow");
        }

        /// <summary>
        /// A new collection starts with no entries; only the flow id is taken from the criteria.
        /// </summary>
        private void Create(Criteria criteria)
        {
            _idFlow = criteria.IDFlow;             
        }

        /// <summary>
        /// The procedure is chosen by which Criteria constructor was used: a null IDFlowTable means
        /// a single flow.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            var args = new DataMap();
            string proc = string.Empty;

            if (criteria.IDFlowTable == null)
            {
                proc = "pFlowText_Ext_S";
                _idFlow = criteria.IDFlow;
                args.Add(SimpleDataMapping.Obj("IDFlow", _idFlow));
            }
            else
            {
                // This branch leaves _idFlow unchanged, so the loaded entries may belong to
                // different flows.
                proc = "pFlowText_Batch_S";
                args.Add(SimpleDataMapping.Obj("IDFlowTable", criteria.IDFlowTable));
            }

            // FlowText.Get is handed to this Fetch overload as the factory for each returned row.
            Fetch(proc, args, FlowText.Get, -1);
        }

        /// <summary>
        /// Sends every removed and dirty text in one table-valued call and then lets each item mark
        /// itself saved. The column order IDObject, IDType, Text must match the rows added below.
        /// </summary>
        internal void Update()
        {
            // A clean collection returns at once, without building the table.
            if (!IsDirty) return;

            DataTable dt = new DataTable("dtObjectText");
            dt.Columns.Add("IDObject", typeof(int));
            dt.Columns.Add("IDType", typeof(int));
            dt.Columns.Add("Text", typeof(string));

            // A removed text that was stored goes as a row with a null text, which deletes it.
            FlowText[] deleted = DeletedList.Where(p => p.IsDirty && !p.IsNew).ToArray();
            foreach (var t in deleted)
            {
                dt.Rows.Add(t.IDFlow, t.IDTextType, DBNull.Value);
            }

            // Every dirty entry still in the list follows the deletion rows and carries its
            // present Text.
            FlowText[] tarr = this.Where(p => p.IsDirty).ToArray();
            foreach (var t in tarr)
            {
                dt.Rows.Add(t.IDFlow, t.IDTextType, t.Text);
            }

            // The collection can be dirty while no row is to be sent, for example when only
            // unsaved texts were removed. In that case no call is made.
            if (dt.Rows.Count > 0)
            {
                // Items are marked only after Execute returns. If it throws, DeletedList and the
                // dirty flags stay as they were, so a later Update sends the same rows again.
                var db = ServiceProvider.GetService<IPersister>();
                var data = new DataMap(1);
                data.Add((DataMapping)"FlowTextTable", dt);
                db.Execute("pFlowText_Batch_IUD", data, -1, true);
                // Removed entries get MarkNew, and DeletedList is emptied so the next Update does
                // not send their deletion rows again.
                foreach (var t in deleted)
                    t.MarkNew();
                DeletedList.Clear();
                // Each sent entry then runs UpdateBatch; no further database call is made here.
                foreach (var t in tarr)
                    t.UpdateBatch();
            }
        }

        #region Overrides

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Update runs inside a transaction scope. Complete is reached only when Update returns
        /// normally, so an exception leaves the scope without completing it.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                ts.Complete();
            }
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Carries either one flow id or an array of flow ids; each constructor sets only its own
        /// property.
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

            private static IPropertyInfo<int[]> IDFlowTableProperty = RegisterProperty<int[]>(p => p.IDFlowTable);
            public int[] IDFlowTable
            {
                get { return ReadProperty<int[]>(IDFlowTableProperty); }
                private set { LoadProperty<int[]>(IDFlowTableProperty, value); }
            }

            public Criteria(int idFlow)
            {
                IDFlow = idFlow;
            }

            /// <summary>
            /// A null array leaves IDFlowTable null, so Fetch takes the single-flow branch with an
            /// IDFlow that was never loaded.
            /// </summary>
            public Criteria(int[] idFlowTable)
            {
                IDFlowTable = idFlowTable;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { /* Required for serialization */ }
        } 

        #endregion
    }
}
