/*
 * Holds the FlowPrice children of one flow, or of several flows when fetched with an array of flow
 * ids, and looks them up by FlowPriceCode through a dictionary built on first use. The factory
 * methods wrap the ids in a Criteria and either run Create or Fetch directly on the server or go
 * through DataPortal, which comes back to DataPortalCreate or DataPortalFetch. Fetch picks one of
 * two stored procedures depending on whether an id array was supplied. OnAmountChanged
 * recalculates the discount rates from the "PriceUnit" price, and the DiscountPriceTotal
 * properties sum the items whose code starts with that prefix. Saving runs Update inside a
 * transaction, deleting removed children before updating the remaining ones.
 */
namespace VELVITO.Library.Doc {
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Collections.Generic;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.ObjectLogging;
    using AvalancheX.Data;
    using AvalancheX.Services;
    using AvalancheX.Transport;
    using AvalancheX.Transport.Client;
    using System.Runtime.Serialization;
    using AvalancheX.Serialization;
    using AvalancheX.Business.FieldManager;

    [Serializable]
    [RunLocal(DataPortalOperation.Create)]
    public sealed class FlowPriceCollection : BusinessListBase<FlowPriceCollection, FlowPrice>, ILogChange {

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="FlowPriceCollection"/> class from being created.
        /// </summary>
        private FlowPriceCollection() { }

        /// <summary>
        /// Used when the collection is deserialized; base restores the list, and OnSetState then
        /// restores the flow id.
        /// </summary>
        private FlowPriceCollection(SerializationInfo info, StreamingContext context) :
            base(info, context) { }

        #endregion

        #region Serialization

        /// <summary>
        /// Method to assign additional values 
        /// onto the SerializationInfo.
        /// </summary>
        /// <param name="info">SerializationInfo object</param>
        protected override void OnGetState(SerializationInfo info) {
            // The base state is written first, then the flow id, so it survives transport; the
            // code dictionary is not written and is rebuilt from the items on first access.
            base.OnGetState(info);
            info.AddValue("_idFlow", _idFlow);
        }

        /// <summary>
        /// Method to assign values from the 
        /// SerializationInfo.
        /// </summary>
        /// <param name="info">SerializationInfo object</param>
        protected override void OnSetState(SerializationInfo info) {
            base.OnSetState(info);
            // Reads back the value stored under the same key in OnGetState, so the two keys must
            // stay identical.
            _idFlow = info.GetValue<int>("_idFlow");
        }

        #endregion

        #region Constants, Fields, Properties

        /// <summary>
        /// int.MinValue marks that no flow id has been set; a batch fetch by id array leaves it at
        /// this value.
        /// </summary>
        private int _idFlow = int.MinValue;

        /// <summary>
        /// Not serialized, so after transport it is null and FlowPriceDictionary rebuilds it from
        /// the current items.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, FlowPrice> _flowPriceDictionary;

        /// <summary>
        /// Called when the amount changes, recalculates the discount rates of the discount prices.
        /// </summary>
        /// <param name="amount">amount that the flow is for</param>
        /// <param name="idVATCalcType">vat calc type that is currently being used</param>
        internal void OnAmountChanged(decimal amount, int idVATCalcType) {
            // if there is a price unit, there must be prices.
            if (FlowPriceExists("PriceUnit")) {
                // Safe to use the indexer here because FlowPriceExists just confirmed the key;
                // otherwise it would throw.
                FlowPrice priceUnit = this["PriceUnit"];

                // Each discount's rate is its value as a percentage of unit price times amount: a
                // discount of 5 on a unit price of 10 with amount 2 gives 5 / (10 * 2) * 100 = 25.
                foreach (FlowPrice flowPriceDiscount in this.Where(p => p.IsDiscount)) {
                    // Type 10 computes from values excluding VAT, type 20 from values including
                    // VAT; any other type leaves the discount rates untouched.
                    switch (idVATCalcType) {
                        case 10:
                            // Zero guard stops decimal division by zero; with no unit price or no
                            // amount the rate is set to 0 instead.
                            if (priceUnit.ValueExclVAT != 0 && amount != 0) {
                                flowPriceDiscount.DiscountRateInternal =
                                    (flowPriceDiscount.ValueExclVATInternal / (priceUnit.ValueExclVAT * amount)) * 100;
                            }
                            else {
                                flowPriceDiscount.DiscountRateInternal = 0;
                            }
                            break;

                        case 20:
                            // Same calculation and zero guard as case 10, but on the values
                            // including VAT.
                            if (priceUnit.ValueInclVAT != 0 && amount != 0) {
                                flowPriceDiscount.DiscountRateInternal =
                                    (flowPriceDiscount.ValueInclVATInternal / (priceUnit.ValueInclVAT * amount)) * 100;
                            }
                            else {
                                flowPriceDiscount.DiscountRateInternal = 0;
                            }
                            break;
                    }
                }
            }
        }

