/*
 * Static factories that either create a new ServiceEdit or fetch an existing one, each packing its
 * arguments into a Criteria where Int32.MinValue marks an absent id. New overloads pass
 * Int32.MinValue as the item id. Get overloads pass it as the catalog id, which Fetch does not
 * read. The synchronous paths end in New(Criteria) or Get(Criteria), which build the object in
 * place when already on the server and otherwise use DataPortal. The Task-returning paths always
 * hand the criteria to DataPortal.CreateAsync or FetchAsync. On the object side, the
 * DataPortalCreate and DataPortalFetch overrides cast the criteria back and call the same Create
 * and Fetch methods.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    public sealed partial class ServiceEdit
    {
        #region Factory Methods

        /// <summary>
        /// Creates new ServiceEdit
        /// </summary>
        /// <param name="idCatalog">IDCatalog</param>
        /// <param name="fetchChildrenAsync">FetchChildren Async</param>
        /// <param name="isAssortmentDefault">IsAssortmentDefault</param>
        /// <param name="languageCode">LanguageCode</param>
        /// <param name="suppressCatalogOwnerValidation">SuppressCatalogOwnerValidation</param>
        /// <param name="idArchetype">IDArchetype</param>
        /// <returns>New ServiceEdit</returns>
        public static ServiceEdit New(Int32 idCatalog, Boolean fetchChildrenAsync,
                                      Boolean isAssortmentDefault,
                                      String languageCode, Boolean suppressCatalogOwnerValidation,
                                      Int32 idArchetype)
        {
            // Passes Int32.MinValue as the item id because no item exists yet. idArchetype is
            // passed through, and Create writes it into the CATEGORYPROP hierarchy row only when
            // it differs from Int32.MinValue.
            return New(new Criteria(idCatalog, Int32.MinValue, fetchChildrenAsync,
                                    isAssortmentDefault,
                                    languageCode, suppressCatalogOwnerValidation,
                                    idArchetype));
        }

        /// <summary>
        /// Creates new ServiceEdit
        /// </summary>
        /// <param name="idCatalog">IDCatalog</param>
        /// <param name="fetchChildrenAsync">FetchChildren Async</param>
        /// <param name="isAssortmentDefault">IsAssortmentDefault</param>
        /// <param name="languageCode">LanguageCode</param>
        /// <param name="suppressCatalogOwnerValidation">SuppressCatalogOwnerValidation</param>
        /// <returns>New ServiceEdit</returns>
        public static ServiceEdit New(Int32 idCatalog, Boolean fetchChildrenAsync, Boolean isAssortmentDefault,
                                      String languageCode, Boolean suppressCatalogOwnerValidation = false)
        {
            // Same as the overload above but with Int32.MinValue as the archetype, so Create skips
            // the archetype step and keeps whatever the loaded hierarchy already holds;
            // suppressCatalogOwnerValidation defaults to false.
            return New(new Criteria(idCatalog, Int32.MinValue, fetchChildrenAsync, isAssortmentDefault,
                                    languageCode, suppressCatalogOwnerValidation, Int32.MinValue));
        }

        /// <summary>
        /// Creates new ServiceEdit Async
        /// </summary>
        /// <param name="idCatalog">IDCatalog</param>
        /// <param name="fetchChildrenAsync">FetchChildren Async</param>
        /// <param name="isAssortmentDefault">IsAssortmentDefault</param>
        /// <param name="languageCode">LanguageCode</param>
        /// <param name="suppressCatalogOwnerValidation">SuppressCatalogOwnerValidation</param>
        /// <param name="idArchetype">IDArchetype</param>
        /// <returns>New ServiceEdit</returns>
        public static Task<ServiceEdit> NewAsync(Int32 idCatalog, Boolean fetchChildrenAsync,
                                                 Boolean isAssortmentDefault,
                                                 String languageCode, Boolean suppressCatalogOwnerValidation,
                                                 Int32 idArchetype)
        {
            // Always goes through DataPortal, even on the server, unlike the synchronous New,
            // which can build the object locally; the task completes with the created object.
            return DataPortal.CreateAsync<ServiceEdit>(new Criteria(idCatalog, Int32.MinValue, fetchChildrenAsync,
                                                                    isAssortmentDefault,
                                                                    languageCode, suppressCatalogOwnerValidation,
                                                                    idArchetype));
        }

        /// <summary>
        /// Creates new ServiceEdit Async
        /// </summary>
        /// <param name="idCatalog">IDCatalog</param>
        /// <param name="fetchChildrenAsync">FetchChildren Async</param>
        /// <param name="isAssortmentDefault">IsAssortmentDefault</param>
        /// <param name="languageCode">LanguageCode</param>
        /// <param name="suppressCatalogOwnerValidation">SuppressCatalogOwnerValidation</param>
        /// <returns>New ServiceEdit</returns>
        public static Task<ServiceEdit> NewAsync(Int32 idCatalog, Boolean fetchChildrenAsync,
                                                 Boolean isAssortmentDefault,
                                                 String languageCode, Boolean suppressCatalogOwnerValidation = false)
        {
            // Archetype-less counterpart of the overload above: Int32.MinValue makes Create leave
            // IDArchetype untouched.
            return DataPortal.CreateAsync<ServiceEdit>(new Criteria(idCatalog, Int32.MinValue, fetchChildrenAsync,
                                                                    isAssortmentDefault,
                                                                    languageCode, suppressCatalogOwnerValidation,
                                                                    Int32.MinValue));
        }

        /// <summary>
        /// Creates new ServiceEdit
        /// </summary>
        /// <param name="idCatalog">IDCatalog</param>
        /// <param name="fetchChildrenAsync">FetchChildren Async</param>
        /// <param name="isAssortmentDefault">IsAssortmentDefault</param>
        /// <returns>New ServiceEdit</returns>
        public static ServiceEdit New(Int32 idCatalog, Boolean fetchChildrenAsync, Boolean isAssortmentDefault)
        {
            // Shortest form: delegates with String.Empty as the language code and catalog owner
            // validation not suppressed, ending in New(Criteria) with no archetype.
            return New(idCatalog, fetchChildrenAsync, isAssortmentDefault, String.Empty, false);
        }

        /// <summary>
        /// Creates new ServiceEdit
        /// </summary>
        /// <param name="criteria">Criteria</param>
        /// <returns>New ServiceEdit</returns>
        private static ServiceEdit New(Criteria criteria)
        {
            // On the server the object is constructed directly and Create runs without a portal
            // round trip. Elsewhere DataPortal.Create receives the criteria, and the
            // DataPortalCreate override calls the same Create.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new ServiceEdit();
                item.Create(criteria);
                return item;
            }
            return DataPortal.Create<ServiceEdit>(criteria);
        }

        /// <summary>
        /// Gets  ServiceEdit
        /// </summary>
        /// <param name="callback">Callback handler</param>
        /// <param name="idItem">IDItem</param>
        public static void Get(EventHandler<DataPortalResult<ServiceEdit>> callback, Int32 idItem)
        {
            // Callback form: the result arrives through the handler rather than as a return value.
            // fetchChildrenAsync is true, so Fetch skips ItemLinks, ItemContactCollection and
            // ItemService and leaves them to their lazy getters. The empty language code makes
            // Fetch fall back to LanguageSupport.GetLanguageCode().
            DataPortal.BeginFetch<ServiceEdit>(new Criteria(Int32.MinValue, idItem, true, false, String.Empty,
                                                            false, Int32.MinValue), callback);
        }

        /// <summary>
        /// Gets  ServiceEdit
        /// </summary>
        /// <param name="idItem">IDItem</param>
        /// <returns>ServiceEdit</returns>
        public static ServiceEdit Get(Int32 idItem)
        {
            // Uses the same defaults as the callback form: catalog id Int32.MinValue, deferred
            // child loading, current language, validation not suppressed and no archetype.
            return Get(new Criteria(Int32.MinValue, idItem, true, false, String.Empty, false, Int32.MinValue));
        }

        /// <summary>
        /// Gets ServiceEdit async
        /// </summary>
        /// <param name="idItem">IDItem</param>
        /// <returns>ServiceEdit</returns>
        public static Task<ServiceEdit> GetAsync(Int32 idItem)
        {
            // Task-based twin of Get(idItem), always routed through DataPortal.FetchAsync
            // regardless of where the code runs.
            return
                DataPortal.FetchAsync<ServiceEdit>(new Criteria(Int32.MinValue, idItem, true, false, String.Empty, false,
                                                                Int32.MinValue));
        }

        /// <summary>
        /// Gets  ServiceEdit
        /// </summary>
        /// <param name="idItem">IDItem</param>
        /// <param name="fetchChildrenAsync">FetchChildren Async</param>
        /// <param name="languageCode">LanguageCode</param>
        /// <param name="suppressCatalogOwnerValidation">SuppressCatalogOwnerValidation</param>
        /// <returns>ServiceEdit</returns>
        public static ServiceEdit Get(Int32 idItem, Boolean fetchChildrenAsync, String languageCode,
                                      Boolean suppressCatalogOwnerValidation = false)
        {
            // isAssortmentDefault is fixed to false because only Create reads it. With
            // fetchChildrenAsync false, Fetch loads links, contacts and service immediately. A
            // null or empty languageCode falls back to the current language.
            return Get(new Criteria(Int32.MinValue, idItem, fetchChildrenAsync, false, languageCode,
                                    suppressCatalogOwnerValidation, Int32.MinValue));
        }

        /// <summary>
        /// Gets ServiceEdit async
        /// </summary>
        /// <param name="idItem">IDItem</param>
        /// <param name="fetchChildrenAsync">FetchChildren Async</param>
        /// <param name="languageCode">LanguageCode</param>
        /// <param name="suppressCatalogOwnerValidation">SuppressCatalogOwnerValidation</param>
        /// <returns>ServiceEdit</returns>
        public static Task<ServiceEdit> GetAsync(Int32 idItem, Boolean fetchChildrenAsync, String languageCode,
                                                 Boolean suppressCatalogOwnerValidation = false)
        {
            // Same criteria as the synchronous overload above, but always sent through
            // DataPortal.FetchAsync.
            return
                DataPortal.FetchAsync<ServiceEdit>(new Criteria(Int32.MinValue, idItem, fetchChildrenAsync, false,
                                                                languageCode, suppressCatalogOwnerValidation,
                                                                Int32.MinValue));
        }

        /// <summary>
        /// Gets item 
        /// </summary>
        /// <param name="criteria">Criteria</param>
        /// <returns>ServiceEdit</returns>
        private static ServiceEdit Get(Criteria criteria)
        {
            // Mirrors New(Criteria): on the server the object is fetched in place through Fetch.
            // Elsewhere DataPortal.Fetch is used, and the DataPortalFetch override reaches the
            // same Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new ServiceEdit();
                item.Fetch(criteria);
                return item;
            }
            return DataPortal.Fetch<ServiceEdit>(criteria);
        }

        /// <summary>
        /// Gets  ServiceEdit async
        /// </summary>
        /// <param name="criteria">Criteria</param>
        /// <returns>ServiceEdit</returns>
        private static Task<ServiceEdit> GetAsync(Criteria criteria)
        {
            // Unlike Get(Criteria), this does not check the execution location and always goes
            // through DataPortal.FetchAsync.
            return DataPortal.FetchAsync<ServiceEdit>(criteria);
        }

        #endregion Factory Methods
    }
}
