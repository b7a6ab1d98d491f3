/*
 * Holds the ItemNet children of one item, identified by an integer id, and loads them through the
 * data portal. The public Get and GetAsync overloads wrap the id and a read-only flag in a private
 * Criteria object. The server-side path or DataPortalFetch then calls Fetch, which runs the
 * "pItemNet_S" procedure with the id and passes ItemNet.Get as the factory for each child row,
 * then applies the flag. Changing IDItem pushes the new id to every child, and saving calls Update
 * on each child inside one transaction scope.
 */
using System;
using System.Data;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemNetCollection : BusinessListBase<ItemNetCollection, ItemNet>
    {
        /// <summary>
        /// Stays at Int32.MinValue until a fetch or the IDItem setter assigns an id.
        /// </summary>
        private int _idItem = Int32.MinValue;

        public Int32 IDItem
        {
            get { return _idItem; }
            internal set
            {
                // Only a changed value is copied down to the children, so assigning the same id
                // again touches none of them.
                if (!_idItem.Equals(value))
                {
                    _idItem = value;

                    foreach (ItemNet child in this)
                    {
                        child.IDItem = _idItem;
                    }
                }
            }
        }

        /// <summary>
        /// The result or error reaches the caller through the handler once BeginFetch completes,
        /// not as a return value.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemNetCollection>> callback, Int32 idItem, Boolean isReadOnly)
        {
            var criteria = new ItemNetCollection.Criteria(idItem, isReadOnly);

            DataPortal.BeginFetch<ItemNetCollection>(criteria, callback);
        }

        public static ItemNetCollection Get(Int32 idItem, Boolean isReadOnly)
        {
            var criteria = new ItemNetCollection.Criteria(idItem, isReadOnly);

            return Get(criteria);
        }

        public static Task<ItemNetCollection> GetAsync(Int32 idItem, Boolean isReadOnly)
        {
            var criteria = new ItemNetCollection.Criteria(idItem, isReadOnly);

            return DataPortal.FetchAsync<ItemNetCollection>(criteria);
        }

        /// <summary>
        /// On the server the collection is built and filled in place, with no portal call.
        /// Elsewhere DataPortal.Fetch carries the criteria to the fetch.
        /// </summary>
        private static ItemNetCollection Get(ItemNetCollection.Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemNetCollection();

                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<ItemNetCollection>(criteria);
            }
        }

        private static Task<ItemNetCollection> GetAsync(ItemNetCollection.Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemNetCollection>(criteria);
        }

        [Serializable]
        private sealed class Criteria : CriteriaBase<ItemNetCollection.Criteria>
        {
            /// <summary>
            /// Registered properties let the criteria's id and flag travel with it through
            /// serialization.
            /// </summary>
            private static readonly IPropertyInfo<Int32> IDItemProperty = RegisterProperty<Int32>(p => p.IDItem);
            private static readonly IPropertyInfo<Boolean> IsReadOnlyProperty = RegisterProperty<Boolean>(p => p.IsReadOnly);

            public Int32 IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            public Boolean IsReadOnly
            {
                get { return ReadProperty(IsReadOnlyProperty); }
                private set { LoadProperty(IsReadOnlyProperty, value); }
            }

            public Criteria(Int32 idItem, Boolean isReadOnly)
            {
                this.IDItem = idItem;
                this.IsReadOnly = isReadOnly;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        private ItemNetCollection() { }

        private ItemNetCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // _idItem is a plain field rather than a registered property, so it must be written
            // here explicitly to survive serialization.
            info.AddValue("_idItem", _idItem);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            // The presence check lets state without "_idItem" load without error, keeping the
            // field at Int32.MinValue from its initializer.
            if (info.GetNameSet().Contains("_idItem"))
            {
                _idItem = info.GetValue<Int32>("_idItem");
            }
        }

        private void Fetch(ItemNetCollection.Criteria criteria)
        {
            FetchCore(criteria, ItemNet.Get);
        }

        private void FetchCore(ItemNetCollection.Criteria criteria, Func<DataMap, ItemNet> getChild)
        {
            // The id is stored first, so the procedure parameter and the collection's IDItem hold
            // the same value.
            this._idItem = criteria.IDItem;

            var paramMap = new DataMap(1)
            {
                { (DataMapping)"IDItem", _idItem },
            };

            this.Fetch("pItemNet_S", paramMap, getChild);

            // The read-only flag is applied only after the rows have been loaded.
            this.IsReadOnly = criteria.IsReadOnly;
        }

        internal void Update()
        {
            // The children update inside the CollectionChangedBatch scope, which is disposed after
            // the last child, or as soon as one of them throws.
            using (CollectionChangedBatch())
            {
                foreach (ItemNet child in this)
                {
                    child.Update();
                }
            }
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((ItemNetCollection.Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // If any child update throws, Complete is never reached, and the scope is disposed
            // without being completed.
            using (var transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();
                transactionScope.Complete();
            }
        }
    }
}
