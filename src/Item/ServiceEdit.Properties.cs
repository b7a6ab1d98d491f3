/*
 * Declares the registered child properties of ServiceEdit and the getters that load them on first
 * use. Most children are fetched asynchronously through LoadPropertyAsync, while new objects get
 * empty children built synchronously. IDArchetype is not stored on the object: it is read from and
 * written to the CATEGORYPROP row of the item hierarchy. The catalog's owner country is cached in
 * _idOwnerCountry until IDCatalog changes. The change handlers keep children consistent: net
 * selections mirror into the attribute tree, an archetype change reloads the item properties, a
 * catalog change reloads the hierarchy, and replaced children take the parent's IsReadOnly. A
 * validation rule on IsValidVAT requires, within each tax business type, at least one selected VAT
 * entry for the owner country.
 */
using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Core;
using VELVITO.Library.PriceList;

namespace VELVITO.Library.Item
{
    public sealed partial class ServiceEdit
    {
        #region Property Infos

        /// <summary>
        /// ItemUnitDefault property info
        /// </summary>
        private static IPropertyInfo<ItemUnitDefault> ItemUnitDefaultProperty =
            RegisterProperty<ItemUnitDefault>(p => ((ServiceEdit)p).ItemUnitDefault);

        /// <summary>
        /// ItemHierarchyCollection property info
        /// </summary>
        private static IPropertyInfo<ItemHierarchyCollection> ItemHierarchyCollectionProperty =
            RegisterProperty<ItemHierarchyCollection>(p => ((ServiceEdit)p).ItemHierarchyCollection);

        /// <summary>
        /// ItemTaxVATCollection property info
        /// </summary>
        private static IPropertyInfo<ItemTaxCollection> ItemTaxVATCollectionProperty =
            RegisterProperty<ItemTaxCollection>(p => ((ServiceEdit)p).ItemTaxVATCollection);

        /// <summary>
        /// ItemTaxPHECollection property info
        /// </summary>
        private static IPropertyInfo<ItemTaxCollection> ItemTaxPHECollectionProperty =
            RegisterProperty<ItemTaxCollection>(p => ((ServiceEdit)p).ItemTaxPHECollection);

        /// <summary>
        /// ItemLinks property info
        /// </summary>
        private static IPropertyInfo<ItemLinks> ItemLinksProperty =
            RegisterProperty<ItemLinks>(p => ((ServiceEdit)p).ItemLinks);

        /// <summary>
        /// ObjectAttributeCollection property info
        /// </summary>
        private static IPropertyInfo<ObjectAttributeTreeCollection> ObjectAttributeTreeCollectionProperty =
            RegisterProperty<ObjectAttributeTreeCollection>(p => ((ServiceEdit)p).ObjectAttributeTreeCollection);
        
        /// <summary>
        /// ItemNetCollection property info
        /// </summary>
        private static IPropertyInfo<ItemNetCollection> ItemNetCollectionProperty =
            RegisterProperty<ItemNetCollection>(p => ((ServiceEdit)p).ItemNetCollection);

        /// <summary>
        /// ItemPropCollection property info
        /// </summary>
        private static IPropertyInfo<ItemPropCollection> ItemPropCollectionProperty =
            RegisterProperty<ItemPropCollection>(p => ((ServiceEdit)p).ItemPropCollection);

        /// <summary>
        /// ItemContactCollection property info
        /// </summary>
        private static IPropertyInfo<ItemContactCollection> ItemContactCollectionProperty =
            RegisterProperty<ItemContactCollection>(p => ((ServiceEdit)p).ItemContactCollection);

        /// <summary>
        /// ItemService property info
        /// </summary>
        private static IPropertyInfo<ItemService> ItemServiceProperty =
            RegisterProperty<ItemService>(p => ((ServiceEdit)p).ItemService);


        /// <summary>
        /// PriceListItemDetailCollection property info
        /// </summary>
        private static IPropertyInfo<PriceListItemDetailCollection> PriceListItemDetailCollectionProperty =
            RegisterProperty<PriceListItemDetailCollection>(p => ((ServiceEdit)p).PriceListItemDetailCollection);

