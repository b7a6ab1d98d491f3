/*
 * Builds and saves a ServiceEdit on the data side. Create sets up a new item: it runs the
 * Item-level creation, loads child collections, presets the default unit and VAT taxes, and
 * optionally applies an archetype and the assortment default. Fetch does the same for an existing
 * item and passes IsReadOnly to the children. The fetchChildrenAsync flag, kept in
 * _fetchChildAsync, decides whether links, contacts and service are loaded here or left to the
 * lazy getters. Update saves the item row, then every loaded child stamped with the item id, and
 * then queues the item through a stored procedure.
 */
using System;
using System.Linq;
using AvalancheX.Data;
using AvalancheX.Services;
using VELVITO.Library.Common;
using VELVITO.Library.Core;

namespace VELVITO.Library.Item
{
    public sealed partial class ServiceEdit
    {

        #region Construction

        /// <summary>
        /// Creates a new object
        /// </summary>
        /// <param name="criteria">Criteria</param>
        private void Create(Criteria criteria)
        {
            // Stored before anything else because later branches in this method test it.
            _fetchChildAsync = criteria.FetchChildrenAsync;

            // The cast selects the Item-level Create overload. It must run before the child loads
            // below, which all read IDItem, IDObjectType, IDCatalog or IDLanguage.
            Create((Item.Criteria)criteria);

            LoadProperty(ObjectAttributeTreeCollectionProperty,
                        ObjectAttributeTreeCollection.Get(IDItem, IDObjectType));

            LoadProperty(ItemNetCollectionProperty,
                         ItemNetCollection.Get(IDItem, false));

            // VAT and PHE taxes use the same collection type, split by TaxBusinessType, and each
            // receives IsNew.
            LoadProperty(ItemTaxVATCollectionProperty,
                         ItemTaxCollection.Get(IDItem, ItemTaxCollection.TaxBusinessType.VAT, IsNew));

            LoadProperty(ItemTaxPHECollectionProperty,
                         ItemTaxCollection.Get(IDItem, ItemTaxCollection.TaxBusinessType.PHE, IsNew));

            LoadProperty(ItemUnitDefaultProperty,
                         ItemUnitDefault.Get(IDItem, IDObjectType, IDCatalog));

            // Without a catalog the hierarchy is not loaded, so IDArchetype reads Int32.MinValue
            // and its setter does nothing.
            if (IDCatalog != Int32.MinValue)
            {
                LoadProperty(ItemHierarchyCollectionProperty,
                             ItemHierarchyCollection.Get(IDCatalog, IDItem, IDLanguage));
            }

            ItemUnitDefault.PresetDefaultUnit(IDObjectType);

            // Eagerly loads the children that the property getters would otherwise load on first
            // access.
            if (!_fetchChildAsync)
            {
                LoadProperty(ItemLinksProperty,
                            ItemLinks.New(IDItem, IDObjectType));
                LoadProperty(ItemContactCollectionProperty,
                            ItemContactCollection.New(IDItem));
                LoadProperty(ItemServiceProperty,
                            ItemService.New(IDItem));
            }
            // Applied only when the caller supplied an archetype. The setter writes into the
            // CATEGORYPROP hierarchy row, so this step has to follow the hierarchy load.
            if (criteria.IDArchetype != Int32.MinValue)
            {
                IDArchetype = criteria.IDArchetype;
            }
            if (!_fetchChildAsync)
            {
                // Skipped when ItemPropCollection already holds a value. That can happen when the
                // archetype change above raises a child change, which OnChildChanged answers by
                // reloading the properties.
                if (!FieldManager.FieldHasValue(ItemPropCollectionProperty))
                {
                    LoadProperty(ItemPropCollectionProperty,
                        ItemPropCollection.Get(IDItem, IDLanguage, IDArchetype));
                }
            }

            // First throws if no attribute tree node has this ID. Every ItemNet with the same
            // attribute is selected as well.
            if (criteria.IsAssortmentDefault)
            {
                ObjectAttributeTreeCollection.First(p => p.ID == 2010300).Selected = true;

                foreach (ItemNet itemNet in ItemNetCollection.Where(p => p.IDAttribute == 2010300))
                {
                    itemNet.Selected = true;
                }

            }
            // Preselects default VAT entries by the listed codes before the rules run, so the
            // at-least-one-VAT rule sees them.
            ItemTaxVATCollection.PresetDefaultTax("BASECZ", "BASESK", "FREECZEU", "FREECZNONEU", "FREESKEU","FREESKNONEU");
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Loads the supplied criteria's data into the object's field variables
        /// </summary>
        /// <param name="criteria">Criteria to fetch</param>
        private void Fetch(Criteria criteria)
        {
            _fetchChildAsync = criteria.FetchChildrenAsync;

            LoadProperty(SuppressCatalogOwnerValidationProperty, criteria.SuppressCatalogOwnerValidation);

            // A null or empty language code falls back to LanguageSupport.GetLanguageCode(). For
            // example, Get(idItem) passes String.Empty and so loads the item in the current
            // language.
            Int32 idLanguage = LanguageSupport.GetIDLanguage(
                String.IsNullOrEmpty(criteria.LanguageCode)
                    ? LanguageSupport.GetLanguageCode()
                    : criteria.LanguageCode);

            // Only the item id and the resolved language reach the Item-level Fetch; the catalog
            // id in the criteria is not read here.
            Fetch(new Item.Criteria(criteria.IDItem, idLanguage));

            LoadProperty(ItemUnitDefaultProperty,
                         ItemUnitDefault.Get(IDItem, IDObjectType, IsReadOnly, IDCatalog));

            // Unlike Create, this loads the hierarchy even when IDCatalog is Int32.MinValue.
            LoadProperty(ItemHierarchyCollectionProperty,
                             ItemHierarchyCollection.Get(IDCatalog, IDItem, IsReadOnly, IDLanguage));

            // Loaded after the hierarchy because IDArchetype is read from its CATEGORYPROP row.
            LoadProperty(ItemPropCollectionProperty,
                         ItemPropCollection.Get(IDItem, IsReadOnly, IDLanguage, IDArchetype));

            LoadProperty(ItemTaxVATCollectionProperty,
                         ItemTaxCollection.Get(IDItem, ItemTaxCollection.TaxBusinessType.VAT, IsNew, IsReadOnly));

            LoadProperty(ItemTaxPHECollectionProperty,
                         ItemTaxCollection.Get(IDItem, ItemTaxCollection.TaxBusinessType.PHE, IsNew, IsReadOnly));

            LoadProperty(ObjectAttributeTreeCollectionProperty,
                         ObjectAttributeTreeCollection.Get(IDItem, IDObjectType, IsReadOnly));
            
            LoadProperty(ItemNetCollectionProperty,
                         ItemNetCollection.Get(IDItem, IsReadOnly));

            if (!_fetchChildAsync)
            {
                LoadProperty(ItemLinksProperty,
                             ItemLinks.Get(IDItem, IDObjectType, IsReadOnly));
                LoadProperty(ItemContactCollectionProperty,
                             ItemContactCollection.Get(IDItem, IsReadOnly));
                LoadProperty(ItemServiceProperty,
                             ItemService.Get(IDItem));
                
                // ItemService receives the parent's read-only state explicitly, since
                // ItemService.Get takes no such argument.
                ItemService.IsReadOnly = IsReadOnly;
            }
            ValidationRules.CheckRules();
            // Marks the object old only after the rules are checked. DeleteSelf returns early for
            // objects that are still new.
            MarkOld();
        }
        #endregion Construction


        #region Persistence


        public override void Update()
        {
            // When the object is not dirty, nothing is written, not even the queue entry at the
            // end.
            if (!IsDirty )
            {
                return;
            }

            // The item row is saved first. Each child below is then stamped with the current
            // IDItem before its own Update runs.
            base.Update();

            // update child objects
            if (!IsReadOnly) 
            {
                // Each child is saved only if it was loaded, so children that were never accessed
                // are left alone. A read-only object skips this whole block.
                if (FieldManager.FieldHasValue(ItemUnitDefaultProperty))
                {
                    ItemUnitDefault.IDItem = IDItem;
                    ItemUnitDefault.Update();
                }

                if (FieldManager.FieldHasValue(ItemHierarchyCollectionProperty))
                {
                    ItemHierarchyCollection.IDItem = IDItem;
                    ItemHierarchyCollection.Update();
                }

                if (FieldManager.FieldHasValue(ItemLinksProperty))
                {
                    ItemLinks.IDItemFrom = IDItem;
                    ItemLinks.Update();
                }

                if (FieldManager.FieldHasValue(ItemTaxVATCollectionProperty))
                {
                    ItemTaxVATCollection.IDItem = IDItem;
                    ItemTaxVATCollection.Update();
                }

                if (FieldManager.FieldHasValue(ItemTaxPHECollectionProperty))
                {
                    ItemTaxPHECollection.IDItem = IDItem;
                    ItemTaxPHECollection.Update();
                }

                if (FieldManager.FieldHasValue(ItemPropCollectionProperty))
                {
                    ItemPropCollection.IDItem = IDItem;
                    ItemPropCollection.Update();
                }

                if (FieldManager.FieldHasValue(ObjectAttributeTreeCollectionProperty))
                {
                    // The attribute tree takes the item id through IDObject rather than IDItem.
                    ObjectAttributeTreeCollection.IDObject = IDItem;
                    ObjectAttributeTreeCollection.Update();
                }

                if (FieldManager.FieldHasValue(ItemContactCollectionProperty))
                {
                    ItemContactCollection.IDItem = IDItem;
                    ItemContactCollection.Update();
                }

                if (FieldManager.FieldHasValue(ItemNetCollectionProperty))
                {
                    ItemNetCollection.IDItem = IDItem;
                    ItemNetCollection.Update();
                }

                if (FieldManager.FieldHasValue(ItemServiceProperty))
                {
                    ItemService.IDItem = IDItem;
                    ItemService.Update();
                }
            }
            // Price list details are saved even when the object is read-only.
            if (FieldManager.FieldHasValue(PriceListItemDetailCollectionProperty))
            {
                PriceListItemDetailCollection.IDItem = IDItem;
                PriceListItemDetailCollection.Update();
            }

            //Make B2B queue for SP 
            IPersister persister = ServiceProvider.GetService<IPersister>();
            DataMap dataMap = new DataMap { { nameof(IDItem), IDItem } };
            // Runs on every save that passes the dirty check, with the item id as its only
            // parameter.
            persister.Execute("pItemB2BQueue_I", dataMap);
            MarkOld();
        }

        #endregion Persistence

        #region Data Access

        /// <summary>
        /// Delete the object
        /// </summary>
        protected override void DeleteSelf()
        {
            // Returns without deleting when the object is new or not dirty.
            if (!IsDirty || IsNew)
            {
                return;
            }
            base.DeleteSelf();

            // Reached only if base.DeleteSelf returns normally; an exception there leaves the
            // object's state unchanged.
            MarkNew();
        }
        #endregion
    }
}
