using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Library;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using VECTON.Library.Properties;
using VELVITO.Library.Tax;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Item Tax List (Editable Root Collection)
    /// </summary>
    [Serializable()]
    public sealed class ItemTaxCollection : BusinessListBase<ItemTaxCollection, ItemTax>
    {
        /// <summary>
        /// Which taxes are loaded (the tax-type argument of Get): the same codes ArticleEdit passes
        /// as EVatTaxBizType.SALE (VAT) and EVatTaxBizType.PURCHASE (fees, PHE).
        /// </summary>
        public static class TaxBusinessType
        {
            public const int VAT = (int)BRATEREX.Library.Properties.EVatTaxBizType.SALE;
            public const int PHE = (int)BRATEREX.Library.Properties.EVatTaxBizType.PURCHASE;
        }

        /// <summary>
        /// Tax type of an item tax (ItemTax.IDTaxType): NEW is the VAT that ArticleEdit picks as
        /// EVatTaxType.VAT.
        /// </summary>
        public static class TaxType
        {
            public const int NEW = (int)BRATEREX.Library.Properties.EVatTaxType.VAT;
        }

        #region Business Methods

        /// <summary>
        /// Set only by Fetch from the criteria; while true, Filter returns an empty string so every
        /// loaded tax is shown, not just the selected ones.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Int32.MinValue marks an item key that has not been assigned yet.
        /// </summary>
        private int _idItem = Int32.MinValue;

        /// <summary>
        /// Item's primary key
        /// </summary>
        public int IDItem
        {
            get { return _idItem; }
            set
            {
                // Children are rewritten only when the key actually changes, so assigning the same
                // value leaves their dirty state untouched.
                if (!this._idItem.Equals(value))
                {
                    this._idItem = value;
                    // Every child carries its own copy of the item key, so it must follow the
                    // parent when the item gets a new key.
                    foreach (var item in this)
                        item.IDItem = this._idItem;
                }
            }
        }

        /// <summary>
        /// Clears the selection on every tax sharing the given tax type, business type and country.
        /// The Selected setter calls it first, so at most one tax per such group stays selected.
        /// </summary>
        internal void Unselect(int idTaxType, int idTaxBizType, int idCountry)
        {
            // Only selected items are touched, so untouched taxes are not marked dirty by this
            // sweep.
            foreach (var item in this)
                if (item.Selected)
                    if (item.IDTaxType.Equals(idTaxType))
                        if (item.IDTaxBizType.Equals(idTaxBizType))
                            if (item.IDCountry.Equals(idCountry))
                                item.Unselect();
        }



        /// <summary>
        /// Retrieves the filter that shows the selected taxes.
        /// </summary>
        public string Filter
        {
            get
            {
                // Collections loaded for a new item show all taxes so the user can pick; otherwise
                // only the stored selection is shown.
                return this._isNew ? string.Empty : "[Selected] = True";
            }
        }

        /// <summary>
        /// Marks the taxes whose codes are listed as selected.
        /// </summary>
        /// <param name="taxCodes">Tax list array</param>
        public void PresetDefaultTax(params string[] taxCodes)
        {
            // A null or empty array leaves every selection unchanged.
            if (taxCodes != null && taxCodes.Length > 0)
            {
                // The join yields a tax once for each matching code, so a code listed twice sets
                // the same tax twice with the same result. Codes with no matching tax are ignored.
                foreach (ItemTax data in (from t in this
                                          join taxCode in taxCodes on t.ItemTaxCode equals taxCode
                                          select t))
                {
                    // Goes through the Selected setter, so presetting two codes in the same type,
                    // business type and country group leaves only the later one selected.
                    data.Selected = true;
                }
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Loads a <see cref="ItemTaxCollection" /> collection.
        /// </summary>
        /// <param name="idItem">Item ID</param>
        /// <param name="idTaxType">Tax Type ID</param>
        /// <param name="isNew">Is for new items</param>
        /// <returns>Item tax collection</returns>
        public static ItemTaxCollection Get(int idItem, int idTaxType, bool isNew)
        {
            // The synchronous overloads load an editable collection unless isReadOnly is passed as
            // true.
            return Get(new Criteria(idItem, idTaxType, isNew, false));
        }

        /// <summary>
        /// Factory method. Loads a <see cref="ItemTaxCollection" /> collection.
        /// </summary>
        /// <param name="idItem">Item ID</param>
        /// <param name="idTaxType">Tax Type ID</param>
        /// <param name="isNew">Is for new items</param>
        /// <param name="isReadOnly">Is read only collection</param>
        /// <returns>Item tax collection</returns>
        public static ItemTaxCollection Get(int idItem, int idTaxType, bool isNew, bool isReadOnly)
        {
            return Get(new Criteria(idItem, idTaxType, isNew, isReadOnly));
        }

        /// <summary>
        /// Asynchronous factory method. Loads a <see cref="ItemTaxCollection" /> collection.
        /// </summary>
        /// <param name="completed">DataPortal Completed Event Handler</param>
        /// <param name="idItem">Item ID</param>
        /// <param name="idTaxType">Tax Type ID</param>
        /// <param name="isNew">Is for new items</param>
        public static void Get(EventHandler<DataPortalResult<ItemTaxCollection>> completed, int idItem, int idTaxType, bool isNew)
        {
            DataPortal.BeginFetch<ItemTaxCollection>(new Criteria(idItem, idTaxType, isNew, false), completed);
        }

        /// <summary>
        /// Asynchronous factory method. Loads a <see cref="ItemTaxCollection" /> collection.
        /// </summary>
        /// <param name="completed">DataPortal Completed Event Handler</param>
        /// <param name="idItem">Item ID</param>
        /// <param name="idTaxType">Tax Type ID</param>
        /// <param name="isNew">Is for new items</param>
        /// <param name="isReadOnly">Is read only collection</param>
        public static void Get(EventHandler<DataPortalResult<ItemTaxCollection>> completed, int idItem, int idTaxType, bool isNew, bool isReadOnly)
        {
            DataPortal.BeginFetch<ItemTaxCollection>(new Criteria(idItem, idTaxType, isNew, isReadOnly), completed);
        }

        /// <summary>
        /// On the server the collection is fetched directly, which avoids another data portal round
        /// trip; elsewhere the data portal carries the request.
        /// </summary>
        private static ItemTaxCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ItemTaxCollection ret = new ItemTaxCollection();
                ret.Fetch(criteria);
                return ret;
            }
            else
            {
                return DataPortal.Fetch<ItemTaxCollection>(criteria);
            }
        }

        /// <summary>
        /// Asynchronously factory method. Loads a <see cref="ItemTaxCollection" /> collection.
        /// </summary>
        /// <param name="idItem">Item ID</param>
        /// <param name="idTaxType">Tax Type ID</param>
        /// <param name="isNew">Is for new items</param>
        /// <param name="isReadOnly">Is read only collection</param>
        /// <returns>Task representing DataPortal operation.</returns>
        public static Task<ItemTaxCollection> GetAsync(int idItem, int idTaxType, bool isNew, bool isReadOnly)
        {
            return DataPortal.FetchAsync<ItemTaxCollection>(new Criteria(idItem, idTaxType, isNew, isReadOnly));
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Used by business logic to serialize data.
        /// </summary>
        /// <param name="info">SerializationInfo used to serialize data.</param>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // The item key is not part of the list items' state, so it must be serialized
            // separately to survive a data portal round trip.
            info.AddValue("_idItem", _idItem);
            info.AddValue("_isNew", _isNew);
        }

        /// <summary>
        /// Used by business logic to deserializae data.
        /// </summary>
        /// <param name="info">SerializationInfo used to deserialize data.</param>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // The key is read only when present, so state written without it keeps the
            // Int32.MinValue default.
            if (info.GetNameSet().Contains("_idItem"))
                _idItem = info.GetValue<int>("_idItem");
            if (info.GetNameSet().Contains("_isNew"))
                _isNew = info.GetValue<bool>("_isNew");
        }
        #endregion

        #region Data Access

        private ItemTaxCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private ItemTaxCollection() { } // require use of factory methods

        /// <summary>
        /// Loads a <see cref="ItemTaxCollection" /> collection.
        /// </summary>
        /// <param name="criteria">criteria</param>
        private void Fetch(Criteria criteria)
        {
            // Kept for Filter, which depends on whether the list was loaded for a new item.
            _isNew = criteria.IsNew;

            DataMap param = new DataMap(2) 
            {
                {"IDTaxType",     criteria.IDTaxType},
                {"IDItem",        criteria.IDItem}
            };
            // Stored before loading so the collection already holds the requested key when the
            // children arrive.
            _idItem = criteria.IDItem;

            // Each row returned by pItemTax_S becomes a child through ItemTax.Get, which marks it
            // as old.
            this.Fetch("pItemTax_S", param, ItemTax.Get);

            // Applied last, because the children could not be added while the list was read-only.
            this.IsReadOnly = criteria.IsReadOnly;
        }

        /// <summary>
        /// Update item tax collection object into database.
        /// </summary>
        public void Update()
        {
            // Removed children are processed before the remaining ones, and the deleted list is
            // then cleared so a second Update does not handle them again.
            foreach (ItemTax tax in this.DeletedList)
            {
                tax.DeleteSelf();
            }

            DeletedList.Clear();

            // Each child's Update returns at once when the child is not dirty, so only changed
            // taxes reach the database.
            foreach (ItemTax tax in this)
            {
                tax.Update();
            }
        }

        /// <summary>
        /// Loads the collection through the data portal.
        /// </summary>
        /// <param name="criteria">criteria</param>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Update database
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // All child writes share one transaction. If Complete is not reached because a child
            // update throws, the scope is disposed without completing.
            using (ITransactionScope file = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();
                file.Complete();
            }
        }

        #endregion

        #region Criteria

        /// <summary>
        /// The criteria travel through the data portal, so they must be serializable.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            /// <summary>
            /// Item's primary key
            /// </summary>
            public int IDItem
            {
                get { return ReadProperty<int>(IDItemProperty); }
                private set { LoadProperty<int>(IDItemProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDTaxTypeProperty = RegisterProperty<int>(p => p.IDTaxType);
            /// <summary>
            /// Tax Type's primary key
            /// </summary>
            public int IDTaxType
            {
                get { return ReadProperty<int>(IDTaxTypeProperty); }
                private set { LoadProperty<int>(IDTaxTypeProperty, value); }
            }

            private static readonly IPropertyInfo<bool> IsNewProperty = RegisterProperty<bool>(p => p.IsNew);
            /// <summary>
            /// True if is for new items
            /// </summary>
            public bool IsNew
            {
                get { return ReadProperty<bool>(IsNewProperty); }
                private set { LoadProperty<bool>(IsNewProperty, value); }
            }

            private static readonly IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            /// <summary>
            /// True if the collection is read only
            /// </summary>
            public bool IsReadOnly
            {
                get { return ReadProperty<bool>(IsReadOnlyProperty); }
                private set { LoadProperty<bool>(IsReadOnlyProperty, value); }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria"/> class.
            /// </summary>
            public Criteria(int idItem, int idTaxType, bool isNew, bool isReadOnly)
                : base()
            {
                this.IDItem = idItem;
                this.IDTaxType = idTaxType;
                this.IsNew = isNew;
                this.IsReadOnly = isReadOnly;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        #endregion
    }
}
