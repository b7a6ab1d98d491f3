/*
 * Loads the price-list detail rows for one item at one branch and date, either in-process when
 * already running on the server or through the data portal, synchronously or asynchronously. Every
 * load path packs its arguments into the private Criteria object. The server-side fetch picks one
 * of two stored procedures by edit mode, fills the list, and numbers rows into priority groups by
 * Weight. The item name is copied from the criteria into the collection and its serialized state.
 * Update saves each child inside one collection-changed batch.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceListItemDetailCollection : BusinessListBase<PriceListItemDetailCollection, PriceListItemDetail>
    {
        #region Business Properties and Methods

        private string _itemName = string.Empty;
        public string ItemName { get { return _itemName; } }
        /// <summary>
        /// Write-only: the value reaches only children whose IDItem is negative, so a row holding
        /// -1 becomes the new id while a row already holding 7 keeps 7.
        /// </summary>
        public int IDItem { set { foreach (PriceListItemDetail c in this) if (c.IDItem < 0) c.IDItem = value; } }
        #endregion

        #region Factory Methods

        /// <summary>
        /// This overload always goes through the data portal with edit mode off and tax rate at
        /// decimal.MinValue, so the tax-rate fill in FetchCore never applies to it.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PriceListItemDetailCollection>> callback, int idContactBranch, int idItem, DateTime validDate, string itemName, int idLanguage = int.MinValue)
        {
            DataPortal.BeginFetch<PriceListItemDetailCollection>(new Criteria(idContactBranch, idItem, validDate, itemName, false, decimal.MinValue, idLanguage), callback);
        }

        /// <summary>
        /// decimal.MinValue and int.MinValue act as "not given" markers; a MinValue language is
        /// replaced in FetchCore by LanguageSupport.GetIDLanguage().
        /// </summary>
        public static PriceListItemDetailCollection Get(int idContactBranch, int idItem, DateTime validDate, string itemName, bool editMode = false, decimal taxRate = decimal.MinValue, int idLanguage = int.MinValue)
        {
            return Get(new Criteria(idContactBranch, idItem, validDate, itemName, editMode, taxRate, idLanguage));
        }

        public static Task<PriceListItemDetailCollection> GetAsync(int idContactBranch, int idItem, DateTime validDate, string itemName, bool editMode = false, decimal taxRate = decimal.MinValue, int idLanguage = int.MinValue)
        {
            return GetAsync(new Criteria(idContactBranch, idItem, validDate, itemName, editMode, taxRate, idLanguage));
        }

        static PriceListItemDetailCollection Get(Criteria criteria)
        {
            // On the server the collection is built and fetched directly, with no portal round
            // trip; elsewhere DataPortal.Fetch carries the criteria.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new PriceListItemDetailCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
                return DataPortal.Fetch<PriceListItemDetailCollection>(criteria);
        }

        /// <summary>
        /// Unlike the synchronous Get, this path always goes through the data portal whatever the
        /// execution location.
        /// </summary>
        static Task<PriceListItemDetailCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<PriceListItemDetailCollection>(criteria);
        }

        #endregion

        #region Constructors

        private PriceListItemDetailCollection() { }

        #endregion

        #region Server Side Code

        private PriceListItemDetailCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_itemName", _itemName);
        }

        /// <summary>
        /// Restores the item name and, when present, an IDItem value; both are read only if their
        /// names exist in the state.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            var names = info.GetNameSet();

            if (names.Contains("_itemName"))
                _itemName = info.GetValue<string>("_itemName");

            // OnGetState writes no "IDItem" entry, so this branch runs only for state that carries
            // one; it goes through the IDItem setter, which touches only children with negative
            // ids among those restored by base.OnSetState.
            if (names.Contains("IDItem"))
                IDItem = info.GetValue<Int32>("IDItem");
        }

        private void Fetch(Criteria criteria)
        {
            // PriceListItemDetail.Get is the factory that turns each returned DataMap row into a
            // child.
            FetchCore(criteria, PriceListItemDetail.Get);
        }

        void FetchCore(Criteria criteria, Func<DataMap, PriceListItemDetail> getChild)
        {
            _itemName = criteria.ItemName;
            var idLanguage = criteria.IDLanguage == int.MinValue ? LanguageSupport.GetIDLanguage() : criteria.IDLanguage;
            var args = new DataMap(5)
            {
                { "IDContactOwner", ApplicationContext.User.Identity.IDOwner },
                { "IDContactBranch", criteria.IDContactBranch },
                { "IDItem", criteria.IDItem },
                { "ValidDate", criteria.ValidDate },
                { "IDLanguage", idLanguage },
            };

            // EditMode chooses between the edit and the plain stored procedure; the inherited
            // Fetch fills this list with one child per row through getChild.
            Fetch(criteria.EditMode ? $"pPriceListItemDetail_ForEdit_S" : $"pPriceListItemDetail_S", args, getChild);

            var priorityGroup = 0;

            // Rows are grouped by Weight in ascending order and each group gets the next
            // consecutive number; weights 5, 1, 5, 3 give groups 1→0, 3→1, 5→2, so both weight-5
            // rows get 2 and gaps between weights collapse.
            foreach (var group in this.GroupBy(p => p.Weight).OrderBy(l => l.Key))
            {
                foreach (var item in group)
                {
                    item.PriorityGroup = priorityGroup;

                    // Only in edit mode, and only for editable rows still holding the
                    // decimal.MinValue marker, is the caller's tax rate filled in; if the criteria
                    // rate is itself MinValue the row keeps the marker.
                    if (criteria.EditMode && item.Editable && item.TaxRate == decimal.MinValue)
                        item.TaxRate = criteria.TaxRate;
                }

                priorityGroup++;
            }
        }

        public void Update()
        {
            // The batch stays open for the whole loop and is disposed after the last child's
            // Update, or when any Update throws.
            using (var args = CollectionChangedBatch())
                foreach (var item in this)
                    item.Update();
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Data-portal entry point; criteria of any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Serializable query arguments carried across the data portal; every property has a
        /// private setter, so values are fixed once the constructor has run.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            public Criteria(int idContactBranch, int idItem, DateTime validDate, string itemName, bool editMode, decimal taxRate, int idLanguage)
            {
                IDContactBranch = idContactBranch;
                IDItem = idItem;
                ValidDate = validDate;
                ItemName = itemName;
                EditMode = editMode;
                TaxRate = taxRate;
                IDLanguage = idLanguage;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }

            private static readonly IPropertyInfo<int> IDContactBranchProperty = RegisterProperty<int>(p => p.IDContactBranch);
            public int IDContactBranch
            {
                get { return ReadProperty(IDContactBranchProperty); }
                private set { LoadProperty(IDContactBranchProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            public int IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            private static readonly IPropertyInfo<DateTime> ValidDateProperty = RegisterProperty<DateTime>(p => p.ValidDate);
            public DateTime ValidDate
            {
                get { return ReadProperty(ValidDateProperty); }
                private set { LoadProperty(ValidDateProperty, value); }
            }

            private static readonly IPropertyInfo<string> ItemNameProperty = RegisterProperty<string>(p => p.ItemName);
            public string ItemName
            {
                get { return ReadProperty(ItemNameProperty); }
                private set { LoadProperty(ItemNameProperty, value); }
            }

            private static readonly IPropertyInfo<bool> EditModeProperty = RegisterProperty<bool>(p => p.EditMode);
            public bool EditMode
            {
                get { return ReadProperty(EditModeProperty); }
                private set { LoadProperty(EditModeProperty, value); }
            }

            private static readonly IPropertyInfo<decimal> TaxRateProperty = RegisterProperty<decimal>(p => p.TaxRate);
            public decimal TaxRate
            {
                get { return ReadProperty(TaxRateProperty); }
                private set { LoadProperty(TaxRateProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
            public int IDLanguage
            {
                get { return ReadProperty(IDLanguageProperty); }
                private set { LoadProperty(IDLanguageProperty, value); }
            }
        }
        #endregion
    }
}
