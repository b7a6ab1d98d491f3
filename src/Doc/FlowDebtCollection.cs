/*
 * Holds the debt records of one flow and creates, loads and saves them as a group. The factory
 * methods run directly when executing on the server and otherwise go through DataPortal, which
 * calls DataPortalCreate or DataPortalFetch and so reaches Create or Fetch here. The class is
 * marked RunLocal for all portal operations. The flow id is kept in a plain field, written and
 * read by OnGetState and OnSetState, and pushed into every child whenever it changes. Saving goes
 * through each child in one batch and, when it comes through DataPortalUpdate, inside a
 * transaction scope.
 */
namespace VELVITO.Library.Doc
{
    using System;
    using System.Data;
    using System.Runtime.Serialization;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Serialization;
    using AvalancheX.Services;
    using AvalancheX.Transport;
    using AvalancheX.Transport.Client;
    using AvalancheX.Validation;

    [Serializable]
    [RunLocal(DataPortalOperation.AllCalls)]
    public sealed class FlowDebtCollection : BusinessListBase<FlowDebtCollection, FlowDebt>
    {
        /// <summary>
        /// int.MinValue stands for a flow id that has not been set yet; Create and Fetch overwrite
        /// it from the criteria.
        /// </summary>
        private int _idFlow = int.MinValue;
        public int IDFlow
        {
            get { return _idFlow; }
            internal set
            {
                // Children are rewritten only when the id actually changes. For example, changing
                // 5 to 7 sets each FlowDebt.IDFlow to 7, while setting 7 again touches nothing.
                if (!_idFlow.Equals(value))
                {
                    _idFlow = value;
                    foreach (var item in this)
                        item.IDFlow = _idFlow;
                }
            }
        }

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
            public int IDFlow
            {
                get { return ReadProperty(IDFlowProperty); }
                private set { LoadProperty(IDFlowProperty, value); }
            }

            public Criteria(int idFlow)
            {
                this.IDFlow = idFlow;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }

        public static FlowDebtCollection New(int idFlow)
        {
            return New(new Criteria(idFlow));
        }

        private static FlowDebtCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new FlowDebtCollection();
                result.Create(criteria);
                return result;
            }
            else
            {
                return DataPortal.Create<FlowDebtCollection>(criteria);
            }
        }

        /// <summary>
        /// The callback overload always goes through DataPortal.BeginFetch, even on the server,
        /// unlike the synchronous Get below.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<FlowDebtCollection>> callback, int idFlow)
        {
            DataPortal.BeginFetch<FlowDebtCollection>(new Criteria(idFlow), callback);
        }

        public static FlowDebtCollection Get(int idFlow)
        {
            return Get(new Criteria(idFlow));
        }

        private static FlowDebtCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new FlowDebtCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<FlowDebtCollection>(criteria);
            }
        }

        private FlowDebtCollection() { }

        private FlowDebtCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idFlow", _idFlow);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // Reads back the value that OnGetState stored under the same key, so the flow id
            // survives serialization together with the list.
            _idFlow = info.GetValue<int>("_idFlow");
        }

        private void Create(Criteria criteria)
        {
            _idFlow = criteria.IDFlow;
        }

        private void Fetch(Criteria criteria)
        {
            _idFlow = criteria.IDFlow;
            // FlowDebt.Get is passed as the item factory, so each row returned by pFlowDebt_S
            // becomes a FlowDebt that is marked old.
            Fetch("pFlowDebt_S", criteria, FlowDebt.Get, -1);
        }

        internal void Update()
        {
            // Each child decides for itself whether to write, so an unchanged item costs only its
            // IsDirty check.
            using (CollectionChangedBatch(false))
            {
                foreach (FlowDebt item in this)
                {
                    item.Update();
                }
            }
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Complete is reached only if every child Update returns without throwing. An
            // exception skips it and leaves the scope uncompleted when it is disposed.
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ctx.Complete();
            }
        }
    }
}
