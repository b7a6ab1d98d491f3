/*
 * Defines an abstract persisted item with key, catalog, state, owner, audit, code, name and
 * language fields, plus child collections of codes, texts, files, URLs and history. Create sets up
 * a new item from a Criteria. Fetch loads an item through "pItem_S" and then loads its child
 * collections. Update writes the item through "pItem_IU", stores the returned audit and version
 * values, and then saves any child collections already loaded. DeleteSelf runs "pItem_D". A new
 * item is read-only, and fails a catalog rule, when its owner differs from the current user's
 * owner, unless the flag SuppressCatalogOwnerValidation is set.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;
using VELVITO.Library.Core;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Abstract base whose derived types are expected to call Create, Fetch, Update and DeleteSelf.
    /// All of these share the static counter _lastNewIDItem and the rules registered in
    /// AddBusinessRules.
    /// </summary>
    [Serializable]
    public abstract class Item : BusinessBase<Item>, ILogChange
    {
        /// <summary>
        /// Has no public setter. Create sets it to a negative temporary number, and Fetch sets it
        /// from the stored row.
        /// </summary>
        public int IDItem // Key
        {
            get { return ReadProperty(IDItemProperty); }
        }
        protected static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem,
            new Key()
        );
        public int IDItemMain
        {
            get { return ReadProperty(IDItemMainProperty); }
        }
        protected static IPropertyInfo<int> IDItemMainProperty = RegisterProperty<int>(p => p.IDItemMain);
        public int IDItemFree
        {
            get { return ReadProperty(IDItemFreeProperty); }
        }
        protected static IPropertyInfo<int> IDItemFreeProperty = RegisterProperty<int>(p => p.IDItemFree,
            new Insert(false),
            new Update(false)
        );
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }
        protected static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, Resources.Item_IDType,
            new Update(false)
        );
        public int IDCatalog
        {
            get { return ReadProperty(IDCatalogProperty); }
            set { SetProperty(IDCatalogProperty, value); }
        }
        protected static IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog, Resources.Item_IDCatalog,
            new Update(false)
        );
        public int IDState
        {
            get { return ReadProperty(IDStateProperty); }
            set { SetProperty(IDStateProperty, value); }
        }
        protected static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, Resources.Item_IDState,
            new LogHistory("ITEM.IDSTATE", IDItemProperty)
        );
        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
        }
        protected static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner, Resources.Item_IDOwner,
            new Insert(false),
            new Update(false)
        );
        public int IDUserCreate
        {
            get { return ReadProperty(IDUserCreateProperty); }
        }
        protected static IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, Resources.Item_IDUserCreate,
            new Insert(false),
            new Update(false)
        );
        public int IDUserModify
        {
            get { return ReadProperty(IDUserModifyProperty); }
        }
        protected static IPropertyInfo<int> IDUserModifyProperty = RegisterProperty<int>(p => p.IDUserModify, Resources.Item_IDUserModify,
            new Insert(false),
            new Update(false)
        );
        public int Version
        {
            get { return ReadProperty(VersionProperty); }
        }
        protected static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, Resources.Object_Version,
            new Insert(false),
            new Update(false)
        );
        public int IDLanguage
        {
            get { return ReadProperty(IDLanguageProperty); }
        }
        protected static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
        public string ItemCode
        {
            get { return ReadProperty(ItemCodeProperty); }
            // If CanWriteProperty refuses ItemCode, the assignment is dropped with no error and
            // the old value stays.
            set { if (CanWriteProperty(ItemCodeProperty.Name)) { SetProperty(ItemCodeProperty, value); } }
        }
        /// <summary>
        /// When true, CanWriteProperty allows ItemCode to be written whatever the base permission
        /// says. Derived types can use this to set the code on an item that would otherwise be
        /// read-only.
        /// </summary>
        protected bool _suppressCanEditItemCode = false;
        protected static IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(p => p.ItemCode, Resources.Item_ItemCode,
            new Mapping("Code"), new LogHistory("ITEM.CODE", IDItemProperty)
        );
        public string Name
        {
            get { return ReadProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }
        protected static IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, Resources.Item_Name,
             new LogHistory("ITEM.NAME", IDItemProperty)
        );
        public string CreateUserName
        {
            get { return ReadProperty(CreateUserNameProperty); }
        }
        protected static IPropertyInfo<string> CreateUserNameProperty = RegisterProperty<string>(p => p.CreateUserName, Resources.Item_IDUserCreate,
            new Insert(false),
            new Update(false)
        );
        public string ModifyUserName
        {
            get { return ReadProperty(ModifyUserNameProperty); }
        }
        protected static IPropertyInfo<string> ModifyUserNameProperty = RegisterProperty<string>(p => p.ModifyUserName, Resources.Item_IDUserModify,
            new Insert(false),
            new Update(false)
        );
        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }
        protected static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.Item_CreateTime,
            new Insert(false),
            new Update(false)
        );
        public DateTime ModifyTime
        {
            get { return ReadProperty(ModifyTimeProperty); }
        }
        protected static IPropertyInfo<DateTime> ModifyTimeProperty = RegisterProperty<DateTime>(p => p.ModifyTime, Resources.Item_ModifyTime,
            new Insert(false),
            new Update(false)
        );
        /// <summary>
        /// Does not read the ItemFileCollection getter until FieldHasValue says the collection is
        /// loaded, so reading this property never starts the lazy load. It returns null when the
        /// files are not loaded, an empty string when they are loaded but none has a path, and
        /// otherwise the first non-empty FilePath.
        /// </summary>
        public string FilePathReport
        {
            get
            {
                if (FieldManager.FieldHasValue(ItemFileCollectionProperty))
                {
                    var file = ItemFileCollection.FirstOrDefault(f => !string.IsNullOrEmpty(f.FilePath));

                    if (file == null)
                        return string.Empty;
                    else
                        return file.FilePath;
                }
                else
                    return null;
            }
        }
        public int IDWarrantyType
        {
            get { return ReadProperty(IDWarrantyTypeProperty); }
            set { SetProperty(IDWarrantyTypeProperty, value); }
        }
        protected static IPropertyInfo<int> IDWarrantyTypeProperty = RegisterProperty<int>(p => p.IDWarrantyType, Resources.Item_IDWarrantyType);
        /// <summary>
        /// Changing this flag can change both IsReadOnly and the result of ValidateCatalogOwner.
        /// </summary>
        public bool SuppressCatalogOwnerValidation
        {
            get { return ReadProperty(SuppressCatalogOwnerValidationProperty); }
            // The value is stored with LoadProperty rather than SetProperty. The IDCatalog rules
            // are then re-run by hand, so the catalog-owner warning appears or clears at once to
            // match the new flag.
            set { LoadProperty(SuppressCatalogOwnerValidationProperty, value); ValidationRules.CheckRules(IDCatalogProperty); }
        }
        /// <summary>
        /// Besides Insert(false) and Update(false), this is also marked Fetch(false). Only Create
        /// (from the criteria) or the setter above give it a value.
        /// </summary>
        protected static IPropertyInfo<bool> SuppressCatalogOwnerValidationProperty = RegisterProperty<bool>(p => p.SuppressCatalogOwnerValidation,
            new Insert(false),
            new Update(false),
            new Fetch(false)
        );
        public ItemTextCollection ItemTextCollection
        {
            get { return ReadProperty<ItemTextCollection>(ItemTextCollectionProperty); }
        }
        protected static IPropertyInfo<ItemTextCollection> ItemTextCollectionProperty = RegisterProperty<ItemTextCollection>(p => p.ItemTextCollection);
        public ItemCodeCollection ItemCodeCollection
        {
            get { return ReadProperty<ItemCodeCollection>(ItemCodeCollectionProperty); }
        }
        protected static IPropertyInfo<ItemCodeCollection> ItemCodeCollectionProperty = RegisterProperty<ItemCodeCollection>(p => p.ItemCodeCollection);
        /// <summary>
        /// Loaded on first read. An existing item starts an async load keyed by IDItem. A new item
        /// gets a fresh collection at once, because nothing is stored for it yet. Fetch fills this
        /// property directly, so this branch mainly serves items that were created new.
        /// </summary>
        public ObjectFileCollection ItemFileCollection
        {
            get
            {
                if (ShouldLoadPropertyAsync(ItemFileCollectionProperty))
                {
                    if (!IsNew)
                        LoadPropertyAsync(ItemFileCollectionProperty, () => ObjectFileCollection.GetAsync(IDItem));
                    else
                        LoadProperty(ItemFileCollectionProperty, ObjectFileCollection.New(IDItem));
                }
                return ReadProperty(ItemFileCollectionProperty);
            }
        }
        protected static IPropertyInfo<ObjectFileCollection> ItemFileCollectionProperty = RegisterProperty<ObjectFileCollection>(p => p.ItemFileCollection);
        /// <summary>
        /// Same lazy pattern as ItemFileCollection, but for the URL collection.
        /// </summary>
        public ObjectURLCollection ItemURLCollection
        {
            get
            {
                if (ShouldLoadPropertyAsync(ItemURLCollectionProperty))
                {
                    if (!IsNew)
                        LoadPropertyAsync(ItemURLCollectionProperty, () => ObjectURLCollection.GetAsync(IDItem));
                    else
                        LoadProperty(ItemURLCollectionProperty, ObjectURLCollection.New(IDItem));
                }
                return ReadProperty(ItemURLCollectionProperty);
            }
        }
        protected static IPropertyInfo<ObjectURLCollection> ItemURLCollectionProperty = RegisterProperty<ObjectURLCollection>(p => p.ItemURLCollection);
        /// <summary>
        /// History follows the same lazy pattern. A new item gets ObjectHistory.Empty(). Fetch does
        /// not preload history, so for fetched items this getter always starts the async load on
        /// first access.
        /// </summary>
        public ObjectHistory ObjectHistory
        {
            get
            {
                if (ShouldLoadPropertyAsync(ObjectHistoryProperty))
                {
                    if (!IsNew)
                        LoadPropertyAsync(ObjectHistoryProperty, () => ObjectHistory.GetAsync(IDItem));
                    else
                        LoadProperty(ObjectHistoryProperty, ObjectHistory.Empty());
                }
                return ReadProperty(ObjectHistoryProperty);
            }
        }
        protected static IPropertyInfo<ObjectHistory> ObjectHistoryProperty = RegisterProperty<ObjectHistory>(p => p.ObjectHistory);

        protected bool _fetchChildAsync = true;

        #region Are You Dirty Methods

        /// <summary>
        /// Adds an ownership check on top of the base flag. For example, with IDOwner 5 and a
        /// current user whose IDOwner is 9, the item is read-only unless
        /// SuppressCatalogOwnerValidation is true. The setter only changes the base flag, so it
        /// cannot clear the ownership part.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return base.IsReadOnly ||
                    (!SuppressCatalogOwnerValidation && ReadProperty(IDOwnerProperty) != ApplicationContext.User.Identity.IDOwner);
            }
            set { base.IsReadOnly = value; }
        }

        public LogType LogType
        {
            get { return LogType.Change; }
        }

        #endregion

        /// <summary>
        /// Only ItemCode gets special handling. For every other property the base answer is
        /// returned unchanged.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            bool canWrite = base.CanWriteProperty(propertyName);

            if (propertyName == ItemCodeProperty.Name && _suppressCanEditItemCode)
            {
                canWrite = true;
            }

            return canWrite;
        }

        /// <summary>
        /// Rules without an explicit severity use the library's default severity. The length limits
        /// are warnings, while the required values are errors.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDObjectTypeProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDCatalogProperty), RuleSeverity.Error);
            // Registered as a warning, so a catalog owned by someone else is flagged but does not
            // reach Error level.
            ValidationRules.AddRule(ValidateCatalogOwner, new RuleArgs(IDCatalogProperty), RuleSeverity.Warning);
            ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(ItemCodeProperty), RuleSeverity.Error);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ItemCodeProperty, 50), RuleSeverity.Warning);
            // ItemCodeExists is registered at Information severity only.
            ValidationRules.AddRule(ItemCodeExists.Execute, new RuleArgs(ItemCodeProperty), RuleSeverity.Information);
            ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(NameProperty), RuleSeverity.Error);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NameProperty, 255), RuleSeverity.Warning);
            // Makes a change to IDCatalog re-run the ItemCode rules too, including ItemCodeExists.
            // This keeps the code check current when the catalog changes.
            ValidationRules.AddDependentProperty(IDCatalogProperty, ItemCodeProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDLanguageProperty));
        }

        /// <summary>
        /// Int32.MinValue counts as "no catalog chosen" and is skipped, along with targets that are
        /// not an Item and items with the flag set. Only new items are checked. For example, if a
        /// new item points at a catalog whose entry has IDOwner 7 and the user's IDOwner is 3, the
        /// rule fails with Item_IDCatalogOwnerErrorText. An existing item in the same state passes.
        /// </summary>
        protected static RuleResult ValidateCatalogOwner(object target, RuleArgs e)
        {
            RuleResult result = true;

            Item i = target as Item;
            if (i != null && i.IDCatalog != Int32.MinValue && !i.SuppressCatalogOwnerValidation)
            {
                // The catalog entry is looked up in the "CatalogDialX" dial by its "ID" column,
                // using the item's IDCatalog.
                var row = (CatalogDialEntry)ToolSupport.GetDial("CatalogDialX").GetEntry("ID", i.IDCatalog);

                if (i.IsNew && row.IDOwner != ApplicationContext.User.Identity.IDOwner)
                    result = false;

                if (!result.Result)
                    return RuleResult.Failure(Resources.Item_IDCatalogOwnerErrorText);
            }

            return result;
        }

        #region Constructor

        protected Item() { }

        protected Item(SerializationInfo info, StreamingContext context) //serialization support
            : base(info, context)
        {
        }

        #region IDLanguage

        /// <summary>
        /// An empty or null LanguageCode in the criteria falls back to
        /// LanguageSupport.GetLanguageCode(). Either way the code is then turned into a language
        /// id.
        /// </summary>
        protected int GetIDLanguage(Criteria criteria)
        {
            return LanguageSupport.GetIDLanguage(String.IsNullOrEmpty(criteria.LanguageCode) ? LanguageSupport.GetLanguageCode() : criteria.LanguageCode);
        }
        #endregion

        /// <summary>
        /// The order of these loads matters. The flag is stored before IDCatalog so that the final
        /// CheckRules sees it. IDItem and IDLanguage are stored before the child collections are
        /// built from them. The item starts in state New and is owned by the current user's owner.
        /// </summary>
        protected virtual void Create(Criteria criteria)
        {
            int idLanguage = GetIDLanguage(criteria);
            LoadProperty(SuppressCatalogOwnerValidationProperty, criteria.SuppressCatalogOwnerValidation);
            // Pre-decrementing the static counter gives -1 to the first new item in the process,
            // -2 to the next, and so on. Every Item subclass shares this counter, so temporary
            // keys never collide with each other or with positive stored keys.
            LoadProperty(IDItemProperty, --_lastNewIDItem);
            LoadProperty(IDItemMainProperty, criteria.IDItemMain);
            LoadProperty(IDCatalogProperty, criteria.IDCatalog);
            LoadProperty(IDOwnerProperty, ApplicationContext.User.Identity.IDOwner);
            LoadProperty(IDStateProperty, (int)BRATEREX.Library.Properties.StateAppEnum.New);
            LoadProperty(IDLanguageProperty, idLanguage);
            // Only the code and text collections are built here. Files, URLs and history are
            // created lazily by their getters.
            LoadProperty(ItemCodeCollectionProperty, ItemCodeCollection.Get(IDItem, true, false));
            LoadProperty(ItemTextCollectionProperty, ItemTextCollection.Get(IDItem, IDLanguage));
            // Runs every rule once. A freshly created item therefore already reports the missing
            // ItemCode, Name and other required values.
            ValidationRules.CheckRules();
        }

        #region Data Access

        /// <summary>
        /// Static, so it lives for the whole process and is shared across all instances.
        /// </summary>
        private static int _lastNewIDItem;

        /// <summary>
        /// A positive criteria.IDLanguage wins. Otherwise the language comes from the criteria's
        /// LanguageCode or the current language.
        /// </summary>
        protected virtual void Fetch(Criteria criteria)
        {
            int idLanguage = criteria.IDLanguage > 0 ? criteria.IDLanguage : GetIDLanguage(criteria);

            int idItem = criteria.IDItem;
            // Int32.MinValue in the criteria means "reload this item", using the IDItem already
            // held.
            if (idItem == Int32.MinValue) idItem = IDItem;

            var parameters = new DataMap(2);
            parameters.Add("IDItem", idItem);
            parameters.Add("IDLanguage", idLanguage);

            Fetch("pItem_S", parameters, -1);

            // The children are loaded after the main row because they need IDItem and IsReadOnly,
            // and IsReadOnly depends on the IDOwner just fetched. Loading them here also stops the
            // lazy getters for files and URLs from loading them again.
            LoadProperty(ItemCodeCollectionProperty, ItemCodeCollection.Get(IDItem, true, IsReadOnly));
            LoadProperty(ItemTextCollectionProperty, ItemTextCollection.Get(IDItem, IsReadOnly, IDLanguage));
            LoadProperty(ItemFileCollectionProperty, ObjectFileCollection.Get(IDItem, IsReadOnly));
            LoadProperty(ItemURLCollectionProperty, ObjectURLCollection.Get(IDItem, IsReadOnly));

            // Marks the object as persisted, so a later Update takes the modify path rather than
            // the create path.
            MarkOld();
        }

        /// <summary>
        /// A clean object is skipped. Otherwise the main row is saved first, then the loaded
        /// children are saved with the item's IDItem, then ItemDescendantRelatedFill runs, and last
        /// the object is marked old.
        /// </summary>
        public virtual void Update()
        {
            if (!IsDirty) return;

            if (IsNew && IDState == (int)StateAppEnum.New)
                IDState = (int)StateAppEnum.WaitingStnd; //atualiza status de novo para aguardando homologação

            var parameters = new DataMap(3);
            // The CreateTime or ModifyTime parameter is added with a DateTime type but a null
            // value. The code below reads it back as the time stamped by the save, so this order
            // must not change.
            if (IsNew)
                parameters.Add(new ValueTuple<string, Type>("CreateTime", typeof(DateTime)), null);
            else
                parameters.Add(new ValueTuple<string, Type>("ModifyTime", typeof(DateTime)), null);

            parameters.Add("IDUser", ApplicationContext.User.Identity.IDUser);

            // The current Version is sent when it has been loaded. Otherwise a typed null goes in
            // its place, so the parameter is always present.
            if (FieldManager.FieldHasValue(VersionProperty))
                parameters.Add("Version", Version);
            else
                parameters.Add(new ValueTuple<string, Type>("Version", typeof(int)), null);

            Update("pItem_IU", parameters, -1, true);

            if (IsNew)
            {
                LoadProperty(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);
                // This cast assumes the save filled CreateTime. A null left there would make the
                // unboxing cast throw.
                LoadProperty(CreateTimeProperty, (DateTime)parameters["CreateTime"]);
            }
            else
            {
                LoadProperty(IDUserModifyProperty, ApplicationContext.User.Identity.IDUser);
                LoadProperty(ModifyTimeProperty, (DateTime)parameters["ModifyTime"]);
            }

            // Version is stored only when the save returned an int. Otherwise the property keeps
            // its old state.
            if (parameters["Version"] is int i)
                LoadProperty(VersionProperty, i);

            // Only collections that were actually loaded are saved. Children never touched, such
            // as files that were never read, are left alone. Each one is given IDItem as it stands
            // after the main save.
            if (FieldManager.FieldHasValue(ItemCodeCollectionProperty))
            {
                ItemCodeCollection.IDItem = IDItem;
                ItemCodeCollection.Update();
            }

            if (FieldManager.FieldHasValue(ItemTextCollectionProperty))
            {
                ItemTextCollection.IDItem = IDItem;
                ItemTextCollection.Update();
            }

            if (FieldManager.FieldHasValue(ItemFileCollectionProperty))
            {
                ItemFileCollection.IDObject = IDItem;
                ItemFileCollection.Update();
            }

            if (FieldManager.FieldHasValue(ItemURLCollectionProperty))
            {
                ItemURLCollection.IDObject = IDItem;
                ItemURLCollection.Update();
            }

            // Runs after all children are saved, with the final IDItem.
            ItemDescendantRelatedFill.Execute(IDItem);
            // Must come after the children so the object stays new until the whole save completes.
            MarkOld();
        }

        /// <summary>
        /// Does nothing unless the object is dirty and already persisted. Version is passed the
        /// same way as in Update.
        /// </summary>
        protected virtual void DeleteSelf()
        {
            if (!IsDirty || IsNew)
                return;

            var parameters = new DataMap(3);
            parameters.Add("IDItem", ReadProperty(IDItemProperty));
            parameters.Add("IDUser", ApplicationContext.User.Identity.IDUser);
            if (FieldManager.FieldHasValue(VersionProperty))
                parameters.Add("Version", ReadProperty(VersionProperty));
            else
                parameters.Add(new ValueTuple<string, Type>("Version", typeof(int)), null);

            // Runs the delete procedure through the registered IPersister service, not through the
            // base Update path.
            AvalancheX.Services.ServiceProvider.GetService<IPersister>().Execute("pItem_D", parameters);
            Delete();

            // After deletion the item is given the Delete state and marked new. CanDelete then
            // returns false for it, and a later Update would take the create path.
            LoadProperty(IDStateProperty, (int)BRATEREX.Library.Properties.StateAppEnum.Delete);
            MarkNew();
        }

        /// <summary>
        /// Deletion is allowed only for writable, persisted items that are not already in the
        /// Delete state.
        /// </summary>
        public bool CanDelete()
        {
            return !IsReadOnly && !IsNew && IDState != (int)BRATEREX.Library.Properties.StateAppEnum.Delete;
        }

        #endregion

        /// <summary>
        /// Carries the inputs for Create and Fetch. Its properties have non-public setters and are
        /// filled only by its constructors.
        /// </summary>
        [Serializable]
        protected class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Used for fetching. An idItem of Int32.MinValue makes Fetch reuse the item's current
            /// IDItem, and an idLanguage of 0 or less makes it derive the language instead.
            /// </summary>
            public Criteria(int idItem, int idLanguage)
                : base()
            {
                IDItem = idItem;
                IDLanguage = idLanguage;
            }

            /// <summary>
            /// Used for creating. idItemMain defaults to Int32.MinValue, and the empty default
            /// languageCode makes GetIDLanguage use the current language.
            /// </summary>
            public Criteria(int idCatalog, bool suppressCatalogOwnerValidation, int idItemMain = Int32.MinValue, string languageCode = "")
                : base()
            {
                IDCatalog = idCatalog;
                SuppressCatalogOwnerValidation = suppressCatalogOwnerValidation;
                IDItemMain = idItemMain;
                LanguageCode = languageCode;
            }

            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }

            #region Properties

            public int IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                protected set { LoadProperty(IDItemProperty, value); }
            }
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

            public int IDCatalog
            {
                get { return ReadProperty(IDCatalogProperty); }
                private set { LoadProperty(IDCatalogProperty, value); }
            }
            private static IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);

            public bool SuppressCatalogOwnerValidation
            {
                get { return ReadProperty(SuppressCatalogOwnerValidationProperty); }
                protected set { LoadProperty(SuppressCatalogOwnerValidationProperty, value); }
            }
            private static IPropertyInfo<bool> SuppressCatalogOwnerValidationProperty = RegisterProperty<bool>(p => p.SuppressCatalogOwnerValidation);

            public int IDItemMain
            {
                get { return ReadProperty(IDItemMainProperty); }
                private set { LoadProperty(IDItemMainProperty, value); }
            }
            private static IPropertyInfo<int> IDItemMainProperty = RegisterProperty<int>(p => p.IDItemMain);

            public string LanguageCode
            {
                get { return ReadProperty(LanguageCodeProperty); }
                private set { LoadProperty(LanguageCodeProperty, value); }
            }
            private static IPropertyInfo<string> LanguageCodeProperty = RegisterProperty<string>(p => p.LanguageCode);

            public int IDLanguage
            {
                get { return ReadProperty(IDLanguageProperty); }
                protected set { LoadProperty(IDLanguageProperty, value); }
            }
            private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
            #endregion
        }

        #endregion
    }
}
