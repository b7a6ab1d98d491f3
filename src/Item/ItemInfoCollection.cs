/*
 * Holds a list of ItemInfo children, tracks which are selected, and loads itself from the stored
 * procedure "pItemInfo_S". The public Get and GetAsync overloads wrap the item IDs and language
 * code in a Criteria. Get either fetches in-process or goes through DataPortal, which calls back
 * into DataPortalFetch. Both paths end in FetchCore, which resolves the language and passes one
 * ItemInfo.Get call per returned row to the base Fetch. ToXml writes the selected IDs in the same
 * XML shape that Criteria builds from an int array.
 */
using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using VELVITO.Library.Core;

namespace VELVITO.Library.Item
{
    [Serializable()]
    public sealed class ItemInfoCollection : AvalancheX.BusinessListBase<ItemInfoCollection, ItemInfo>
    {
        /// <summary>
        /// Passes the call to every child in the list and keeps no state of its own.
        /// </summary>
        internal void MarkAsOld()
        {
            foreach (var item in this)
            {
                item.MarkAsOld();
            }
        }

        public ItemInfo AddNew(int idItem, string itemCode, string name, bool isSelected)
        {
            // int.MinValue is treated as "no ID" and rejected before any lookup.
            if (idItem == int.MinValue)
                throw new ArgumentNullException("idItem");

            // A duplicate ID returns the existing item unchanged. For example, calling AddNew(5,
            // ..., true) when item 5 is unselected returns it still unselected.
            var item = this.FirstOrDefault(i => i.IDItem == idItem);
            if (item != null)
                return item;

            item = ItemInfo.New(idItem, itemCode, name, isSelected);
            this.Add(item);
            return item;
        }

        public void UnselectAll()
        {
            foreach (var item in this)
            {
                if (item.IsSelected)
                    item.IsSelected = false;
            }
        }

        /// <summary>
        /// IDs with no matching item are skipped. Selection only adds, so call UnselectAll first to
        /// replace the current set.
        /// </summary>
        public void SelectItems(int[] idItemTable)
        {
            foreach (var idItem in idItemTable)
            {
                var pi = this.FirstOrDefault(i => i.IDItem == idItem);
                pi?.SelectItem();
            }
        }

        public int[] GetSelectedItemIDs()
        {
            // IDs come back in list order, not in the order they were selected.
            return this.Where(i => i.IsSelected).Select(i => i.IDItem).ToArray();
        }

        public XElement ToXml()
        {
            // Gives the same shape as Criteria(int[]). Selected items 3 and 7 produce <Items><Item
            // IDItem="3" /><Item IDItem="7" /></Items>, which can be passed back to Get(string).
            return new XElement("Items", this.Where(t => t.IsSelected).Select(t => new XElement("Item", new XAttribute("IDItem", t.IDItem))));
        }


        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="ItemInfoCollection" /> collection.
        /// </summary>
        public static ItemInfoCollection New()
        {
            return new ItemInfoCollection();
        }