        /// <summary>
        /// IsValidVAT property info
        /// </summary>
        private static IPropertyInfo<Boolean> IsValidVATProperty =
            RegisterProperty<Boolean>(p => ((ServiceEdit)p).IsValidVAT);
        #endregion Property Infos


        #region Attributes

        /// <summary>
        /// Int32.MinValue means not yet looked up. IDOwnerCountry fills it on demand, and the
        /// IDCatalog change handler resets it.
        /// </summary>
        private Int32 _idOwnerCountry = Int32.MinValue;

        #endregion Attributes

        #region Properties

        /// <summary>
        /// Gets or sets IDArchetype held by the CATEGORYPROP hierarchy of the item
        /// </summary>
        private Int32 IDArchetype
        {
            // Returns the IDHierarchy of the first hierarchy row that belongs to this item and has
            // role CATEGORYPROP. The result is Int32.MinValue when the collection is null, when no
            // such row exists, or when the row holds Int32.MinValue.
            get
            {
                Int32 idArchetype = Int32.MinValue;
                if (ItemHierarchyCollection != null)
                {
                    ItemHierarchy itemHierarchy =
                        ItemHierarchyCollection.FirstOrDefault(h => h.IDItem == IDItem && h.HierarchyRoleCode == "CATEGORYPROP");

                    if (itemHierarchy != null && itemHierarchy.IDHierarchy != Int32.MinValue)
                    {
                        idArchetype = itemHierarchy.IDHierarchy;
                    }
                }
                return idArchetype;
            }
            // Writes into the same CATEGORYPROP row; if the collection is null or has no such row,
            // the value is dropped.
            set
            {
                if (ItemHierarchyCollection != null)
                {
                    ItemHierarchy itemHierarchy =
                        ItemHierarchyCollection.FirstOrDefault(h => h.IDItem == IDItem && h.HierarchyRoleCode == "CATEGORYPROP");

                    if (itemHierarchy != null)
                    {
                        itemHierarchy.IDHierarchy = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets  ItemUnitDefault
        /// </summary>
        public ItemUnitDefault ItemUnitDefault
        {
            get
            {
                // Starts the asynchronous fetch only when ShouldLoadPropertyAsync allows it.
                // ReadProperty returns the current field value either way.
                if (ShouldLoadPropertyAsync(ItemUnitDefaultProperty))
                {
                    LoadPropertyAsync(ItemUnitDefaultProperty,
                                      () => ItemUnitDefault.GetAsync(IDItem, IDObjectType, IsReadOnly, IDCatalog));
                }
                return ReadProperty(ItemUnitDefaultProperty);
            }
        }


        /// <summary>
        /// Gets  ItemHierarchyCollection
        /// </summary>
        public ItemHierarchyCollection ItemHierarchyCollection
        {
            get
            {
                // With no catalog there is no lazy load. The collection stays unloaded until
                // IDCatalog is set, and then OnPropertyChanged loads it.
                if (IDCatalog != Int32.MinValue && ShouldLoadPropertyAsync(ItemHierarchyCollectionProperty))
                {
                    LoadPropertyAsync(ItemHierarchyCollectionProperty,
                                      () => ItemHierarchyCollection.GetAsync(IDCatalog, IDItem, IsReadOnly, IDLanguage));
                }
                return ReadProperty(ItemHierarchyCollectionProperty);
            }
        }


        /// <summary>
        /// Gets  ItemTaxVATCollection
        /// </summary>
        public ItemTaxCollection ItemTaxVATCollection
        {
            get
            {
                // VAT and PHE share one collection type and are told apart by TaxBusinessType.
                if (ShouldLoadPropertyAsync(ItemTaxVATCollectionProperty))
                {
                    LoadPropertyAsync(ItemTaxVATCollectionProperty,
                                 () => ItemTaxCollection.GetAsync(IDItem, ItemTaxCollection.TaxBusinessType.VAT, IsNew,
                                                                  IsReadOnly));
                }
                return ReadProperty(ItemTaxVATCollectionProperty);
            }
        }

        /// <summary>
        /// Gets  ItemTaxPHECollection
        /// </summary>
        public ItemTaxCollection ItemTaxPHECollection
        {
            get
            {
                if (ShouldLoadPropertyAsync(ItemTaxPHECollectionProperty))
                {
                    LoadPropertyAsync(ItemTaxPHECollectionProperty,
                                 () => ItemTaxCollection.GetAsync(IDItem, ItemTaxCollection.TaxBusinessType.PHE, IsNew,
                                                                  IsReadOnly));
                }
                return ReadProperty(ItemTaxPHECollectionProperty);
            }
        }      

        /// <summary>
        /// Gets  ItemLinks
        /// </summary>
        public ItemLinks ItemLinks
        {
            get
            {
                if (ShouldLoadPropertyAsync(ItemLinksProperty))
                {
                    // An existing item is fetched asynchronously. A new item gets an empty
                    // ItemLinks built synchronously, so the same call already returns it.
                    if (!IsNew)
                    {
                        LoadPropertyAsync(ItemLinksProperty,
                                          () => ItemLinks.GetAsync(IDItem, IDObjectType, IsReadOnly));
                    }
                    else
                    {
                        LoadProperty(ItemLinksProperty, ItemLinks.New(IDItem, IDObjectType));
                    }
                }
                return ReadProperty(ItemLinksProperty);
            }
        }

        /// <summary>
        /// Gets  ObjectAttributeCollection
        /// </summary>
        public ObjectAttributeTreeCollection ObjectAttributeTreeCollection
        {
            // There is no lazy load here: this collection is only present after Create or Fetch
            // has loaded it.
            get { return ReadProperty(ObjectAttributeTreeCollectionProperty); }
        }

        /// <summary>
        /// Gets  ItemNetCollection
        /// </summary>
        public ItemNetCollection ItemNetCollection
        {
            // Likewise loaded only by Create or Fetch.
            get { return ReadProperty(ItemNetCollectionProperty); }
        }


        /// <summary>
        /// Gets  ItemPropCollection
        /// </summary>
        public ItemPropCollection ItemPropCollection
        {
            get
            {
                if (ShouldLoadPropertyAsync(ItemPropCollectionProperty))
                {
                   ItemHierarchyCollection?.FirstOrDefault(h => h.IDItem == IDItem && h.HierarchyRoleCode == "CATEGORYPROP");

                    // A new item without an archetype gets an empty property collection built
                    // synchronously. Otherwise the properties are fetched asynchronously for the
                    // current archetype; for example, a new item whose CATEGORYPROP row already
                    // holds an archetype takes the asynchronous path.
                    if (IsNew && IDArchetype == Int32.MinValue)
                    {
                        LoadProperty(ItemPropCollectionProperty,
                            ItemPropCollection.New(IDItem, IDLanguage));
                    }
                    else
                    {
                        LoadPropertyAsync(ItemPropCollectionProperty,
                            () => ItemPropCollection.GetAsync(IDItem, IsReadOnly, IDLanguage, IDArchetype));
                    }
                }
                return ReadProperty(ItemPropCollectionProperty);
            }
        }

        /// <summary>
        /// Gets  ItemContactCollection
        /// </summary>
        public ItemContactCollection ItemContactCollection
        {
            get
            {
                if (ShouldLoadPropertyAsync(ItemContactCollectionProperty))
                {
                    // Existing items fetch contacts asynchronously; new items get an empty
                    // collection immediately.
                    if (!IsNew)
                    {
                        LoadPropertyAsync(ItemContactCollectionProperty,
                            () => ItemContactCollection.GetAsync(IDItem, IsReadOnly));
                    }
                    else
                    {
                        LoadProperty(ItemContactCollectionProperty, ItemContactCollection.New(IDItem));
                    }
                }
                return ReadProperty(ItemContactCollectionProperty);
            }
        }

        /// <summary>
        /// Gets  ItemService
        /// </summary>
        public ItemService ItemService
        {
            get
            {
                if (ShouldLoadPropertyAsync(ItemServiceProperty))
                {
                    // Uses the same split as the contacts: an asynchronous fetch for existing
                    // items and a synchronous New for new ones.
                    if (!IsNew)
                    {
                        LoadPropertyAsync(ItemServiceProperty,
                            () => ItemService.GetAsync(IDItem));
                    }
                    else
                    {
                        LoadProperty(ItemServiceProperty, ItemService.New(IDItem));
                    }
                }
                return ReadProperty(ItemServiceProperty);
            }
        }


        /// <summary>
        /// Gets  PriceListItemDetailCollection
        /// </summary>
        public PriceListItemDetailCollection PriceListItemDetailCollection
        {
            get
            {
                // Loads for an existing item, or for a new one once its VAT collection is
                // available. Reading ItemTaxVATCollection in this condition can itself start that
                // collection's lazy load.
                if ((!IsNew || ItemTaxVATCollection != null) && ShouldLoadPropertyAsync(PriceListItemDetailCollectionProperty))
                {
                    // The rate stays Decimal.MinValue for existing items. A new item takes the
                    // rate of the selected VAT row of tax type NEW for the owner country, and
                    // keeps Decimal.MinValue if there is no such row.
                    Decimal taxRate = Decimal.MinValue;
                    if (IsNew)
                    { 
                        ItemTax itemTax =  ItemTaxVATCollection.FirstOrDefault(t => t.Selected && t.IDTaxBizType == ItemTaxCollection.TaxBusinessType.VAT
                            && t.IDTaxType == ItemTaxCollection.TaxType.NEW  && t.IDCountry == IDOwnerCountry);
                        
                        if(itemTax != null)
                            taxRate = itemTax.TaxRate;
                    }

                    // The branch comes from the current user's identity and the date from
                    // DateTimeSupport.CESTToday. The item's Name and the computed tax rate are
                    // passed along.
                    LoadPropertyAsync(PriceListItemDetailCollectionProperty,
                            () => PriceListItemDetailCollection.GetAsync(ApplicationContext.User.Identity.IDBranch, IDItem, DateTimeSupport.CESTToday,
                                Name, true, taxRate, Int32.MinValue));
                }
                return ReadProperty(PriceListItemDetailCollectionProperty);
            }
        }
        /// <summary>
        /// Gets flag if ItemContactCollection is visible
        /// </summary>
        public Boolean IsItemContactCollectionVisible
        {
            get
            {
                // True exactly when the object is not read-only.
                return !IsReadOnly;
            }
        }

        /// <summary>
        /// Return IDOwnerCountry
        /// </summary>
        private Int32 IDOwnerCountry
        {
            get
            {
                // Looked up once per catalog from the CatalogDial entry whose ID equals IDCatalog,
                // then cast to Int32 and cached.
                if (_idOwnerCountry == Int32.MinValue)
                {
                    _idOwnerCountry = (Int32)ToolSupport.GetDial("CatalogDial").GetEntry("ID", IDCatalog).GetPropertyValue(nameof(IDOwnerCountry));
                }
                return _idOwnerCountry;
            }
        }

        /// <summary>
        /// Return Flag if at least one Owner' tax is selected
        /// </summary>
        public Boolean IsValidVAT
        {
            get
            {
                // Returns false when the VAT collection was never loaded, so this check never
                // triggers a lazy load through the getter.
                if (!FieldManager.FieldHasValue(ItemTaxVATCollectionProperty))
                    return false;

                // Without a catalog there is no owner country to compare against, so the rule
                // fails.
                if (IDCatalog == Int32.MinValue)
                    return false;

                var atLeastOneSelected = false;
                // Groups the owner-country VAT rows by tax business type and stops at the first
                // group with nothing selected. For example, a group A with one selected row and a
                // group B with none give false. No owner-country rows at all also give false,
                // because the flag starts out false.
                foreach (IGrouping<int, ItemTax> gr in ItemTaxVATCollection.Where(i => i.IDCountry == IDOwnerCountry).GroupBy(i => i.IDTaxBizType))
                {
                    atLeastOneSelected = gr.Any(i => i.Selected);
                
                    if (!atLeastOneSelected)
                       break;
                }

                return atLeastOneSelected;
            }
        }

        #endregion Properties

        #region Handlers

        /// <summary>
        /// Called when child object has changed
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            base.OnChildChanged(e);

            // A change to ItemNet.Selected is copied to the attribute tree node whose ID equals
            // the net's IDAttribute. This happens only when the contact's entry in
            // ContactBranchNetDial is marked IsDefault.
            if (e.ChildObject is ItemNet && e.PropertyChangedArgs.PropertyName == nameof(ItemNet.Selected))
            {
                ItemNet itemNet = (ItemNet)e.ChildObject;
                //Keep Contact Branch Net'
                if ((ToolSupport.GetDial("ContactBranchNetDial").GetEntry(nameof(Core.ContactBranchNetEntry.ID),
                                                                                itemNet.IDContact) as
                     Core.ContactBranchNetEntry).IsDefault)
                {
                    ObjectAttributeTree oat =
                        ObjectAttributeTreeCollection.FirstOrDefault(p => p.ID == itemNet.IDAttribute);

                    if (oat != null)
                    {
                        oat.Selected = itemNet.Selected;
                    }
                }
            }

            // When the CATEGORYPROP row gets a new IDHierarchy, the item properties are reloaded
            // synchronously for the new IDArchetype. SetProperty, unlike LoadProperty, goes
            // through the normal property-change path.
            if (e.ChildObject is ItemHierarchy && (e.ChildObject as ItemHierarchy).HierarchyRoleCode == "CATEGORYPROP" &&
                e.PropertyChangedArgs.PropertyName == nameof(ItemHierarchy.IDHierarchy))
            {
                //reload ItemPropCollection
                SetProperty(ItemPropCollectionProperty, 
                                 ItemPropCollection.Get(IDItem, IDLanguage, IDArchetype));
            }
        }

        /// <summary>
        /// Make changes after property has been changed 
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                // A catalog change reloads the hierarchy for the new catalog and hands the catalog
                // id to the default unit. It also clears the cached owner country, so
                // IDOwnerCountry looks it up again.
                case nameof(Item.IDCatalog):
                    SetProperty(ItemHierarchyCollectionProperty,
                                 ItemHierarchyCollection.Get(IDCatalog, IDItem, IsReadOnly, IDLanguage));

                    // Reading the property can start its lazy load; the null check covers the case
                    // where nothing is there yet.
                    ItemUnitDefault itemUnitDefault = ItemUnitDefault;
                    if (itemUnitDefault != null)
                        itemUnitDefault.IDCatalog = IDCatalog;
                    _idOwnerCountry = Int32.MinValue;

                    break;
                // When these children are replaced, they take on the parent's read-only state.
                case nameof(ItemUnitDefault):
                    ReadProperty(ItemUnitDefaultProperty).IsReadOnly = IsReadOnly;
                    break;
                case nameof(ItemPropCollection):
                    ReadProperty(ItemPropCollectionProperty).IsReadOnly = IsReadOnly;
                    break;
                case nameof(ItemService):
                    ReadProperty(ItemServiceProperty).IsReadOnly = IsReadOnly;
                    break;
                case nameof(ItemHierarchyCollection):
                    break;
            }
        }
        #endregion Handlers        

        #region Add business rules
        
        /// <summary>
        /// Add business rules
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // The rule is attached to IsValidVATProperty, so its failure is reported against
            // IsValidVAT.
            ValidationRules.AddRule(AtLeastOneVATIsSelected,
                                     new RuleArgs(IsValidVATProperty));

        }

        #endregion Add business rules

        #region Validation Rules

        /// <summary>
        /// Validation  if  AtLeastOneIsSelected 
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="e">E</param>
        /// <returns>Rule Result</returns>
        private static RuleResult AtLeastOneVATIsSelected(Object target, RuleArgs e)
        {
            // Fails with the ItemTax_AtLeastOneVATIsSelected resource text when IsValidVAT is
            // false; otherwise it converts true into a passing result.
            return !((ServiceEdit)target).IsValidVAT ? RuleResult.Failure(Resources.ItemTax_AtLeastOneVATIsSelected) : (RuleResult)true;
        }

        #endregion Validation Rules
    }
}
