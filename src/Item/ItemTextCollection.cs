/*
 * Holds the texts of one item in one language as a list of ItemText children, with shortcut
 * properties that read and write the text of one text type each. The static Get and GetAsync
 * methods wrap their arguments in a Criteria and fetch through the data portal, or directly when
 * already running on the server. FetchCore either reads the stored rows with pItemText_S or, for
 * an item id of zero or less, builds one empty child per entry of the ItemTextTypeX dial. Update
 * saves each child in turn, and DataPortalUpdate runs that inside a transaction scope.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using static AvalancheX.ApplicationContext;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemTextCollection : BusinessListBase<ItemTextCollection, ItemText>, ILogChange
    {
        #region Business Properties

        /// <summary>
        /// Both fields stay at int.MinValue until FetchCore copies them from the criteria. They are
        /// plain fields, not registered properties, so OnGetState and OnSetState carry them through
        /// serialization.
        /// </summary>
        private int _idLanguage = int.MinValue;
        private int _idItem = int.MinValue;
        #endregion

        public int IDItem
        {
            get { return _idItem; }
            // A changed id is pushed into every child. For example, setting 15 on a collection
            // fetched for id 0 changes IDItem of every child to 15, while setting the current
            // value again touches nothing.
            set
            {
                if (!_idItem.Equals(value))
                {
                    _idItem = value;
                    foreach (var child in this)
                        child.IDItem = _idItem;
                }
            }
        }

        public string ComposedNameText
        {
            // Returns the text of the first child with text type 2010, or null when there is none.
            // The setter changes only that first child and does nothing when no child has the
            // type; the next three properties follow the same pattern.
            get => this.Where(p => p.IDTextType.Equals(2010)).Select(p => p.Text).FirstOrDefault();
            set
            {
                foreach (var child in this)
                    if (child.IDTextType.Equals(2010))
                    {
                        child.Text = value;
                        break;
                    }
            }
        }

        public string PlainDescriptionText
        {
            // Same lookup and update pattern for text type 2020.
            get => this.Where(p => p.IDTextType.Equals(2020)).Select(p => p.Text).FirstOrDefault();
            set
            {
                foreach (var child in this)
                    if (child.IDTextType.Equals(2020))
                    {
                        child.Text = value;
                        break;
                    }
            }
        }

        public string DescriptionText
        {
            // Same pattern for text type 2030.
            get => this.Where(p => p.IDTextType.Equals(2030)).Select(p => p.Text).FirstOrDefault();
            set
            {
                foreach (var child in this)
                    if (child.IDTextType.Equals(2030))
                    {
                        child.Text = value;
                        break;
                    }
            }
        }

        public string PerexText
        {
            // Same pattern for text type 2040.
            get => this.Where(p => p.IDTextType.Equals(2040)).Select(p => p.Text).FirstOrDefault();
            set
            {
                foreach (var child in this)
                    if (child.IDTextType.Equals(2040))
                    {
                        child.Text = value;
                        break;
                    }
            }
        }



        #region ILogChange

        public LogType LogType => LogType.ItemText;

        #endregion

        /// <summary>
        /// This callback overload always requests an editable list; the overload below takes the
        /// read-only flag explicitly.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemTextCollection>> callback,
            int idItem, int idLanguage)
        {
            DataPortal.BeginFetch<ItemTextCollection>(new Criteria(idItem, false, idLanguage), callback);
        }

        public static void Get(EventHandler<DataPortalResult<ItemTextCollection>> callback,
            int idItem, bool isReadOnly, int idLanguage)
        {
            DataPortal.BeginFetch<ItemTextCollection>(new Criteria(idItem, isReadOnly, idLanguage), callback);
        }

        /// <summary>
        /// The synchronous overloads go through the private Get(Criteria), which bypasses the data
        /// portal when already on the server.
        /// </summary>
        public static ItemTextCollection Get(int idItem, int idLanguage)
        {
            return Get(new Criteria(idItem, false, idLanguage));
        }

        public static Task<ItemTextCollection> GetAsync(int idItem, int idLanguage)
        {
            return DataPortal.FetchAsync<ItemTextCollection>(new Criteria(idItem, false, idLanguage));
        }

        public static ItemTextCollection Get(int idItem, bool isReadOnly, int idLanguage)
        {
            return Get(new Criteria(idItem, isReadOnly, idLanguage));
        }

        public static Task<ItemTextCollection> GetAsync(int idItem, bool isReadOnly, int idLanguage)
        {
            return DataPortal.FetchAsync<ItemTextCollection>(new Criteria(idItem, isReadOnly, idLanguage));
        }

        private static ItemTextCollection Get(Criteria criteria)
        {
            // On the server the collection is created and fetched in place instead of making
            // another data portal call.
            if (ExecutionLocation == ExecutionLocations.Server)
            {
                ItemTextCollection obj = new ItemTextCollection();
                obj.Fetch(criteria);
                return obj;
            }

            return DataPortal.Fetch<ItemTextCollection>(criteria);
        }

        private static Task<ItemTextCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemTextCollection>(criteria);
        }

        private ItemTextCollection() { }

        private ItemTextCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idItem", _idItem);
            info.AddValue("_idLanguage", _idLanguage);
        }

        /// <summary>
        /// Each field is restored only when its name is present in the state. State without these
        /// names leaves the int.MinValue defaults in place.
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            var names = info.GetNameSet();

            if (names.Contains("_idItem"))
                _idItem = info.GetValue<int>("_idItem");
            if (names.Contains("_idLanguage"))
                _idLanguage = info.GetValue<int>("_idLanguage");
        }

        private void Fetch(Criteria criteria)
        {
            FetchCore(criteria, ItemText.Get);
        }

        private void FetchCore(Criteria criteria, Func<DataMap, ItemText> getChild)
        {
            // The ids are stored before branching, because both branches and later saves of the
            // children depend on them.
            _idItem = criteria.IDItem;
            _idLanguage = criteria.IDLanguage;

            // For example, idItem 42 with language 1 loads the stored rows of item 42 in language
            // 1. idItem 0 skips the database and adds one empty, unchanged child per dial entry,
            // each with IDItem 0 and language 1.
            if (_idItem > 0)
            {
                var map = new DataMap(2) { { "IDItem", _idItem }, { "IDLanguage", _idLanguage } };
                Fetch("pItemText_S", map, getChild);
            }
            else
            {
                foreach (DialEntry d in ToolSupport.GetDial("ItemTextTypeX"))
                    Add(ItemText.Get(_idItem, d.ID, _idLanguage));
            }

            // The read-only flag comes from the criteria and is applied only after all children
            // have been loaded.
            IsReadOnly = criteria.IsReadOnly;
        }

        /// <summary>
        /// Children are saved in list order, and unchanged ones return without writing. The changes
        /// are wrapped in a collection change batch with events left enabled.
        /// </summary>
        public void Update()
        {
            using (CollectionChangedBatch(noEvents: false))
            {
                foreach (var child in this)
                    child.Update();
            }
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Complete is reached only when Update returns normally. If any child throws, the
            // scope is disposed without completion, so the earlier children's writes are not
            // committed with it.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        #region Criteria
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Business Properties

            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            public int IDItem
            {
                get => ReadProperty(IDItemProperty);
                private set => LoadProperty(IDItemProperty, value);
            }

            private static readonly IPropertyInfo<bool> IsReadonlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            public bool IsReadOnly
            {
                get => ReadProperty(IsReadonlyProperty);
                private set => LoadProperty(IsReadonlyProperty, value);
            }

            private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
            public int IDLanguage
            {
                get => ReadProperty(IDLanguageProperty);
                private set => LoadProperty(IDLanguageProperty, value);
            }

            #endregion

            /// <summary>
            /// Bundles the item id, the read-only flag and the language that FetchCore needs on the
            /// fetching side.
            /// </summary>
            public Criteria(int idItem, bool isReadOnly, int idLanguage)
            {
                IDItem = idItem;
                IsReadOnly = isReadOnly;
                IDLanguage = idLanguage;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        #endregion
    }
}
