/*
 * Defines an editable article business object that extends Article with child collections for
 * units, catalog hierarchy, attributes, nets, properties, sales and purchase taxes, item links,
 * contacts and price list details. The factory methods build criteria objects and either run
 * Create or Fetch directly on the server or send them through the DataPortal. DataPortalCreate and
 * DataPortalFetch then route to Create or Fetch, which load the children eagerly or leave most of
 * them to lazy getters, depending on the criteria's FetchChildrenAsync flag. Update saves the item
 * first, then each child that was actually loaded, stamping it with the item's IDItem. A single
 * validation rule keeps the item invalid until every tax business type of the catalog owner
 * country has a selected tax.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Validation;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Core;
using VELVITO.Library.Item;
using VELVITO.Library.PriceList;
using static VELVITO.Library.Purchase.SupplierItemBySupplierSelect;
using DataPortal = AvalancheX.Transport.Client.DataPortal;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Across this class, int.MinValue marks an ID as not set: catalog, archetype, main item and
    /// owner country are all compared against it rather than against zero or null.
    /// </summary>
    [Serializable]
    public class ArticleEdit : Article
    {
        #region Business Properties And Methods

        // Item Property Define 
        protected static IPropertyInfo<ItemUnitDefault> ItemUnitDefaultProperty = RegisterProperty<ItemUnitDefault>(p => ((ArticleEdit)p).ItemUnitDefault);
        /// <summary>
        /// Each child collection is held in a managed field, so FieldManager.FieldHasValue tells
        /// whether it was ever loaded; Update relies on this to skip children that were never read.
        /// </summary>
        protected static IPropertyInfo<ItemHierarchyCollection> ItemHierarchyCollectionProperty = RegisterProperty<ItemHierarchyCollection>(p => ((ArticleEdit)p).ItemHierarchyCollection);
        /// <summary>
        /// Holds the sales-side taxes (EVatTaxBizType.SALE); both IsValidVAT and ResolveTaxRate
        /// read only this collection.
        /// </summary>
        protected static IPropertyInfo<ItemTaxCollection> ItemTaxVATCollectionProperty = RegisterProperty<ItemTaxCollection>(p => ((ArticleEdit)p).ItemTaxVATCollection);
        /// <summary>
        /// Holds the purchase-side taxes (EVatTaxBizType.PURCHASE), which use the same collection
        /// type as the sales taxes.
        /// </summary>
        protected static IPropertyInfo<ItemTaxCollection> ItemTaxPHECollectionProperty = RegisterProperty<ItemTaxCollection>(p => ((ArticleEdit)p).ItemTaxPHECollection);
        protected static IPropertyInfo<ItemLinks> ItemLinksProperty = RegisterProperty<ItemLinks>(p => ((ArticleEdit)p).ItemLinks);
        protected static IPropertyInfo<ItemLinkCollection> ItemLinkCollectionProperty = RegisterProperty<ItemLinkCollection>(p => ((ArticleEdit)p).ItemLinkCollection);
        protected static IPropertyInfo<ObjectAttributeTreeCollection> ObjectAttributeTreeCollectionProperty = RegisterProperty<ObjectAttributeTreeCollection>(p => ((ArticleEdit)p).ObjectAttributeTreeCollection);
        protected static IPropertyInfo<ItemNetCollection> ItemNetCollectionProperty = RegisterProperty<ItemNetCollection>(p => ((ArticleEdit)p).ItemNetCollection);
        protected static IPropertyInfo<ItemPropCollection> ItemPropCollectionProperty = RegisterProperty<ItemPropCollection>(p => ((ArticleEdit)p).ItemPropCollection);
        protected static IPropertyInfo<ItemContactCollection> ItemContactCollectionProperty = RegisterProperty<ItemContactCollection>(p => ((ArticleEdit)p).ItemContactCollection);
        protected static IPropertyInfo<PriceListItemDetailCollection> PriceListItemDetailCollectionProperty = RegisterProperty<PriceListItemDetailCollection>(p => ((ArticleEdit)p).PriceListItemDetailCollection);
        /// <summary>
        /// IsValidVAT is registered as a property so the AtLeastOneVATIsSelected rule has a
        /// property to attach to, and so OnPropertyChanged can raise a change for it; its Insert
        /// and Update metadata are both given false.
        /// </summary>
        protected static IPropertyInfo<bool> IsValidVATProperty = RegisterProperty<bool>(p => ((ArticleEdit)p).IsValidVAT, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        /// <summary>
        /// Caches the owner country of the current catalog; int.MinValue means it has not been
        /// looked up yet, and a change of IDCatalog resets it to that value.
        /// </summary>
        int _idOwnerCountry = int.MinValue;

        /// <summary>
        /// The archetype is not stored on the item itself but in the hierarchy entry for this item
        /// whose role code is CATEGORYPROP, so reading or writing it goes through
        /// ItemHierarchyCollection.
        /// </summary>
        private int IDArchetype
        {
            get
            {
                int idArchetype = int.MinValue;
                // Reading ItemHierarchyCollection can start its lazy load, and it stays without a
                // value while IDCatalog is unset, so the null check covers both cases.
                if (this.ItemHierarchyCollection != null)
                {
                    ItemHierarchy itemHierarchy = this.ItemHierarchyCollection.FirstOrDefault(h => h.IDItem == IDItem && h.HierarchyRoleCode == "CATEGORYPROP");
                    // An entry that exists but still holds int.MinValue is treated the same as a
                    // missing entry, so the getter returns int.MinValue either way.
                    if (itemHierarchy != null && itemHierarchy.IDHierarchy != int.MinValue)
                        idArchetype = itemHierarchy.IDHierarchy;
                }

                return idArchetype;
            }
            set
            {
                // When there is no collection or no CATEGORYPROP entry for this item, the value is
                // silently dropped; Create therefore needs the hierarchy loaded before it assigns
                // an archetype.
                if (this.ItemHierarchyCollection != null)
                {
                    ItemHierarchy itemHierarchy = this.ItemHierarchyCollection.FirstOrDefault(h => h.IDItem == IDItem && h.HierarchyRoleCode == "CATEGORYPROP");
                    if (itemHierarchy != null)
                        itemHierarchy.IDHierarchy = value;
                }
            }
        }

        /// <summary>
        /// 詳細データ参照クラスのインスタンス、シリアライズ化対象
        /// </summary>
        public ItemUnitDefault ItemUnitDefault
        {
            get
            {
                // Loads only when the property is due for loading and has no value yet, so a unit
                // default already placed by Create or Fetch is never replaced by the lazy load.
                if (this.ShouldLoadPropertyAsync(ItemUnitDefaultProperty) &&
                    !this.FieldManager.FieldHasValue(ItemUnitDefaultProperty))
                    this.LoadPropertyAsync(ItemUnitDefaultProperty, () => { return VELVITO.Library.Item.ItemUnitDefault.GetAsync(this.IDItem, this.IDObjectType, IsReadOnly, this.IDCatalog); });

                return this.ReadProperty(ItemUnitDefaultProperty);
            }
        }

        /// <summary>
        /// 詳細データ参照クラスのインスタンス、シリアライズ化対象
        /// </summary>
        public ItemHierarchyCollection ItemHierarchyCollection
        {
            get
            {
                // Without a catalog there is no hierarchy to load, so the getter just reads the
                // field, which may then hold no collection.
                if ((this.IDCatalog != int.MinValue) &&
                    this.ShouldLoadPropertyAsync(ItemHierarchyCollectionProperty))
                    this.LoadPropertyAsync(ItemHierarchyCollectionProperty, () => { return VELVITO.Library.Item.ItemHierarchyCollection.GetAsync(this.IDCatalog, this.IDItem, IsReadOnly, this.IDLanguage); });

                return this.ReadProperty(ItemHierarchyCollectionProperty);
            }
        }

        /// <summary>
        /// 詳細データ参照クラスのインスタンス、シリアライズ化対象
        /// </summary>
        public ItemTaxCollection ItemTaxVATCollection
        {
            get
            {
                // The FieldHasValue check keeps the collection loaded in Create or Fetch, so a
                // getter call does not replace taxes the user has already selected.
                if (this.ShouldLoadPropertyAsync(ItemTaxVATCollectionProperty) &&
                    !this.FieldManager.FieldHasValue(ItemTaxVATCollectionProperty))
                    this.LoadPropertyAsync(ItemTaxVATCollectionProperty, () => { return ItemTaxCollection.GetAsync(this.IDItem, (int)EVatTaxBizType.SALE, this.IsNew, IsReadOnly); });

                return this.ReadProperty(ItemTaxVATCollectionProperty);
            }
        }

        /// <summary>
        /// 詳細データ参照クラスのインスタンス、シリアライズ化対象
        /// </summary>
        public ItemTaxCollection ItemTaxPHECollection
        {
            get
            {
                // The load is started asynchronously and the getter returns at once with the
                // field's current content, which may still be empty until the load finishes.
                if (this.ShouldLoadPropertyAsync(ItemTaxPHECollectionProperty))
                    this.LoadPropertyAsync(ItemTaxPHECollectionProperty, () => { return ItemTaxCollection.GetAsync(this.IDItem, (int)EVatTaxBizType.PURCHASE, this.IsNew, IsReadOnly); });

                return this.ReadProperty(ItemTaxPHECollectionProperty);
            }
        }

        /// <summary>
        /// 詳細データ参照クラスのインスタンス、シリアライズ化対象
        /// </summary>
        public ItemLinks ItemLinks
        {
            get
            {
                // A new item has nothing stored to fetch, so its links are created in memory at
                // once; an existing item gets them through an async load.
                if (this.ShouldLoadPropertyAsync(ItemLinksProperty))
                    if (!this.IsNew)
                        this.LoadPropertyAsync(ItemLinksProperty, () => { return VELVITO.Library.Item.ItemLinks.GetAsync(this.IDItem, this.IDObjectType, IsReadOnly); });
                    else
                        this.LoadProperty(ItemLinksProperty, VELVITO.Library.Item.ItemLinks.New(this.IDItem, IDObjectType));

                return this.ReadProperty(ItemLinksProperty);
            }
        }

        /// <summary>
        /// 詳細データ参照クラスのインスタンス、シリアライズ化対象
        /// </summary>
        public ItemLinkCollection ItemLinkCollection
        {
            get
            {
                // The collection is always built or fetched for the Superior_Inferior link type
                // and with a null final argument, whether the item is new or existing.
                if (this.ShouldLoadPropertyAsync(ItemLinkCollectionProperty))
                    if (!this.IsNew)
                        this.LoadPropertyAsync(ItemLinkCollectionProperty, () => { return VELVITO.Library.Item.ItemLinkCollection.GetAsync((int)ItemLinkTypeValue.Superior_Inferior, this.IDItem, this.IDObjectType, IsReadOnly, false, null); });
                    else
                        this.LoadProperty(ItemLinkCollectionProperty, VELVITO.Library.Item.ItemLinkCollection.New((int)ItemLinkTypeValue.Superior_Inferior, this.IDItem, this.IDObjectType, null));

                return this.ReadProperty(ItemLinkCollectionProperty);
            }
        }

        /// <summary>
        /// No lazy load here: only Create and Fetch fill this field, so it is populated only after
        /// one of them has run.
        /// </summary>
        public ObjectAttributeTreeCollection ObjectAttributeTreeCollection
        {
            get
            {
                return this.ReadProperty(ObjectAttributeTreeCollectionProperty);
            }
        }

        /// <summary>
        /// Like the attribute tree, this collection is filled only by Create and Fetch and has no
        /// lazy load of its own.
        /// </summary>
        public ItemNetCollection ItemNetCollection
        {
            get
            {
                return this.ReadProperty(ItemNetCollectionProperty);
            }
        }
        public ItemPropCollection ItemPropCollection
        {
            get
            {
                if (this.ShouldLoadPropertyAsync(ItemPropCollectionProperty))
                {
                    this.ItemHierarchyCollection?.FirstOrDefault(h => h.IDItem == IDItem && h.HierarchyRoleCode == "CATEGORYPROP");
                    // A new item with no archetype has no stored properties to read, so an empty
                    // collection is built at once; in every other case the properties are fetched
                    // for the current IDArchetype, which is read again when the deferred load
                    // actually runs.
                    if (this.IsNew && (IDArchetype == int.MinValue))
                        this.LoadProperty(ItemPropCollectionProperty, VELVITO.Library.Item.ItemPropCollection.New(IDItem, IDLanguage));
                    else
                        this.LoadPropertyAsync(ItemPropCollectionProperty, () => { return VELVITO.Library.Item.ItemPropCollection.GetAsync(IDItem, IsReadOnly, IDLanguage, IDArchetype); });
                }

                return this.ReadProperty(ItemPropCollectionProperty);
            }
        }

        public ItemContactCollection ItemContactCollection
        {
            get
            {
                // Same split as the links: a new item gets an empty contact collection in memory,
                // and an existing one is loaded asynchronously.
                if (this.ShouldLoadPropertyAsync(ItemContactCollectionProperty))
                    if (!this.IsNew)
                        this.LoadPropertyAsync(ItemContactCollectionProperty, () => { return VELVITO.Library.Item.ItemContactCollection.GetAsync(this.IDItem, IsReadOnly); });
                    else
                        this.LoadProperty(ItemContactCollectionProperty, VELVITO.Library.Item.ItemContactCollection.New(this.IDItem));

                return this.ReadProperty(ItemContactCollectionProperty);
            }
        }

        public PriceListItemDetailCollection PriceListItemDetailCollection
        {
            get
            {
                // Returning early once the field has a value means the pricing lookup below runs
                // at most once per loaded collection.
                if (this.FieldManager.FieldHasValue(PriceListItemDetailCollectionProperty))
                    return this.ReadProperty(PriceListItemDetailCollectionProperty);

                // The lookup uses the current user's branch, today's date from
                // DateTimeSupport.CESTToday, the item name and the tax rate from ResolveTaxRate,
                // so for a new item the prices depend on which sales VAT is selected when this
                // getter first runs.
                if (this.ShouldLoadPropertyAsync(PriceListItemDetailCollectionProperty))
                    this.LoadPropertyAsync(PriceListItemDetailCollectionProperty, () => { return PriceListItemDetailCollection.GetAsync(AvalancheX.ApplicationContext.User.Identity.IDBranch, this.IDItem, DateTimeSupport.CESTToday, this.Name, true, this.ResolveTaxRate(), int.MinValue); });

                return this.ReadProperty(PriceListItemDetailCollectionProperty);
            }
        }

        /// <summary>
        /// Returns the rate of the selected sales VAT for the owner country, but only for a new
        /// item; an existing item, or a new one with no matching selected tax, yields
        /// decimal.MinValue.
        /// </summary>
        protected decimal ResolveTaxRate()
        {
            decimal taxRate = decimal.MinValue;
            if (this.IsNew)
            {
                // The filter needs all four conditions at once: selected, SALE business type, VAT
                // tax type and the catalog owner country; FirstOrDefault takes the first match if
                // several are selected.
                ItemTax itemTax = this.ItemTaxVATCollection.FirstOrDefault(t => t.Selected && t.IDTaxBizType == (int)EVatTaxBizType.SALE && t.IDTaxType == (int)EVatTaxType.VAT && t.IDCountry == this.IDOwnerCountry);
                if (itemTax != null)
                    taxRate = itemTax.TaxRate;
            }

            return taxRate;
        }

        /// <summary>
        /// カタログ子品目紐付けが持つ付属品紐付け(品目間紐付け)の有効性
        /// </summary>
        public bool IsItemLinkValid
        {
            get
            {
                // True when links were never loaded, when the loaded collection is empty, or when
                // the VAT selection is valid; for example, three loaded links with no VAT selected
                // give false.
                return !this.FieldManager.FieldHasValue(ItemLinkCollectionProperty) ||
                    (this.ItemLinkCollection.Count == 0) ||
                    this.IsValidVAT;
            }
        }

        /// <summary>
        /// 入力または表示の可否
        /// </summary>
        public bool IsItemContactCollectionVisible
        {
            // Contacts can be edited or shown only while the item itself is not read-only.
            get { return !this.IsReadOnly; }
        }

        /// <summary>
        /// カタログ所管国
        /// </summary>
        private int IDOwnerCountry
        {
            get
            {
                // The owner country is looked up once per catalog from the CatalogDialX dial entry
                // whose ID equals IDCatalog, and the result is cast to int; later calls reuse the
                // cached value until IDCatalog changes.
                if (this._idOwnerCountry == int.MinValue)
                    this._idOwnerCountry = (int)ToolSupport.GetDial("CatalogDialX").GetEntry("ID", this.IDCatalog).GetPropertyValue("IDOwnerCountry");

                return this._idOwnerCountry;
            }
        }

        /// <summary>
        /// 所管国のVATが1つ以上選択されているか
        /// </summary>
        public bool IsValidVAT
        {
            get
            {
                // Without loaded sales taxes the VAT state is unknown and reported as invalid;
                // this property never loads the collection itself.
                if (this.FieldManager.FieldHasValue(ItemTaxVATCollectionProperty))
                {
                    // A missing catalog means no owner country can be found, so the check fails
                    // before the dial lookup is reached.
                    if (this.IDCatalog == int.MinValue) return false;

                    var taxList = this.ItemTaxVATCollection.Where(i => i.IDCountry == this.IDOwnerCountry);

                    bool isSelected = false;

                    // Taxes of the owner country are grouped by business type, and every group
                    // must contain at least one selected tax; the loop stops at the first group
                    // with none selected.
                    foreach (var items in taxList.GroupBy(i => i.IDTaxBizType))
                    {
                        isSelected = items.Any(i => i.Selected == true);

                        // Example: groups A with one selected tax and B with none give true after
                        // A, then false after B, and the loop exits with false; a single group
                        // with a selected tax gives true.
                        if (!isSelected) break;
                    }

                    // When the owner country has no taxes at all the loop never runs and
                    // isSelected keeps its initial false, so an empty list counts as invalid.
                    return isSelected;     // すべてがFalseであった場合はメッセージ表示

                }
                return false;
            }
        }

        /// <summary>
        /// プロパティが変更された時
        /// </summary>
        /// <param name="propertyName">The name of property changed.</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Reacts to particular property changes before passing every name on to the base
            // implementation, which therefore still sees all of them.
            switch (propertyName)
            {
                case "IDCatalog":
                    // Reading ItemUnitDefault here can start its lazy load, and the unit default
                    // then receives the new catalog ID.
                    this.ItemUnitDefault.IDCatalog = this.IDCatalog;
                    // Clearing the cache makes the next IDOwnerCountry read look up the new
                    // catalog's owner country instead of the previous one.
                    this._idOwnerCountry = int.MinValue;
                    // The VAT check depends on the owner country, so a change notice is raised for
                    // IsValidVAT after every catalog change.
                    OnPropertyChanged(IsValidVATProperty);
                    break;
                case "ItemUnitDefault":
                    // When a child is loaded or replaced, it takes over the parent's read-only
                    // state so the whole object graph stays consistent.
                    this.ReadProperty(ItemUnitDefaultProperty).IsReadOnly = this.IsReadOnly;
                    break;
                case "ItemHierarchyCollection":
                    this.ReadProperty(ItemHierarchyCollectionProperty).IsReadOnly = this.IsReadOnly;
                    break;
                case "ItemPropCollection":
                    this.ReadProperty(ItemPropCollectionProperty).IsReadOnly = this.IsReadOnly;
                    break;
            }

            base.OnPropertyChanged(propertyName);
        }

        // The business rules Implementations By Object
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // The rule is bound to IsValidVATProperty, so any failure message is attached to that
            // property.
            this.ValidationRules.AddRule(AtLeastOneVATIsSelected, new RuleArgs(IsValidVATProperty));
        }

        private static RuleResult AtLeastOneVATIsSelected(object target, RuleArgs e)
        {
            // The target is cast with as and used straight away, so the rule only works for
            // ArticleEdit instances.
            if (!(target as ArticleEdit).IsValidVAT)
                return RuleResult.Failure(Resources.ItemTax_AtLeastOneVATIsSelected);

            return true;
        }

        #endregion

        #region Factory Methods By Object

        /// <summary>
        /// Factory method. 新規の反映品目を作成します。
        /// </summary>
        public static ArticleEdit New(int idCatalog, bool isArticleAssortmentDefault)
        {
            // On the server the object is built and created in place; anywhere else the criteria
            // go through the DataPortal, which leads to DataPortalCreate and then Create.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                ArticleEdit item = new ArticleEdit();
                // Goes through the two-argument CriteriaNew constructor, so there is no supplier
                // result, no archetype, and children are left to the lazy getters.
                item.Create(new ArticleEdit.CriteriaNew(idCatalog, isArticleAssortmentDefault));
                return item;
            }
            else
                return DataPortal.Create<ArticleEdit>(new ArticleEdit.CriteriaNew(idCatalog, isArticleAssortmentDefault));
        }

        /// <summary>
        /// NewAsync
        /// </summary>
        public static Task<ArticleEdit> NewAsync(int idCatalog, bool isArticleAssortmentDefault)
        {
            // The async variants always use the DataPortal, whatever the execution location.
            return DataPortal.CreateAsync<ArticleEdit>(new ArticleEdit.CriteriaNew(idCatalog, isArticleAssortmentDefault));
        }

        /// <summary>
        /// Factory method. 選択結果を基に新規のArticleEdit品目を作成します。
        /// </summary>
        public static ArticleEdit New(int idCatalog, bool isArticleAssortmentDefault, VELVITO.Library.Purchase.SupplierItemBySupplierSelect.SupplierItemBySupplierSelectResult result)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                ArticleEdit item = new ArticleEdit();
                // The supplier selection result travels inside the criteria, and Create uses it to
                // preset the hierarchy when it has a result for the catalog.
                item.Create(new ArticleEdit.CriteriaNew(idCatalog, isArticleAssortmentDefault, result, string.Empty));
                return item;
            }
            else
                return DataPortal.Create<ArticleEdit>(new ArticleEdit.CriteriaNew(idCatalog, isArticleAssortmentDefault, result, string.Empty));
        }

        /// <summary>
        /// NewAsync
        /// </summary>
        public static Task<ArticleEdit> NewAsync(int idCatalog, bool isArticleAssortmentDefault, VELVITO.Library.Purchase.SupplierItemBySupplierSelect.SupplierItemBySupplierSelectResult result)
        {
            return DataPortal.CreateAsync<ArticleEdit>(new ArticleEdit.CriteriaNew(idCatalog, isArticleAssortmentDefault, result, string.Empty));
        }

        /// <summary>
        /// Factory method. 新規のArticleEdit品目を作成します。
        /// </summary>
        public static ArticleEdit New(bool fetchChildrenAsync, int idCatalog, int idArchetype, int idItemMain, string languageCode, bool suppressCatalogOwnerValidation = false)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                ArticleEdit item = new ArticleEdit();
                // This overload passes an archetype and a main item ID, and sets
                // isArticleAssortmentDefault to false, so no default assortment is selected.
                item.Create(new ArticleEdit.CriteriaNew(idCatalog, idArchetype, fetchChildrenAsync, idItemMain, languageCode, suppressCatalogOwnerValidation));
                return item;
            }
            else
                return DataPortal.Create<ArticleEdit>(new ArticleEdit.CriteriaNew(idCatalog, idArchetype, fetchChildrenAsync, idItemMain, languageCode, suppressCatalogOwnerValidation));
        }

        /// <summary>
        /// NewAsync
        /// </summary>
        public static Task<ArticleEdit> NewAsync(bool fetchChildrenAsync, int idCatalog, int idArchetype, int idItemMain, string languageCode, bool suppressCatalogOwnerValidation = false)
        {
            return DataPortal.CreateAsync<ArticleEdit>(new ArticleEdit.CriteriaNew(idCatalog, idArchetype, fetchChildrenAsync, idItemMain, languageCode, suppressCatalogOwnerValidation));
        }

        /// <summary>
        /// Callback-style fetch, using criteria with the default settings: children loaded
        /// asynchronously and the current language.
        /// </summary>
        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<ArticleEdit>> callback, int idItem)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<ArticleEdit>(new ArticleEdit.CriteriaGet(idItem), callback);
        }

        /// <summary>
        /// Factory method. 指定したIDのArticleEdit品目を取得します。
        /// </summary>
        public static ArticleEdit Get(int idItem)
        {
            // The single-argument CriteriaGet sets FetchChildrenAsync to true and leaves the
            // language code empty, so Fetch falls back to LanguageSupport.GetLanguageCode().
            return Get(new ArticleEdit.CriteriaGet(idItem));
        }

        /// <summary>
        /// GetAsync
        /// </summary>
        public static Task<ArticleEdit> GetAsync(int idItem)
        {
            return DataPortal.FetchAsync<ArticleEdit>(new ArticleEdit.CriteriaGet(idItem));
        }

        /// <summary>
        /// Factory method. 指定したIDのArticleEdit品目を取得します。
        /// </summary>
        public static ArticleEdit Get(int idItem, bool fetchChildrenAsync, string languageCode, bool suppressCatalogOwnerValidation = false)
        {
            return Get(new ArticleEdit.CriteriaGet(idItem, fetchChildrenAsync, languageCode, suppressCatalogOwnerValidation));
        }

        /// <summary>
        /// GetAsync
        /// </summary>
        public static Task<ArticleEdit> GetAsync(int idItem, bool fetchChildrenAsync, string languageCode, bool suppressCatalogOwnerValidation = false)
        {
            return DataPortal.FetchAsync<ArticleEdit>(new ArticleEdit.CriteriaGet(idItem, fetchChildrenAsync, languageCode, suppressCatalogOwnerValidation));
        }

        /// <summary>
        /// Factory method. 指定した条件のArticleEdit品目を取得します。
        /// </summary>
        private static ArticleEdit Get(CriteriaGet criteria)
        {
            // The same server-or-portal split as the New methods: on the server Fetch runs on a
            // fresh instance, and elsewhere the DataPortal ends in DataPortalFetch.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                ArticleEdit item = new ArticleEdit();
                item.Fetch(criteria);
                return item;
            }
            else
                return DataPortal.Fetch<ArticleEdit>(criteria);
        }

        /// <summary>
        /// GetAsync
        /// </summary>
        private static Task<ArticleEdit> GetAsync(VELVITO.Library.Item.Item.Criteria criteria)
        {
            return DataPortal.FetchAsync<ArticleEdit>(criteria);
        }

        #endregion

        #region Constructors By Object

        /// <summary>
        /// シリアライズ時に使用します。
        /// </summary>
        protected ArticleEdit(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The parameterless constructor is protected, so instances are obtained through the
        /// factory methods or the DataPortal.
        /// </summary>
        protected ArticleEdit() { }

        #endregion

        #region DataAccess Protected Methods By Object

        /// <summary>
        /// 新規の品目を作成。
        /// </summary>
        /// <param name="criteria"></param>
        protected virtual void Create(CriteriaNew criteria)
        {
            // The flag is stored before base.Create so later steps and the lazy getters know
            // whether children come now or on first access. Base data is created first because
            // every child loader below needs IDItem and IDObjectType.
            this._fetchChildAsync = criteria.FetchChildrenAsync;
            base.Create(criteria);

            // The attribute tree and the nets have no lazy getters, so they are loaded here on
            // every path.
            this.LoadProperty(ObjectAttributeTreeCollectionProperty, VELVITO.Library.Common.ObjectAttributeTreeCollection.Get(IDItem, IDObjectType));
            this.LoadProperty(ItemNetCollectionProperty, VELVITO.Library.Item.ItemNetCollection.Get(IDItem, false));
            // Sales taxes are loaded eagerly because the default tax preset and the VAT rule below
            // both need them.
            this.LoadProperty(ItemTaxVATCollectionProperty, ItemTaxCollection.Get(IDItem, (int)EVatTaxBizType.SALE, this.IsNew, IsReadOnly));
            this.LoadProperty(ItemTaxPHECollectionProperty, ItemTaxCollection.Get(IDItem, (int)EVatTaxBizType.PURCHASE, this.IsNew));

            this.LoadProperty(ItemUnitDefaultProperty, VELVITO.Library.Item.ItemUnitDefault.Get(this.IDItem, this.IDObjectType, this.IsReadOnly, this.IDCatalog));
            // The hierarchy needs a catalog; without one it stays unloaded, and any archetype
            // assignment that follows is dropped by the IDArchetype setter.
            if (this.IDCatalog != int.MinValue)
                this.LoadProperty(ItemHierarchyCollectionProperty, VELVITO.Library.Item.ItemHierarchyCollection.Get(this.IDCatalog, this.IDItem, IsReadOnly, this.IDLanguage));


            // With synchronous loading, every child is built now so the object works without
            // further data access. With async loading, these children are left to the lazy
            // getters.
            // The archetype must be set before the property collection is loaded, because
            // ItemPropCollection.Get is given IDArchetype.
            if (criteria.IDArchetype != int.MinValue)
                this.IDArchetype = criteria.IDArchetype;
            if (!_fetchChildAsync)
            {
                // This step loads the unit default again, this time without the read-only
                // argument, replacing the instance loaded a few lines above.
                this.LoadProperty(ItemUnitDefaultProperty, VELVITO.Library.Item.ItemUnitDefault.Get(IDItem, IDObjectType, IDCatalog));
                this.LoadProperty(ItemLinksProperty, VELVITO.Library.Item.ItemLinks.New(IDItem, IDObjectType));
                this.LoadProperty(ItemLinkCollectionProperty, VELVITO.Library.Item.ItemLinkCollection.New((int)ItemLinkTypeValue.Superior_Inferior, IDItem, IDObjectType, null));
                this.LoadProperty(ItemContactCollectionProperty, VELVITO.Library.Item.ItemContactCollection.New(IDItem));
                // The property collection is fetched with IDArchetype, which reads the hierarchy,
                // so the archetype assignment above has to come first.
                if (!this.FieldManager.FieldHasValue(ItemPropCollectionProperty))
                {
                    this.LoadProperty(ItemPropCollectionProperty, VELVITO.Library.Item.ItemPropCollection.Get(IDItem, IDLanguage, IDArchetype));
                }
            }

            // 標準の商品タイプを選択
            if (criteria.IsArticleAssortmentDefault)
            {
                // First throws if the attribute tree has no entry with this ID, so default
                // assortment creation relies on that attribute being present.
                this.ObjectAttributeTreeCollection.First(p => p.ID == 2010300).Selected = true;
                // Each net linked to the same attribute is marked selected as well, so the
                // attribute tree and the nets stay in agreement.
                foreach (var net in this.ItemNetCollection.Where(p => p.IDAttribute == 2010300))
                {
                    net.Selected = true;
                }
            }


            // 標準の単位を選択
            this.ItemUnitDefault.PresetDefaultUnit(IDObjectType);

            // 標準の税を選択
            this.ItemTaxVATCollection.PresetDefaultTax("BASECZ", "BASESK", "FREECZEU", "FREECZNONEU", "FREESKEU", "FREESKNONEU");

            // The hierarchy is preset only when a supplier result exists and reports a result for
            // this catalog.
            if (criteria.SupplierItemBySupplierSelectResult != null && criteria.SupplierItemBySupplierSelectResult.HasResult(IDCatalog))
                this.ItemHierarchyCollection.PresetHierarchy(criteria.SupplierItemBySupplierSelectResult);

            // Rules are run after all presets so the VAT rule judges the default tax selection
            // rather than the empty state.
            this.ValidationRules.CheckRules();
        }

        /// <summary>
        /// Loads the data from the data Access.
        /// </summary>
        /// <param name="criteria">The parameters used to load information.</param>
        protected virtual void Fetch(CriteriaGet criteria)
        {
            // Loads base data and then the children in a fixed order: the hierarchy comes before
            // the property collection, because the latter is fetched with IDArchetype, which is
            // read from the hierarchy.
            this._fetchChildAsync = criteria.FetchChildrenAsync;

            // The suppress flag is loaded before base.Fetch so the base load already sees it.
            this.LoadProperty(SuppressCatalogOwnerValidationProperty, criteria.SuppressCatalogOwnerValidation);

            // An empty or null language code falls back to the current language code before it is
            // turned into a language ID.
            int idLanguage = LanguageSupport.GetIDLanguage(string.IsNullOrEmpty(criteria.LanguageCode) ? LanguageSupport.GetLanguageCode() : criteria.LanguageCode);

            // 基本データ、定義データ
            base.Fetch(new VELVITO.Library.Item.Item.Criteria(criteria.IDItem, idLanguage));

            // 単位
            this.LoadProperty(ItemUnitDefaultProperty, VELVITO.Library.Item.ItemUnitDefault.Get(this.IDItem, this.IDObjectType, IsReadOnly, this.IDCatalog));

            // カタログ子階層
            this.LoadProperty(ItemHierarchyCollectionProperty, VELVITO.Library.Item.ItemHierarchyCollection.Get(this.IDCatalog, this.IDItem, IsReadOnly, this.IDLanguage));

            // 品目属性
            this.LoadProperty(ObjectAttributeTreeCollectionProperty, VELVITO.Library.Common.ObjectAttributeTreeCollection.Get(IDItem, this.IDObjectType, IsReadOnly));

            // 品目ネット
            this.LoadProperty(ItemNetCollectionProperty, VELVITO.Library.Item.ItemNetCollection.Get(IDItem, IsReadOnly));

            // 品目プロパティ
            this.LoadProperty(ItemPropCollectionProperty, VELVITO.Library.Item.ItemPropCollection.Get(IDItem, IsReadOnly, IDLanguage, this.IDArchetype));

            // 品目税
            this.LoadProperty(ItemTaxVATCollectionProperty, ItemTaxCollection.Get(IDItem, (int)EVatTaxBizType.SALE, this.IsNew, IsReadOnly));
            // Both tax collections are always loaded so IsValidVAT and the rule check below have
            // data even when other children are deferred.
            this.LoadProperty(ItemTaxPHECollectionProperty, ItemTaxCollection.Get(IDItem, (int)EVatTaxBizType.PURCHASE, this.IsNew, IsReadOnly));

            // With async fetching, links, link collection and contacts are left to their getters,
            // which load them on first access.
            if (!_fetchChildAsync)
            {
                // 品目間紐付け
                this.LoadProperty(ItemLinksProperty, VELVITO.Library.Item.ItemLinks.Get(IDItem, IDObjectType, IsReadOnly));
                this.LoadProperty(ItemLinkCollectionProperty, VELVITO.Library.Item.ItemLinkCollection.Get((int)ItemLinkTypeValue.Superior_Inferior, IDItem, IDObjectType, IsReadOnly, false, null));
                this.LoadProperty(ItemContactCollectionProperty, VELVITO.Library.Item.ItemContactCollection.Get(IDItem, IsReadOnly));
            }

            // Rules are checked before MarkOld so the fetched object shows its validation state
            // right away.
            this.ValidationRules.CheckRules();

            // MarkOld marks the loaded object as existing and unchanged, so loading the children
            // does not make it dirty.
            this.MarkOld();
        }

        /// <summary>
        /// Updates in the database all object fields.
        /// </summary>
        public override void Update()
        {
            // A clean object skips the whole save, children included, so changes only in a child
            // are saved only if they make the parent dirty.
            if (!this.IsDirty) return;

            // The item itself is saved first, and each child then receives the item's IDItem as it
            // stands after that save.
            base.Update();

            // A read-only item saves only its base data and price details; all other children are
            // skipped.
            if (!IsReadOnly)
            {
                // Each child is saved only if its field was loaded, so children that were never
                // read are neither fetched nor written.
                if (this.FieldManager.FieldHasValue(ItemUnitDefaultProperty))
                {
                    this.ItemUnitDefault.IDItem = this.IDItem;
                    this.ItemUnitDefault.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemHierarchyCollectionProperty))
                {
                    this.ItemHierarchyCollection.IDItem = this.IDItem;
                    this.ItemHierarchyCollection.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemLinksProperty))
                {
                    this.ItemLinks.IDItemFrom = this.IDItem;
                    this.ItemLinks.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemLinkCollectionProperty))
                {
                    this.ItemLinkCollection.IDItemFrom = this.IDItem;
                    this.ItemLinkCollection.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemTaxVATCollectionProperty))
                {
                    ItemTaxVATCollection.IDItem = this.IDItem;
                    ItemTaxVATCollection.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemTaxPHECollectionProperty))
                {
                    ItemTaxPHECollection.IDItem = this.IDItem;
                    ItemTaxPHECollection.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemPropCollectionProperty))
                {
                    this.ItemPropCollection.IDItem = this.IDItem;
                    this.ItemPropCollection.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemContactCollectionProperty))
                {
                    this.ItemContactCollection.IDItem = this.IDItem;
                    this.ItemContactCollection.Update();
                }
                if (this.FieldManager.FieldHasValue(ObjectAttributeTreeCollectionProperty))
                {
                    this.ObjectAttributeTreeCollection.IDObject = this.IDItem;
                    this.ObjectAttributeTreeCollection.Update();
                }
                if (this.FieldManager.FieldHasValue(ItemNetCollectionProperty))
                {
                    this.ItemNetCollection.IDItem = this.IDItem;
                    this.ItemNetCollection.Update();
                }
            }

            // Price details are saved whether or not the item is read-only, whenever they were
            // loaded.
            if (this.FieldManager.FieldHasValue(PriceListItemDetailCollectionProperty))
            {
                this.PriceListItemDetailCollection.IDItem = IDItem;
                this.PriceListItemDetailCollection.Update();
            }

            // Marking the object old after the save means a later Update does nothing until
            // something changes again.
            this.MarkOld();
        }

        /// <summary>
        /// 自身を削除。
        /// </summary>
        protected override void DeleteSelf()
        {
            // Deletion is skipped for clean objects and for new ones, since a new item has no
            // stored row.
            if (!this.IsDirty) return;
            if (this.IsNew) return;

            base.DeleteSelf();

            // After the delete the object is marked new, so a later save would insert it again
            // rather than update it.
            this.MarkNew();
        }

        #endregion

        #region Client/Server DataPortal Methods By Object

        protected override void DataPortalCreate(object criteria)
        {
            // Only CriteriaNew goes through this class's Create; any other criteria are handed to
            // the base Create via an as cast to Item.Criteria.
            if (criteria is CriteriaNew)
                Create((CriteriaNew)criteria);
            else
                base.Create(criteria as Item.Criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            // The criteria are cast directly to CriteriaGet, so any other criteria type fails
            // here.
            Fetch((CriteriaGet)criteria);
        }

        /// <summary>
        /// Updates in the database all object fields and children.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // The save and all child saves share one transaction scope; Complete is reached only
            // if Update returns without throwing.
            using (var ctx = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                this.Update();
                ctx.Complete();
            }
        }

        /// <summary>
        /// 自身を削除する。
        /// </summary>
        protected override void DataPortalDeleteSelf()
        {
            // The delete runs in its own transaction scope in the same way, and Complete is called
            // only after DeleteSelf returns.
            using (var ctx = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                this.DeleteSelf();
                ctx.Complete();
            }
        }

        #endregion

        #region CriteriaBase By Object

        /// <summary>
        /// Get処理で使用します。
        /// </summary>
        [Serializable]
        protected sealed class CriteriaGet : AvalancheX.CriteriaBase<CriteriaGet>
        {
            /// <summary> IDItem </summary>
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            /// <summary> 子エンティティを非同期でロードするかどうか </summary>
            private static IPropertyInfo<bool> FetchChildrenAsyncProperty = RegisterProperty<bool>(p => p.FetchChildrenAsync);
            /// <summary> LanguageCode </summary>
            private static IPropertyInfo<string> LanguageCodeProperty = RegisterProperty<string>(p => p.LanguageCode);
            /// <summary> CatalogOwnerValidationFlg </summary>
            private static IPropertyInfo<bool> SuppressCatalogOwnerValidationProperty = RegisterProperty<bool>(p => p.SuppressCatalogOwnerValidation);

            /// <summary> IDItem プロパティ</summary>
            public int IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }
            /// <summary> 子エンティティを非同期でロードするかどうか </summary>
            public bool FetchChildrenAsync
            {
                get { return ReadProperty(FetchChildrenAsyncProperty); }
                private set { LoadProperty(FetchChildrenAsyncProperty, value); }
            }
            /// <summary>
            /// 言語コード
            /// </summary>
            public string LanguageCode
            {
                get { return ReadProperty(LanguageCodeProperty); }
                private set { LoadProperty(LanguageCodeProperty, value); }
            }
            /// <summary> CatalogOwnerValidationFlg </summary>
            public bool SuppressCatalogOwnerValidation
            {
                get { return ReadProperty(SuppressCatalogOwnerValidationProperty); }
                private set { LoadProperty(SuppressCatalogOwnerValidationProperty, value); }
            }

            /// <summary>
            /// 千フレームワークの規約に従ったコンストラクタ
            /// </summary>
            public CriteriaGet(int idItem, string languageCode = "")
                : this(idItem, true, languageCode, false)
            { }

            /// <summary>
            /// The full constructor sets all four criteria values; the short form above sets
            /// FetchChildrenAsync to true and SuppressCatalogOwnerValidation to false.
            /// </summary>
            public CriteriaGet(int idItem, bool fetchChildrenAsync, string languageCode, bool suppressCatalogOwnerValidation)
            {
                this.IDItem = idItem;
                this.FetchChildrenAsync = fetchChildrenAsync;
                this.LanguageCode = languageCode;
                this.SuppressCatalogOwnerValidation = suppressCatalogOwnerValidation;
            }

            /// <summary>
            /// Serialization constructor, used when criteria cross the DataPortal.
            /// </summary>
            private CriteriaGet(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// New処理で使用します。
        /// </summary>
        [Serializable]
        protected sealed class CriteriaNew : VELVITO.Library.Item.Item.Criteria
        {
            /// <summary> 使用するアーキタイプのID </summary>
            private static IPropertyInfo<int> IDArchetypeProperty = RegisterProperty<int>(p => ((CriteriaNew)p).IDArchetype);
            /// <summary> 反映規定品目類を既定の設定で生成するかどうか </summary>
            private static IPropertyInfo<bool> IsArticleAssortmentDefaultProperty = RegisterProperty<bool>(p => ((CriteriaNew)p).IsArticleAssortmentDefault);
            /// <summary> 価格依頼結果で予め値を設定する品目欄情報  </summary>
            private static IPropertyInfo<SupplierItemBySupplierSelectResult> SupplierItemBySupplierSelectResultProperty = RegisterProperty<SupplierItemBySupplierSelectResult>(p => ((CriteriaNew)p).SupplierItemBySupplierSelectResult);
            /// <summary> 子エンティティを非同期でロードするかどうか </summary>
            private static IPropertyInfo<bool> FetchChildrenAsyncProperty = RegisterProperty<bool>(p => ((CriteriaNew)p).FetchChildrenAsync);

            /// <summary>
            /// 　使用するアーキタイプのID
            /// </summary>
            public int IDArchetype
            {
                get { return ReadProperty(IDArchetypeProperty); }
                private set { LoadProperty(IDArchetypeProperty, value); }
            }
            /// <summary>
            /// 反映規定品目類を既定の設定で生成するかどうか
            /// </summary>
            public bool IsArticleAssortmentDefault
            {
                get { return ReadProperty(IsArticleAssortmentDefaultProperty); }
                private set { LoadProperty(IsArticleAssortmentDefaultProperty, value); }
            }

            /// <summary> 価格依頼結果で予め値を設定する品目欄情報  </summary>
            public SupplierItemBySupplierSelectResult SupplierItemBySupplierSelectResult
            {
                get { return ReadProperty(SupplierItemBySupplierSelectResultProperty); }
                private set { LoadProperty(SupplierItemBySupplierSelectResultProperty, value); }
            }

            /// <summary> 子エンティティを非同期でロードするかどうか </summary>
            public bool FetchChildrenAsync
            {
                get { return ReadProperty(FetchChildrenAsyncProperty); }
                private set { LoadProperty(FetchChildrenAsyncProperty, value); }
            }

            /// <summary>
            /// Every public constructor ends up here; catalog, suppress flag, main item and
            /// language go to the base Item.Criteria, and the remaining values are stored on this
            /// class.
            /// </summary>
            private CriteriaNew(int idCatalog, bool isArticleAssortmentDefault, SupplierItemBySupplierSelectResult supplierItemBySupplierSelectResult, int idArchetype, bool fetchChildrenAsync, int idItemMain, string languageCode = "", bool suppressCatalogOwnerValidation = false) : base(idCatalog, suppressCatalogOwnerValidation, idItemMain, languageCode)
            {
                this.IsArticleAssortmentDefault = isArticleAssortmentDefault;
                this.SupplierItemBySupplierSelectResult = supplierItemBySupplierSelectResult;
                this.IDArchetype = idArchetype;
                this.FetchChildrenAsync = fetchChildrenAsync;
            }

            /// <summary>
            /// 千フレームワークの規約に従ったコンストラクタ
            /// </summary>
            public CriteriaNew(int idCatalog, bool isArticleAssortmentDefault) : this(idCatalog, isArticleAssortmentDefault, null, string.Empty) { }

            /// <summary>
            /// 千フレームワークの規約に従ったコンストラクタ
            /// </summary>
            public CriteriaNew(int idCatalog, bool isArticleAssortmentDefault, bool fetchChildrenAsync, string languageCode = "") : this(idCatalog, isArticleAssortmentDefault, null, languageCode)
            {

                // The chained constructor has already set FetchChildrenAsync to true, and this
                // line then overwrites it with the caller's value.
                FetchChildrenAsync = fetchChildrenAsync;
            }

            /// <summary>
            /// 千フレームワークの規約に従ったコンストラクタ
            /// </summary>
            public CriteriaNew(int idCatalog, bool isArticleAssortmentDefault, SupplierItemBySupplierSelectResult supplierItemBySupplierSelectResult, string languageCode = "") : this(idCatalog, isArticleAssortmentDefault, supplierItemBySupplierSelectResult, int.MinValue, true, int.MinValue, languageCode) { }

            /// <summary>
            /// 千フレームワークの規約に従ったコンストラクタ
            /// </summary>
            public CriteriaNew(int idCatalog, int idArchetype, bool fetchChildrenAsync, int idItemMain, string languageCode, bool suppressCatalogOwnerValidation) : this(idCatalog, false, null, idArchetype, fetchChildrenAsync, idItemMain, languageCode, suppressCatalogOwnerValidation) { }

            /// <summary>
            /// Serialization constructor, used when the creation criteria cross the DataPortal.
            /// </summary>
            private CriteriaNew(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        #endregion
    }
}