        public static ItemInfoCollection Get(string itemIDs, string languageCode = "")
        {
            return Get(new Criteria(itemIDs, languageCode));
        }
        public static System.Threading.Tasks.Task<ItemInfoCollection> GetAsync(string itemIDs, string languageCode = "")
        {
            return DataPortal.FetchAsync<ItemInfoCollection>(new Criteria(itemIDs, languageCode));
        }
        public static ItemInfoCollection Get(int[] itemIDs, string languageCode = "")
        {
            return Get(new Criteria(itemIDs, languageCode));
        }
        public static System.Threading.Tasks.Task<ItemInfoCollection> GetAsync(int[] itemIDs, string languageCode = "")
        {
            return DataPortal.FetchAsync<ItemInfoCollection>(new Criteria(itemIDs, languageCode));
        }
        private static ItemInfoCollection Get(Criteria criteria)
        {
            // On the client the list fetches itself in-process. Any other location routes the
            // request through DataPortal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                ItemInfoCollection obj = new ItemInfoCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return DataPortal.Fetch<ItemInfoCollection>(criteria);

            }
        }
        private static System.Threading.Tasks.Task<ItemInfoCollection> GetAsync(Criteria criteria)
        {
            // Unlike the synchronous Get, this always goes through DataPortal, whatever the
            // execution location.
            return DataPortal.FetchAsync<ItemInfoCollection>(criteria);
        }
        public static void Get(EventHandler<DataPortalResult<ItemInfoCollection>> callback, string itemIDs, string languageCode = "")
        {
            // Returns at once. The loaded list or the error arrives later through the callback.
            DataPortal.BeginFetch<ItemInfoCollection>(new Criteria(itemIDs, languageCode), callback);
        }
        public static void Get(EventHandler<DataPortalResult<ItemInfoCollection>> callback, int[] itemIDs, string languageCode = "")
        {
            DataPortal.BeginFetch<ItemInfoCollection>(new Criteria(itemIDs, languageCode), callback);
        }

        #endregion Factory Methods


        #region Constructors

        private ItemInfoCollection() { }

        #endregion Constructors

        #region Server Side Data Access

        private ItemInfoCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        
        private void Fetch(Criteria criteria)
        {
            // ItemInfo.Get is the factory that turns each result row into a child.
            FetchCore(criteria, ItemInfo.Get);            
        }

        private void FetchCore(Criteria criteria, Func<DataMap, ItemInfo> getChild)
        {
            string languageCode = criteria.LanguageCode;
            // A null or empty code falls back to the current language from LanguageSupport, before
            // it is mapped to a numeric ID.
            if(string.IsNullOrEmpty(languageCode))
                languageCode = LanguageSupport.GetLanguageCode();
            int languageID = LanguageSupport.GetIDLanguage(languageCode);

            // These parameter names must match those of the stored procedure. ItemIDs is passed as
            // the raw string held in the Criteria.
            DataMap parameters = new DataMap(2) { { (DataMapping)"ItemIDs", criteria.ItemIDs }, { (DataMapping)"IDLanguage", languageID } };

            base.Fetch("pItemInfo_S", parameters, getChild);
        }


        protected override void DataPortalFetch(object criteria)
        {
            // The cast requires a Criteria. Any other criteria object throws InvalidCastException.
            Fetch((Criteria)criteria);
        }

        #endregion Server Side Data Access


        #region Nested Types

        [Serializable()]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            public string ItemIDs
            {
                get { return this.ReadProperty(ItemIDsProperty); }
                private set { this.LoadProperty(ItemIDsProperty, value); }
            }

            public string LanguageCode
            {
                get { return this.ReadProperty(LanguageCodeProperty); }
                private set { this.LoadProperty(LanguageCodeProperty, value); }
            }

            public Criteria(string itemIDs, string languageCode)
            {
                ItemIDs = itemIDs;
                LanguageCode = languageCode;
            }

            public Criteria(int[] itemIDs, string languageCode)
            {
                // Turns {3, 7} into an Items element with one Item child per ID. An empty array
                // gives "<Items />", and a null array throws from Select.
                var items = new XElement("Items", itemIDs.Select(id => new XElement("Item", new XAttribute("IDItem", id))));
                ItemIDs = items.ToString();
                LanguageCode = languageCode;
            }

            #region Serialization

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

            #endregion Serialization



            #region Fields, Properties

            /// <summary>
            /// These registered property infos back the ReadProperty and LoadProperty calls, so the
            /// values go through the base class's property storage.
            /// </summary>
            private static IPropertyInfo<string> ItemIDsProperty = RegisterProperty<string>(p => p.ItemIDs);
            private static IPropertyInfo<string> LanguageCodeProperty = RegisterProperty<string>(p => p.LanguageCode);

            
            #endregion Fields, Properties

        }

        #endregion Nested Types

    }
}
