/*
 * Holds the property values offered for one item, property and language, each with a Selected
 * flag, and saves the selections back as a single batch call. A single-property fetch runs Get or
 * DataPortalFetch, then Fetch, FetchCore and AfterFetch. GetFromBatch builds a list from rows the
 * caller already has and then runs the same AfterFetch step. The three id fields are shared by
 * fetching, the IDItem setter, serialization and Update. A Criteria whose IDProp is int.MinValue
 * switches FetchCore into batch mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemPropValueCollection : BusinessListBase<ItemPropValueCollection, ItemPropValue>
    {
        #region Business Properties and Methods

        /// <summary>
        ///  Identifier of <see cref="Item"/> entity.
        /// </summary>
        public int IDItem
        {
            get => _idItem;
            internal set
            {
                // Only a real change touches the children, so setting the same id again leaves
                // them alone.
                if (!_idItem.Equals(value))
                {
                    _idItem = value;

                    // Keeps every child's IDItem equal to the list's id; e.g. setting 42 rewrites
                    // each ItemPropValue.IDItem to 42, the same id Update then sends.
                    foreach(ItemPropValue itemPropValue in this)
                        itemPropValue.IDItem = _idItem;
                }
            }
        }

        /// <summary>
        /// Copies only the Selected flags, matching entries by IDPropValue. Target entries with no
        /// match keep their flag, and source entries missing from this list are ignored.
        /// </summary>
        internal void CopyValues(ItemPropValueCollection source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var each = from targetValue in this
                       join sourceValue in source
                           on targetValue.IDPropValue equals sourceValue.IDPropValue
                           select new { targetValue, sourceValue };

            // If several source entries share an IDPropValue, the join yields each pair in order,
            // so the last matching source entry decides the flag.
            foreach (var x in each)
                x.targetValue.Selected = x.sourceValue.Selected;
        }

        public string GetSelectedValuesAsString()
        {
            string valueText = string.Empty;
            // Keeps a separator off the front, so selected values A and B give "A; B" rather than
            // "; A; B".
            bool notStarted = true;

            foreach(var itemPropValue in this)
            {
                // Skips the null placeholder added by AfterFetch even when it is selected. A list
                // with nothing else selected gives an empty string.
                if (itemPropValue.Selected && !itemPropValue.IsNullPropValue)
                {
                    if (notStarted)
                        notStarted = false;
                    else
                        valueText += "; ";

                    valueText += itemPropValue.NamePropValue;
                }
            }

            return valueText;
        }

        /// <summary>
        /// Counts every selected entry, including the null placeholder if it is selected, unlike
        /// GetSelectedValuesAsString.
        /// </summary>
        public int CountSelectedPropValues => this.Where(p => p.Selected).Count();
        #endregion

        #region Factory Methods

        /// <summary>
        ///  Initializes a new empty instance of the <see cref="ItemPropValueCollection"/> class.
        /// </summary>
        private ItemPropValueCollection() { }

        /// <summary>
        /// Returns a list whose ids stay at int.MinValue. AfterFetch is not run, so no null entry
        /// is added.
        /// </summary>
        internal static ItemPropValueCollection Empty()
        {
            return new ItemPropValueCollection();
        }

        #endregion

        #region Open Access Factory Methods

        /// <summary>
        /// Writes the ids straight to the fields rather than through IDItem, so the added rows keep
        /// whatever IDItem they already carry. Rows are added in the order given.
        /// </summary>
        public static ItemPropValueCollection GetFromBatch(int idItem, int idProp, int idLanguage, bool addNullValue, bool isReadOnly, IEnumerable<ItemPropValue> batchPart)
        {
            var result = new ItemPropValueCollection();

            result._idItem = idItem;
            result._idProp = idProp;
            result._idLanguage = idLanguage;

            foreach (var element in batchPart)
                result.Add(element);

            // Runs after the rows are added because the null entry's argument depends on whether
            // any of those rows is selected.
            result.AfterFetch(addNullValue, isReadOnly);

            return result;
        }

        /// <summary>
        /// Retrieves a new <see cref="ItemPropValueCollection"/> object from specified criteria.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns>An object containing the requested data.</returns>
        public static ItemPropValueCollection Get(Criteria criteria)
        {
            // On the client the list is filled in-process. Elsewhere the request goes through
            // DataPortal, which ends in DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new ItemPropValueCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<ItemPropValueCollection>(criteria);
            }
        }

        /// <summary>
        /// Asynchronously retrieves a new <see cref="ItemPropValueCollection"/> object from specified criteria.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns>An object containing the requested data.</returns>
        public static System.Threading.Tasks.Task<ItemPropValueCollection> GetAsync(Criteria criteria)
        {
            // Always goes through DataPortal, whatever the execution location.
            return DataPortal.FetchAsync<ItemPropValueCollection>(criteria);
        }

        #endregion

        #region Serialization

        /// <summary>
        ///  Initializes a new instance of the <see cref="ItemPropValueCollection"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private ItemPropValueCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        ///  Called when serializing an object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <remarks>
        ///  Override this method to serialize the fields of your object.
        ///  Make sure that you call the base class' OnGetState method.
        /// </remarks>
        protected override void OnGetState(SerializationInfo info)
        {
            // The base state is written first, then the three ids under their field names, which
            // OnSetState reads back by the same keys.
            base.OnGetState(info);

            info.AddValue("_idItem", _idItem);
            info.AddValue("_idLanguage", _idLanguage);
            info.AddValue("_idProp", _idProp);
        }

        /// <summary>
        ///  Called when deserializing an object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <remarks>
        ///  Override this method to deserialize the fields of your object, if any.
        ///  Make sure that you call the base class' OnSetState method.
        /// </remarks>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            // Each key is checked before reading, so state without an id leaves that field at its
            // int.MinValue initializer.
            SerializationInfoExtensions.NameSet names = info.GetNameSet();

            if (names.Contains("_idItem"))
                _idItem = info.GetValue<int>("_idItem");
            if (names.Contains("_idLanguage"))
                _idLanguage = info.GetValue<int>("_idLanguage");
            if (names.Contains("_idProp"))
                _idProp = info.GetValue<int>("_idProp");
        }

        #endregion

        #region Data Access

        /// <summary>
        /// int.MinValue marks an id as unset. Batch fetches and Empty leave the ids at this value.
        /// </summary>
        private int _idLanguage = int.MinValue;
        private int _idProp = int.MinValue;
        private int _idItem = int.MinValue;
        /// <summary>
        /// Supplies ItemPropValue.Get as the factory that turns each returned row into a child.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            FetchCore(criteria, ItemPropValue.Get);
        }

        private void FetchCore(Criteria criteria, Func<DataMap, ItemPropValue> getChild)
        {
            // The batch Criteria constructor passes int.MinValue as IDProp, which is what selects
            // batch mode here.
            bool isBatch = criteria.IDProp == int.MinValue;
            if (!isBatch)
            {
                // Only single-property fetches remember the ids, because Update and the IDItem
                // setter need them later.
                _idItem = criteria.IDItem;
                _idProp = criteria.IDProp;
                _idLanguage = criteria.IDLanguage;
            }

            // Parameter names come from nameof, so Item.IDItem becomes "IDItem" and
            // Item.IDLanguage becomes "IDLanguage".
            DataMap map = new DataMap()
            {
                { nameof(Item.IDItem), criteria.IDItem },
                { nameof(Item.IDLanguage), criteria.IDLanguage }
            };

            if (!isBatch)
            {
                map.Add(nameof(Criteria.IDProp), criteria.IDProp);
            }
            else if (criteria.IDArchetype != int.MinValue)
            {
                map.Add(nameof(Criteria.IDArchetype), criteria.IDArchetype);
            }
            
            Fetch(isBatch ? "pItemPropValue_Batch_S" : "pItemPropValue_S",
                map, getChild);

            // Batch results skip AfterFetch, so they get no null entry and no read-only flag. The
            // batch Criteria sets AddNullValue and IsReadOnly to false in any case.
            if (!isBatch)
                AfterFetch(criteria.AddNullValue, criteria.IsReadOnly);
        }

        private void AfterFetch(bool addNullValue, bool isReadOnly)
        {
            if (addNullValue)
            {
                // Worked out before the Add, so the placeholder never counts itself. With rows
                // selected it is false, and with none selected it is true.
                var noPropValueSelected = !this.Any(p => p.Selected);
                this.Add(ItemPropValue.GetNullItemPropValue(noPropValueSelected, _idLanguage));
            }

            // Set after the optional Add, so the placeholder is in place before the list becomes
            // read-only.
            IsReadOnly = isReadOnly;
        }

        internal void Update()
        {
            // Nothing is sent unless at least one child is dirty, so an untouched list costs no
            // database call.
            if (this.Any(p => p.IsDirty))
            {
                DataMap map = new DataMap()
                {
                    { nameof(Item.IDItem), _idItem },
                    { nameof(Criteria.IDProp), _idProp }
                };

                // Gathers the IDPropValue of every selected entry in list order; e.g. values 5 and
                // 9 selected give [5, 9].
                var selectedValues = (from p in this
                                      where p.Selected
                                      select p.IDPropValue).ToArray();

                // With nothing selected the table parameter is left out, and only IDItem and
                // IDProp are sent.
                if (selectedValues.Length > 0)
                    map.Add("IDPropValueSelectedTable", selectedValues);

                ServiceProvider.GetService<IPersister>().Execute("pItemPropValue_Batch_IUD", map);

                // Runs only after Execute returns without throwing, so children keep their dirty
                // state if the call fails.
                foreach (var p in this)
                    p.AfterUpdate();
            }
        }
        #endregion

        #region Data Portal Hooks
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // If Update throws, Complete is skipped and the scope is disposed without being
            // completed.
            using (var ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }
        #endregion

        #region Nested Types
        /// <summary>
        ///  Defines the criteria for fetching <see cref="ItemPropValueCollection"/> objects.
        /// </summary>
        [Serializable]
        public sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Business Properties and Methods
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            /// <summary>
            /// ID <see cref="Item"/> entity.
            /// </summary>
            public int IDItem
            {
                // Each Criteria property has a private setter, so its values are fixed by the
                // constructors.
                get => ReadProperty(IDItemProperty);
                private set => LoadProperty(IDItemProperty, value);
            }

            private static IPropertyInfo<int> IDPropProperty = RegisterProperty<int>(p => p.IDProp);
            /// <summary>
            /// ID <see cref="Prop"/> entity.
            /// </summary>
            public int IDProp
            {
                get => ReadProperty(IDPropProperty);
                private set => LoadProperty(IDPropProperty, value);
            }

            private static IPropertyInfo<bool> AddNullValueProperty = RegisterProperty<bool>(p => p.AddNullValue);
            public bool AddNullValue
            {
                get => ReadProperty(AddNullValueProperty);
                private set => LoadProperty(AddNullValueProperty, value);
            }

            private static IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            public bool IsReadOnly
            {
                get => ReadProperty(IsReadOnlyProperty);
                private set => LoadProperty(IsReadOnlyProperty, value);
            }

            private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);

            public int IDLanguage
            {
                get => ReadProperty(IDLanguageProperty);
                private set => LoadProperty(IDLanguageProperty, value);
            }

            private static IPropertyInfo<int> IDArchetypeProperty = RegisterProperty<int>(p => p.IDArchetype);
            
            public int IDArchetype
            {
                get => ReadProperty(IDArchetypeProperty);
                private set => LoadProperty(IDArchetypeProperty, value);
            }
            #endregion

            #region Factory Methods

            /// <summary>
            ///  Initializes a new instance of the <see cref="ItemPropValueCollection.Criteria"/> class.
            /// </summary>
            /// <param name="idItem">ID <see cref="ItemPropValue.IDItem"/> property.</param>
            /// <param name="idProp">ID <see cref="ItemPropValue.IDProp"/> property.</param>
            public Criteria(int idItem, int idProp, int idLanguage)
            {
                IDItem = idItem;
                IDProp = idProp;
                AddNullValue = false;
                IsReadOnly = false;
                IDLanguage = idLanguage;
            }

            /// <summary>
            ///  Initializes a new instance of the <see cref="ItemPropValueCollection.Criteria"/> class.
            /// </summary>
            /// <param name="idItem">ID <see cref="ItemPropValue.IDItem"/> property.</param>
            /// <param name="idProp">ID <see cref="ItemPropValue.IDProp"/> property.</param>
            public Criteria(int idItem, int idProp, int idLanguage, bool addNullValue)
            {
                IDItem = idItem;
                IDProp = idProp;
                AddNullValue = addNullValue;
                IsReadOnly = false;
                IDLanguage = idLanguage;
            }

            /// <summary>
            ///  Initializes a new instance of the <see cref="ItemPropValueCollection.Criteria"/> class.
            /// </summary>
            /// <param name="idItem">ID <see cref="ItemPropValue.IDItem"/> property.</param>
            /// <param name="idProp">ID <see cref="ItemPropValue.IDProp"/> property.</param>
            public Criteria(int idItem, int idProp, int idLanguage, bool addNullValue, bool isReadOnly)
            {
                IDItem = idItem;
                IDProp = idProp;
                AddNullValue = addNullValue;
                IsReadOnly = isReadOnly;
                IDLanguage = idLanguage;
            }

            /// <summary>
            /// Chains with IDProp set to int.MinValue, which makes FetchCore run in batch mode,
            /// with AddNullValue and IsReadOnly false. IDArchetype is read only in batch mode,
            /// which is why the other constructors leave it unset.
            /// </summary>
            public Criteria(bool batch, int idItem, int idLanguage, int idArchetype) : this(idItem, int.MinValue, idLanguage, false, false)
            {
                IDArchetype = idArchetype;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
            #endregion
        }
        #endregion
    }
}