        public int IDFlow {
            get { return _idFlow; }
            internal set {
                // Only a real change is propagated, and then every child gets the new id so the
                // children stay tied to this flow.
                if (!_idFlow.Equals(value)) {
                    _idFlow = value;

                    foreach (FlowPrice child in this) {
                        child.IDFlow = _idFlow;
                    }
                }
            }
        }

        /// <summary>
        /// Built once from the items present at first access; Dictionary.Add throws if two items
        /// share a FlowPriceCode. Nothing in this class adds to it afterwards, while
        /// RemoveFlowPrice removes from both the list and the dictionary.
        /// </summary>
        public Dictionary<string, FlowPrice> FlowPriceDictionary {
            get {
                if (_flowPriceDictionary == null) {
                    _flowPriceDictionary = new Dictionary<string, FlowPrice>();

                    foreach (FlowPrice item in this) {
                        _flowPriceDictionary.Add(item.FlowPriceCode, item);
                    }
                }

                return _flowPriceDictionary;
            }
        }

        public decimal DiscountPriceTotalInclVAT {
            get {
                decimal result = 0;

                foreach (FlowPrice flowPriceItem in this) {
                    // Prefix match, so every code beginning with "DiscountPriceTotal" is summed;
                    // with none the result is 0.
                    if (flowPriceItem.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                        result = result + flowPriceItem.ValueInclVAT;
                }

                return result;
            }
        }

        public decimal DiscountPriceTotalExclVAT {
            get {
                decimal result = 0;

                foreach (FlowPrice flowPriceItem in this) {
                    // Same prefix rule as DiscountPriceTotalInclVAT, summing values excluding VAT.
                    if (flowPriceItem.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                        result = result + flowPriceItem.ValueExclVAT;
                }

                return result;
            }
        }

        public decimal DiscountPriceTotalRateTotal {
            get {
                decimal result = 0;

                foreach (FlowPrice flowPriceItem in this) {
                    // Adds up the discount rates of every item whose code has the prefix.
                    if (flowPriceItem.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                        result = result + flowPriceItem.DiscountRate;
                }

                return result;
            }
        }

        public decimal DiscountPriceTotalExclVATPerMUTotal {
            get {
                decimal result = 0;

                foreach (FlowPrice flowPriceItem in this) {
                    // Adds up the per-unit values excluding VAT of the prefixed items.
                    if (flowPriceItem.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                        result = result + flowPriceItem.ValueExclVATPerMU;
                }

                return result;
            }
        }

        public decimal DiscountPriceTotalInclVATPerMUTotal {
            get {
                decimal result = 0;

                foreach (FlowPrice flowPriceItem in this) {
                    // Adds up the per-unit values including VAT of the prefixed items.
                    if (flowPriceItem.FlowPriceCode.StartsWith("DiscountPriceTotal"))
                        result = result + flowPriceItem.ValueInclVATPerMU;
                }

                return result;
            }
        }

        public LogType LogType {
            // Groups change logging for this collection under the Doc category.
            get { return LogType.Doc; }
        }

        /// <summary>
        /// Check to see if the flow price exists.
        /// </summary>
        /// <param name="code">the flow price code to check.</param>
        /// <returns>true if it exists, otherwise false.</returns>
        public bool FlowPriceExists(string code) {
            // Goes through FlowPriceDictionary, so the first call builds the lookup; keys use the
            // default ordinal, case-sensitive comparison.
            return FlowPriceDictionary.ContainsKey(code);
        }

        /// <summary>
        /// Special Indexer, gets a custom flow price item
        /// so you don't have to get your hands dirty using LINQ all over the place.
        /// </summary>
        /// <param name="code">Type of Flow Price you want.</param>
        /// <returns></returns>
        public FlowPrice this[string code] {
            get {
                if (FlowPriceDictionary.ContainsKey(code)) {
                    return FlowPriceDictionary[code];
                }
                else {
                    // A missing code throws rather than returning null, so callers check with
                    // FlowPriceExists first.
                    throw new ArgumentOutOfRangeException("code");
                }
            }
        }

        /// <summary>
        /// Removes the flow price from the collection and from the dictionary.
        /// </summary>
        /// <param name="code">The flow price code that you are Removing.</param>
        public void RemoveFlowPrice(string code) {
            if (FlowPriceDictionary.ContainsKey(code)) {
                // Removes the item from the list first, then the dictionary entry, so the lookup
                // does not keep pointing at a removed item.
                Remove(FlowPriceDictionary[code]);
                FlowPriceDictionary.Remove(code);
            }
        }

        public FlowPrice AddNew(string code, int idPriceListValueDetail = int.MinValue,
            decimal valueInclVAT = decimal.MinValue, decimal valueExclVAT = decimal.MinValue, decimal listPrice = decimal.MinValue) {

            // Building and adding the new price is delegated to the registered IDocBizService; the
            // MinValue defaults are passed through unchanged for the unset arguments.
            var docBizService = ServiceProvider.GetService<IDocBizService>();

            return docBizService.FlowPriceAddNew(this, code, idPriceListValueDetail, valueInclVAT,
                valueExclVAT, listPrice);
        }

        public FlowPriceCollection GetForFlow(int idFlow) {            
            // Makes a fresh collection carrying idFlow through New, which may go through
            // DataPortal, then adds the items of this collection whose IDFlow matches.
            var list = New(idFlow);

            foreach (FlowPrice flowPrice in this.Where(p => p.IDFlow == idFlow)) {
                list.Add(flowPrice);
            }

            return list;
        }

        #endregion

        #region Factory Methods

        public static FlowPriceCollection New(int idFlow) {
            // Creating only records the flow id; the collection starts with no items.
            return New(new Criteria(idFlow));
        }

        // synchronous

        /// <summary>
        /// Create FlowPriceCollection, Synchronous Local or Client Version.
        /// </summary>
        /// <returns>FlowPriceCollection</returns>
        private static FlowPriceCollection New(Criteria criteria) {
            // On the server the object is built and created in place; elsewhere DataPortal.Create
            // does it and ends in DataPortalCreate.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                var obj = new FlowPriceCollection();
                obj.Create(criteria);
                return obj;
            }
            return DataPortal.Create<FlowPriceCollection>(criteria);
        }

        // asynchronous

        /// <summary>
        /// Get FlowPriceCollectionList, Asynchronous Local or Client Version.
        /// </summary>
        /// <param name="callback">The completed handler method.</param>
        public static void Get(EventHandler<DataPortalResult<FlowPriceCollection>> callback, int idFlow) {
            // Returns at once; the fetched collection or error is delivered to callback.
            DataPortal.BeginFetch<FlowPriceCollection>(new Criteria(idFlow), callback);
        }

        // synchronous

        /// <summary>
        /// Get FlowPriceCollection, Synchronous Local or Client Version.
        /// </summary>
        /// <returns>FlowPriceCollection</returns>
        public static FlowPriceCollection Get(int idFlow) {
            return Get(new Criteria(idFlow));
        }

        /// <summary>
        /// Get FlowPriceCollection, Synchronous Local or Client Version.
        /// </summary>
        /// <param name="idFlowTable">An array of the id flows that will be used to
        /// fetch the data with.</param>
        /// <returns>FlowPriceCollection</returns>
        public static FlowPriceCollection Get(int[] idFlowTable) {
            // The array criteria makes Fetch use the batch stored procedure and leaves IDFlow
            // unset on the collection.
            return Get(new Criteria(idFlowTable));
        }

        private static FlowPriceCollection Get(Criteria criteria) {
            // Same server-or-portal split as New, using Fetch instead of Create.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                var obj = new FlowPriceCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
                return DataPortal.Fetch<FlowPriceCollection>(criteria);
        }

        #endregion

        #region Data Access

        private void Create(Criteria criteria) {
            // Create only stores the id; nothing is read from the database.
            _idFlow = criteria.IDFlow;
        }

        /// <summary>
        /// Load FlowPriceCollectionList with the supplied Criteria
        /// </summary>
        /// <param name="criteria">Search Criteria</param>
        private void Fetch(Criteria criteria) {
            DataMap map = new DataMap();

            string storedProc = string.Empty;

            // IDFlowTable is null when the Criteria came from the single-id constructor, so Get(5)
            // calls "pFlowPrice_S" with IDFlow 5, while Get(new[] {5, 6}) calls
            // "pFlowPrice_Batch_S" with the array.
            if (criteria.IDFlowTable == null) {
                storedProc = "pFlowPrice_S";
                _idFlow = criteria.IDFlow;
                map.Add("IDFlow", _idFlow);
            } else {
                storedProc = "pFlowPrice_Batch_S";
                map.Add("IDFlowTable", criteria.IDFlowTable);
            }

            // The base Fetch runs the procedure with the mapped parameters and uses FlowPrice.Get
            // to turn each row into a child.
            Fetch(storedProc, map, FlowPrice.Get);            
        }

        #region Update

        /// <summary>
        /// Updates the top-level or parent object.
        /// </summary>
        protected override void DataPortalUpdate() {
            // Complete is reached only when Update returns without throwing, so a failed child
            // update does not complete the transaction.
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create()) {
                Update();
                ctx.Complete();
            }
        }

        /// <summary>
        /// Updates the child objects, and all the objects below it.
        /// </summary>
        internal void Update() {
            // Both loops run inside the scope returned by CollectionChangedBatch, which is
            // disposed when they finish or when one throws.
            using (CollectionChangedBatch()) {
                // Removed children are deleted before the remaining ones are saved.
                foreach (FlowPrice flowPrice in base.DeletedList) {
                    flowPrice.DeleteSelf();
                }

                // Clearing after the deletes keeps the next save from deleting the same children
                // again.
                base.DeletedList.Clear();

                foreach (FlowPrice flowPrice in this) {
                    // Each child decides from its own state whether anything needs writing.
                    flowPrice.Update();
                }
            }
        }

        protected override void DataPortalCreate(object criteria) {
            // DataPortal hands back the Criteria built by New, so the cast always matches for
            // calls from this class.
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria) {
            // Same cast as DataPortalCreate, for Criteria built by the Get overloads.
            Fetch((Criteria)criteria);
        }

        #endregion

        #endregion

        #region Criteria Class

        /// <summary>
        /// Carries either one flow id or an array of them; each constructor loads only its own
        /// property, and Fetch tells them apart by IDFlowTable being null.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria> {

            #region Constructors

            public Criteria(int idFlow) {
                IDFlow = idFlow;
            }

            public Criteria(int[] idFlowTable) {
                IDFlowTable = idFlowTable;
            }

            private Criteria(SerializationInfo info, StreamingContext context) :
                base(info, context) {
            }

            #endregion

            #region Constants, Fields, Properties

            private static IPropertyInfo<int> IDFlowProperty =
                RegisterProperty<int>(p => p.IDFlow);

            private static IPropertyInfo<int[]> IDFlowTableProperty =
                RegisterProperty<int[]>(p => p.IDFlowTable);

            public int[] IDFlowTable {
                get { return ReadProperty(IDFlowTableProperty); }
                private set { LoadProperty(IDFlowTableProperty, value); }
            }

            public int IDFlow {
                get { return ReadProperty(IDFlowProperty); }
                private set { LoadProperty(IDFlowProperty, value); }
            }

            #endregion

        }

        #endregion

    }
}
