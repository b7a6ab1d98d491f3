using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Tools;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.Sale
{
    /// <summary>The collection that holds data for OrderOutFlow instances.</summary>
    [Serializable]
    public sealed partial class OrderOutFlowCollection : FlowItemCollection<OrderOutFlowCollection, OrderOutFlow>
    {
        /// <summary>Gets the parent instance</summary>
        public new OrderOut Parent
        {
            get
            {
                return base.Parent as OrderOut;
            }
        }

        /// <summary>Gets the <b>IDStore</b> value</summary>
        internal int IDStore { get; private set; }

        /// <summary>Creates a new default instance of the class <see cref="OrderOutFlow" /> and it's adds it to the collection.</summary>
        /// <param name="idItem">The ID item as <see cref="Core.Int32" />.</param>
        /// <returns>The added instance as <see cref="OrderOutFlow" />.</returns>
        public OrderOutFlow AddNew(int idItem)
        {
            return AddNew(idItem, int.MinValue);
        }

        /// <summary>Creates a new default instance of the class <see cref="OrderOutFlow" /> and it's adds it to the collection.</summary>
        /// <param name="idItem">The ID item as <see cref="Core.Int32" />.</param>
        /// <param name="idStore">The ID store as <see cref="Core.Int32" />.</param>
        /// <returns>The added instance as <see cref="OrderOutFlow" />.</returns>
        public OrderOutFlow AddNew(int idItem, int idStore)
        {
            // When idStore is int.MinValue the order's own store is used. The attribute is passed
            // only for a quick sale, otherwise int.MinValue so no attribute is forced onto the new
            // lines.
            var flows = OrderOutFlowCollection.New(Parent.IDUnitRole, Parent.IDTaxRule, Parent.VATDate, idItem, Parent.IDOwnerBranch,
                idStore == int.MinValue ? Parent.IDStore : idStore, true, Parent.QuickSale ? Parent.IDAttribute : int.MinValue);

            // New may return more than one line for a single item. Each one is added to this
            // collection and priced from the order's price list before the parent is told.
            foreach (var flow in flows)
            {
                base.AddNew(flow);
                SetNewFlowPrice(flow);
            }


            // The parent is notified once with the whole set, after every line has been added and
            // priced.
            Parent.OnFlowAdded(flows);
            // The line whose IDParent is int.MinValue is returned. First throws if New produced no
            // such line, so callers always get the top-level line.
            return flows.First(i => i.IDParent == int.MinValue);
        }

        /// <summary>Sets the <see cref="OrderOutFlow" /> price, depending on parent document properties.</summary>
        /// <param name="flow">The <see cref="OrderOutFlow" /></param>
        private void SetNewFlowPrice(OrderOutFlow flow)
        {
            // Prices come from the order's current price list role, document date, branch, contact
            // partner, ordering type and currency, so changing any of these later does not reprice
            // lines that already exist.
            var order = this.Parent;
            var priceSV = SearchPrice(flow.IDItem, order.IDPriceListValueRole, order.DocDate, order.IDOwnerBranch,
                order.IDContactPartner, order.IDOrderingType, order.IDCurrency);
            // The false argument is passed unchanged to SetPrice for every line created here and
            // in Create.
            SetPrice(flow, order.IDCurrency, false, priceSV);
        }

        /// <summary>Gets the <see cref="decimal" /> value of SummableProfitTotal property of all flows that are suitable.</summary>
        public decimal SummableProfitTotal
        {
            get
            {
                // Lines whose SummableProfitTotal is decimal.MinValue are skipped, because that
                // value marks "no value". Adding it would push the sum far below any real total.
                return this.Where(i => i.SummableProfitTotal != decimal.MinValue).Sum(i => i.SummableProfitTotal);
            }
        }

        /// <summary>Criteria used for creation.</summary>
        [Serializable]
        private new sealed partial class CreateCriteria : FlowItemCollection<OrderOutFlowCollection, OrderOutFlow>.CreateCriteria
        {
            /// <summary>
            /// IDStore and IDAttribute travel with the criteria to the server, so creation there
            /// uses the same store and attribute the caller chose.
            /// </summary>
            private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => ((CreateCriteria)p).IDStore);
            /// <summary>The ID store as <see cref="Core.Int32" />.</summary>
            public int IDStore
            {
                get { return ReadProperty<int>(IDStoreProperty); }
                private set { LoadProperty<int>(IDStoreProperty, value); }
            }

            private static IPropertyInfo<int> IDAttributeProperty = RegisterProperty<int>(p => ((CreateCriteria)p).IDAttribute);
            /// <summary>The ID attribute as <see cref="int" />.</summary>
            public int IDAttribute
            {
                get { return ReadProperty<int>(IDAttributeProperty); }
                private set { LoadProperty<int>(IDAttributeProperty, value); }
            }

            /// <summary>Creates new instance of the class <see cref="CreateCriteria" /></summary>
            /// <param name="idUnitRole">The unit role ID as <see cref="int" />.</param>
            /// <param name="idTaxRule">The tax rule ID as <see cref="int" />.</param>
            /// <param name="vatDate">The VAT date as <see cref="DateTime" />.</param>
            /// <param name="idItemList">The list of item IDs as <see cref="int" /> ARRAY.</param>
            /// <param name="idBranch">The owner branch ID as <see cref="int" />.</param>
            /// <param name="idStore">The ID store as <see cref="Core.Int32" />.</param>
            /// <param name="idAttribute">The ID attribute as <see cref="Core.Int32" />.</param>
            public CreateCriteria(int idUnitRole, int idTaxRule, DateTime vatDate, int[] idItemList, int idBranch, int idStore, int idAttribute)
                : base(idUnitRole, idTaxRule, vatDate, int.MinValue, idItemList, idBranch)
            {
                this.IDStore = idStore;
                this.IDAttribute = idAttribute;
            }

            /// <summary>Creates new instance of the class <see cref="CreateCriteria" /></summary>
            /// <param name="idUnitRole">The unit role ID as <see cref="int" />.</param>
            /// <param name="idTaxRule">The tax rule ID as <see cref="int" />.</param>
            /// <param name="vatDate">The VAT date as <see cref="DateTime" />.</param>
            /// <param name="idItem">The item ID as <see cref="int" />.</param>
            /// <param name="idBranch">The owner branch ID as <see cref="int" />.</param>
            /// <param name="idStore">The ID store as <see cref="Core.Int32" />.</param>
            /// <param name="setAllow">When populate with price is set whether to set Allow property as well </param>
            /// <param name="idAttribute">The ID attribute as <see cref="int" />.</param>
            public CreateCriteria(int idUnitRole, int idTaxRule, DateTime vatDate, int idItem, int idBranch, int idStore,
                bool setAllow = true, int idAttribute = int.MinValue)
                : base(idUnitRole, idTaxRule, vatDate, idItem, idItemList: null, idBranch: idBranch)
            {
                this.IDStore = idStore;
                this.IDAttribute = idAttribute;
            }

            /// <summary>Creates new instance of the class <see cref="CreateCriteria" /></summary>
            /// <param name="info">The serialization info as <see cref="SerializationInfo" /></param>
            /// <param name="context">The streaming context as <see cref="StreamingContext" /></param>
            private CreateCriteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>Searches for existing children of the parent document.</summary>
        /// <param name="idDoc">The parent document id.</param>
        /// <param name="idStore">The id store.</param>
        /// <returns>New instance of <see cref="OrderOutFlowCollection" />.</returns>
        internal static OrderOutFlowCollection New(int idDoc, int idStore)
        {
            return New(new CreateCriteria(idDoc, idStore));
        }

        /// <summary>Creates an instance of the <see cref="OrderOutFlowCollection" /> class.</summary>
        /// <param name="idUnitRole">The unit role ID as <see cref="int" />.</param>
        /// <param name="idTaxRule">The tax rule ID as <see cref="int" />.</param>
        /// <param name="vatDate">The VAT date as <see cref="DateTime" />.</param>
        /// <param name="idItem">The item ID as <see cref="int" />.</param>
        /// <param name="idBranch">The owner branch ID as <see cref="int" />.</param>
        /// <param name="idStore">The ID store as <see cref="Core.Int32" />.</param>
        /// <param name="setAllow">When populate with price is set whether to set Allow property as well </param>
        /// <param name="idAttribute">The ID attribute as <see cref="int" />.</param>
        /// <returns>New instance of <see cref="OrderOutFlowCollection" />.</returns>
        public static OrderOutFlowCollection New(int idUnitRole, int idTaxRule, DateTime vatDate, int idItem, int idBranch, int idStore,
            bool setAllow = true, int idAttribute = int.MinValue)
        {
            return New(new CreateCriteria(idUnitRole, idTaxRule, vatDate, idItem, idBranch, idStore, setAllow, idAttribute));
        }

        /// <summary>Creates an instance of the <see cref="OrderOutFlowCollection" /> class.</summary>
        /// <param name="idUnitRole">The unit role ID as <see cref="int" />.</param>
        /// <param name="idTaxRule">The tax rule ID as <see cref="int" />.</param>
        /// <param name="vatDate">The VAT date as <see cref="DateTime" />.</param>
        /// <param name="idItem">The ID item ARRAY as <see cref="int" />.</param>
        /// <param name="idBranch">The owner branch ID as <see cref="int" />.</param>
        /// <param name="idStore">The ID store as <see cref="Core.Int32" />.</param>
        /// <param name="idAttribute">The ID attribute as <see cref="int" />.</param>

        /// <returns>New instance of <see cref="OrderOutFlowCollection" />.</returns>
        public static OrderOutFlowCollection New(int idUnitRole, int idTaxRule, DateTime vatDate, int[] idItemList, int idBranch, int idStore,
             int idAttribute = int.MinValue)
        {
            return New(new CreateCriteria(idUnitRole, idTaxRule, vatDate, idItemList, idBranch, idStore, idAttribute));
        }

        private static OrderOutFlowCollection New(CreateCriteria criteria)
        {
            // On the server the collection is built in process. Anywhere else the request goes
            // through the data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new OrderOutFlowCollection();
                obj.Create(criteria);
                return obj;
            }
            // The data portal returns a new collection after the round trip, not the caller's
            // instance.
            return DataPortal.Create<OrderOutFlowCollection>(criteria);

        }

        /// <summary>Searches for existing children of the parent document asynchronously.</summary>
        /// <param name="idDoc">The parent document id.</param>
        /// <param name="idStore">The id store.</param>
        /// <returns>New instance of <see cref="OrderOutFlowCollection" />.</returns>
        internal static Task<OrderOutFlowCollection> NewAsync(int idDoc, int idStore)
        {
            return NewAsync(new CreateCriteria(idDoc, idStore));
        }

        /// <summary>Creates new instance of the class <see cref="OrderOutFlowCollection" /> asynchronously.</summary>
        /// <param name="idUnitRole">The unit role ID as <see cref="int" />.</param>
        /// <param name="idTaxRule">The tax rule ID as <see cref="int" />.</param>
        /// <param name="vatDate">The VAT date as <see cref="DateTime" />.</param>
        /// <param name="idItem">The item ID as <see cref="int" />.</param>
        /// <param name="idBranch">The owner branch ID as <see cref="int" />.</param>
        /// <param name="idStore">The ID store as <see cref="Core.Int32" />.</param>
        /// <param name="setAllow">When populate with price is set whether to set Allow property as well </param>
        /// <param name="idAttribute">The ID attribute as <see cref="int" />.</param>
        /// <returns>New instance of <see cref="OrderOutFlowCollection" />.</returns>
        public static Task<OrderOutFlowCollection> NewAsync(int idUnitRole, int idTaxRule, DateTime vatDate, int idItem, int idBranch, int idStore,
           bool setAllow = true, int idAttribute = int.MinValue)
        {
            return NewAsync(new CreateCriteria(idUnitRole, idTaxRule, vatDate, idItem, idBranch, idStore, setAllow, idAttribute));
        }

        /// <summary>Creates new instance of the class <see cref="OrderOutFlowCollection" /> asynchronously.</summary>
        /// <param name="idUnitRole">The unit role ID as <see cref="int" />.</param>
        /// <param name="idTaxRule">The tax rule ID as <see cref="int" />.</param>
        /// <param name="vatDate">The VAT date as <see cref="DateTime" />.</param>
        /// <param name="idItem">The ID item ARRAY as <see cref="int" />.</param>
        /// <param name="idBranch">The owner branch ID as <see cref="int" />.</param>
        /// <param name="idStore">The ID store as <see cref="Core.Int32" />.</param>
        /// <param name="idAttribute">The ID attribute as <see cref="int" />.</param>

        /// <returns>New instance of <see cref="OrderOutFlowCollection" />.</returns>
        public static Task<OrderOutFlowCollection> NewAsync(int idUnitRole, int idTaxRule, DateTime vatDate, int[] idItemList, int idBranch, int idStore,
           int idAttribute = int.MinValue)
        {
            return NewAsync(new CreateCriteria(idUnitRole, idTaxRule, vatDate, idItemList, idBranch, idStore, idAttribute));
        }

        private static Task<OrderOutFlowCollection> NewAsync(CreateCriteria criteria)
        {
            // Unlike the synchronous New, this always goes through the data portal, even on the
            // server.
            return DataPortal.CreateAsync<OrderOutFlowCollection>(criteria);
        }

        /// <summary>Gets the children of the parent document asynchronously.</summary>
        /// <param name="callback">The callback.</param>
        /// <param name="idDoc">The parent document id.</param>
        /// <param name="idStore">The id store.</param>
        public static void Get(EventHandler<DataPortalResult<OrderOutFlowCollection>> callback, int idDoc, int idStore)
        {
            DataPortal.BeginFetch<OrderOutFlowCollection>(new CreateCriteria(idDoc, null, idStore), callback);
        }

        /// <summary>Gets the children of the parent document.</summary>
        /// <param name="idDoc">The parent document id.</param>
        /// <param name="idStore">The id store.</param>
        /// <param name="idFlowList">The list of flow IDs to fet. If null, all children will be loaded.</param>
        /// <returns></returns>
        public static OrderOutFlowCollection Get(int idDoc, int idStore, int[] idFlowList = null)
        {
            // A null or empty idFlowList loads every line of the document. Otherwise only the
            // listed lines are loaded.
            return Get(new CreateCriteria(idDoc, idFlowList, idStore));
        }

        private static OrderOutFlowCollection Get(CreateCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new OrderOutFlowCollection();
                obj.Fetch(criteria);
                return obj;
            }
            return DataPortal.Fetch<OrderOutFlowCollection>(criteria);
        }

        /// <summary>Creates a new instance of <see cref="OrderOutFlowCollection" />.</summary>
        private OrderOutFlowCollection() { /* Required by Avalanche */ }

        /// <summary>Creates a new instance of <see cref="OrderOutFlowCollection" />.</summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private OrderOutFlowCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Required for serialization */ }

        /// <summary>
        /// Create method used by the data portal and DoCreate during On-Create and Create-Child methods respectively
        /// </summary>
        protected sealed override void Create(FlowCollection<OrderOutFlowCollection, OrderOutFlow>.CreateCriteria criteriaBase)
        {
            // The base call creates the lines first. Store data, attribute and price below apply
            // only to lines that already exist.
            base.Create(criteriaBase);

            var criteria = criteriaBase as CreateCriteria;
            IDStore = criteria.IDStore;

            // With no lines there is nothing to enrich, so the stored procedure call is skipped.
            if (Count > 0)
            {
                IPersister persister = ServiceProvider.GetService<IPersister>();
                DataMapping[] mappingLocalDTO = OrderOutFlow.GetFetchInternalMappings();

                // Each distinct item is sent once, together with the store, to fetch its store
                // data for the new lines.
                var p = new DataMap()
                {
                    { "IDItemTable", this.Select(f => f.IDItem).Distinct().ToArray() },
                    { "IDStore", criteria.IDStore },
                };

                foreach (DataMap item in persister.Fetch("pOrderOutItemData_S", mappingLocalDTO, p, -1))
                {
                    int idItem = (int)item["IDItem"];
                    // Only the first line for a given item gets the fetched row. Any other lines
                    // with the same item keep their defaults.
                    this.FirstOrDefault(i => i.IDItem == idItem)?.FetchInternal(item);
                }
            }
            // int.MinValue means no attribute was requested, and then the attribute each line got
            // from the base is kept.
            if (criteria.IDAttribute != int.MinValue)
            {
                foreach (var flow in this)
                {
                    flow.IDAttribute = criteria.IDAttribute;
                }
            }

            // Price info
            var o = Parent;
            // Parent can be null while the collection is being created on its own, for example
            // through the data portal. In that case prices are left unset and are applied later by
            // AddNew.
            if (o != null)
            {
                foreach (var flow in this)
                {
                    PriceSearchValueRole priceSV = SearchPrice(flow.IDItem, o.IDPriceListValueRole, o.DocDate, o.IDOwnerBranch, o.IDContactPartner, o.IDOrderingType, o.IDCurrency);
                    SetPrice(flow, o.IDCurrency, false, priceSV);
                }
            }
        }

        /// <summary>
        /// Fetch method used by the data portal and DoFetch during On-Fetch and Fetch-Child methods respectively
        /// </summary>
        protected sealed override void Fetch(FlowCollection<OrderOutFlowCollection, OrderOutFlow>.CreateCriteria criteriaBase)
        {
            base.Fetch(criteriaBase);

            var criteria = criteriaBase as CreateCriteria;

            DataMap parameters = new DataMap();
            //Set criteria
            if (criteria.IDFlowList != null && criteria.IDFlowList.Count() > 0)
                parameters.Add("IDFlowTable", criteria.IDFlowList);
            else
                parameters.Add("IDDoc", _idDoc);

            // The store and the current language go with both kinds of fetch, so quantities and
            // texts come back for that store and language.
            parameters.Add("IDStore", criteria.IDStore);
            parameters.Add("IDLanguage", LanguageSupport.GetIDLanguage());

            base.Fetch("pOrderOutFlow_S", parameters, OrderOutFlow.Get);
        }

        /// <summary>Updates the object within the collection</summary>
        public override void Update()
        {
            // Deleted lines are removed before the remaining lines are saved. The deleted list is
            // then cleared, so a second Update does not delete them again.
            using (this.CollectionChangedBatch(false))
            {
                foreach (var d in this.DeletedList)
                {
                    d.DeleteSelf();
                }
                base.DeletedList.Clear();
                foreach (var c in this)
                {
                    c.Update();
                }
            }
        }

        /// <summary>Gets the child entry method to replace on collection population.</summary>
        protected override Func<DataMap, OrderOutFlow> GetGetChildMethod()
        {
            return OrderOutFlow.Get;
        }

        /// <summary>Override to initialize children for fetch - i.e. flowtext.. in parallel.</summary>
        internal override void FetchChildren()
        {
            base.FetchChildren();
            if (this.Count > 0)
            {
                // Texts for all lines are loaded in one call and then split per line ID, instead
                // of one call for each line.
                var flowText = FlowTextCollection.Get(this.Select(p => p.ID).ToArray());
                foreach (var p in this)
                {
                    p.FlowTextCollection = flowText.GetForFlow(p.ID);
                }
            }
        }
    }
}
