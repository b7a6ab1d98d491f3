/*
 * Holds the value entries of one B2B task and loads and saves them as a group. The public
 * factories New and Get wrap the task id in a Criteria. On the server they build the list and call
 * Create or Fetch directly. Elsewhere they go through DataPortal, whose Create and Fetch overrides
 * cast the criteria back and call the same private methods. Items are addressed by a value-type
 * code, which is turned into a numeric id through the B2BValueTypeX dial. Saving runs Update
 * inside a transaction scope opened by DataPortalUpdate.
 */
namespace VELVITO.Library.B2B
{
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Components;
    using AvalancheX.Data;
    using AvalancheX.Serialization;
    using AvalancheX.Services;
    using AvalancheX.Transport;
    using AvalancheX.Transport.Client;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [Serializable, RunLocal(DataPortalOperation.None)]
    public sealed class B2BTaskValueCollection : BusinessListBase<B2BTaskValueCollection, B2BTaskValue>
    {
        #region Properties

        /// <summary>
        /// Starts as int.MinValue until Create or Fetch copies the task id from the criteria.
        /// AddNew passes its current value to each new item.
        /// </summary>
        private int _idB2BTask = int.MinValue;

        public int IDB2BTask
        {
            get { return _idB2BTask; }
            // Only a changed value is stored. The new id is then pushed to every item already in
            // the list, and later AddNew calls pick it up as well, so all items stay tied to the
            // collection's task.
            internal set
            {
                if (!_idB2BTask.Equals(value))
                {
                    _idB2BTask = value;
                    foreach (var listItem in this)
                    {
                        listItem.IDB2BTask = _idB2BTask;
                    }
                }
            }
        }

        #endregion

        #region Construction

        private B2BTaskValueCollection()
        { }

        #endregion

        #region AddNew

        public B2BTaskValue AddNew()
        {
            var new_b2BTaskValue = B2BTaskValue.New(_idB2BTask);
            this.Add(new_b2BTaskValue);

            return new_b2BTaskValue;
        }

        /// <summary>
        /// Resolves the code to its numeric id through the dial's Code entry, then sets the id and
        /// the value on a newly added item. It does not look for an existing item of the same type,
        /// so calling it twice with one code yields two entries, unlike AddOrUpdate.
        /// </summary>
        public B2BTaskValue AddNew(string b2bValueType, string value)
        {
            var newItem = AddNew();

            newItem.IDB2BValueType = (int)ToolSupport.GetDial("B2BValueTypeX").GetEntry("Code", b2bValueType).Value;
            newItem.Value = value;

            return newItem;
        }

        /// <summary>
        /// Resolves the type id the same way as AddNew. It then changes the first item with that
        /// id, or adds one when none exists. If the list already holds duplicates, only the first
        /// of them gets the new value.
        /// </summary>
        public void AddOrUpdate(string b2bValueType, string value)
        {
            var idB2BValueType = (int)ToolSupport.GetDial("B2BValueTypeX").GetEntry("Code", b2bValueType).Value;

            var existingItem = this.FirstOrDefault(i => i.IDB2BValueType == idB2BValueType);

            if (existingItem == null)
            {
                existingItem = AddNew();
                existingItem.IDB2BValueType = idB2BValueType;
            }

            existingItem.Value = value;

        }

        #endregion

        #region Indexer

        /// <summary>
        /// Returns the first item whose type id matches the resolved code, or null when no item
        /// matches.
        /// </summary>
        public B2BTaskValue this[string b2bValueType]
        {
            get
            {
                var idB2BValueType = (int)ToolSupport.GetDial("B2BValueTypeX").GetEntry("Code", b2bValueType).Value;

                return this.FirstOrDefault(i => i.IDB2BValueType == idB2BValueType);
            }
        }

        #endregion

        #region Factory Methods


        public static B2BTaskValueCollection New(int idB2BTask)
        {
            var criteria = new Criteria(idB2BTask);

            return B2BTaskValueCollection.New(criteria);
        }

        /// <summary>
        /// Both branches end in Create. The DataPortal path reaches it through DataPortalCreate,
        /// which casts the criteria back to this Criteria type.
        /// </summary>
        private static B2BTaskValueCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var listObj = new B2BTaskValueCollection();

                listObj.Create(criteria);

                return listObj;
            }

            return DataPortal.Create<B2BTaskValueCollection>(criteria);
        }

        #endregion

        #region Fetch

        public static B2BTaskValueCollection Get(int idB2BTask)
        {
            var criteria = new Criteria(idB2BTask);

            return B2BTaskValueCollection.Get(criteria);
        }

        /// <summary>
        /// Mirrors New: on the server it fetches in-process, otherwise it goes through
        /// DataPortal.Fetch and then DataPortalFetch.
        /// </summary>
        private static B2BTaskValueCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var listObj = new B2BTaskValueCollection();

                listObj.Fetch(criteria);

                return listObj;
            }

            return DataPortal.Fetch<B2BTaskValueCollection>(criteria);
        }


        #endregion

        #region Serialization

        private B2BTaskValueCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            info.AddValue("_idB2BTask", _idB2BTask);
        }

        /// <summary>
        /// The id is read only when the stored state contains it. State without it leaves
        /// _idB2BTask at its initial int.MinValue.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            var names = info.GetNameSet();

            if (names.Contains("_idB2BTask")) _idB2BTask = info.GetValue<int>("_idB2BTask");
        }

        #endregion

        #region DataPortal Criteria

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties

            private static IPropertyInfo<int> IDB2BTaskProperty = RegisterProperty<int>(p => p.IDB2BTask);
            public int IDB2BTask
            {
                get { return ReadProperty<int>(IDB2BTaskProperty); }
                private set { LoadProperty<int>(IDB2BTaskProperty, value); }
            }

            #endregion

            #region Construction

            public Criteria(int idB2BTask)
            {
                this.IDB2BTask = idB2BTask;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }

            #endregion
        }

        #endregion

        #region Data Access

        /// <summary>
        /// A new list loads no rows and only records the task id.
        /// </summary>
        private void Create(Criteria criteria)
        {
            _idB2BTask = criteria.IDB2BTask;
        }

        /// <summary>
        /// The id is set before the rows are read. That way it is already in place while each row
        /// of the pB2BTaskValue_S result is turned into an item by B2BTaskValue.Get.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            _idB2BTask = criteria.IDB2BTask;

            this.Fetch("pB2BTaskValue_S", criteria, B2BTaskValue.Get);
        }

        /// <summary>
        /// Deleted items are removed from storage first. DeletedList is then cleared so a later
        /// Update does not delete them again. Only after that do the remaining items save
        /// themselves.
        /// </summary>
        internal void Update()
        {
            using (this.CollectionChangedBatch(false))
            {
                foreach (var deletedItem in this.DeletedList)
                {
                    deletedItem.DeleteSelf();
                }

                this.DeletedList.Clear();

                foreach (var item in this)
                {
                    item.Update();
                }
            }
        }

        #endregion

        #region DataPortal Overrides

        protected override void DataPortalCreate(object criteria)
        {
            this.Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            this.Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Complete runs only if Update returns normally. An exception from any delete or item
        /// update therefore leaves the scope without Complete when it is disposed.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            var transactionScopeFactory = ServiceProvider.GetService<ITransactionScopeFactory>();

            using (var transactionScope = transactionScopeFactory.Create())
            {
                this.Update();

                transactionScope.Complete();
            }
        }

        #endregion
    }
}
