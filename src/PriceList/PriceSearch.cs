/*
 * Static entry point for price lookups. The convenience methods fill in the current CEST time and
 * a fixed item type (10, or 20 for the detail/value-type lookup), then pass the query on to
 * SearchByType or SearchByRole. SearchByRole hands the query to a registered IPriceSearchProvider
 * when one is set; otherwise it builds a PriceSearchValueRoleCollection and reduces it with
 * GetFinallList. The scope helpers wrap the PriceSearchScopeCollection factories.
 * SearchContactRoleCollection builds the supplier/mediator list that role searches accept. The
 * provider and the price-list zone are static fields shared by every call in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AvalancheX.Components;

namespace VELVITO.Library.PriceList
{
    public static class PriceSearch
    {
        #region Public methods

        /// <summary>
        /// Overwrites any earlier provider without locking, so from then on every SearchByRole call
        /// in the process goes through it. Passing null brings back the built-in collection search.
        /// SearchByType never consults the provider.
        /// </summary>
        public static void RegisterProvider(IPriceSearchProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Each tuple pairs an article id with a value type id. The lookup always uses prices valid
        /// at the current CEST time and item type 10.
        /// </summary>
        public static Dictionary<Tuple<int, int>, PriceSearchValueType> SearchActualNettoByType(List<Tuple<int, int>> idArticleIDTypeList, PriceSearchScopeCollection priceSearchScopeCollection, Dictionary<int, decimal> priceScopeParams = null)
        {
            return SearchByType(PriceSearchValueTypeParamCollection.Get(idArticleIDTypeList)
                                                                , DateTimeSupport.CESTNow
                                                                , 10
                                                                , priceSearchScopeCollection
                                                                , priceScopeParams);
        }

        public static Dictionary<Tuple<int, int>, PriceSearchValueType> SearchByType(PriceSearchValueTypeParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, PriceSearchScopeCollection priceSearchScopeCollection, Dictionary<int, decimal> priceScopeParams = null)
        {
            // The static zone is passed here and no provider is involved, so a registered provider
            // has no effect on type searches.
            return PriceSearchValueTypeCollection.Get(priceSearchScopeCollection, priceSearchValueParamCollection, validDate, idPriceListItemType, _idPriceListZone).GetFinallList(priceScopeParams);
        }

        /// <summary>
        /// Looks up role 100 for a single article, with the given contact roles and no denied
        /// contact role (0).
        /// </summary>
        public static PriceSearchValueRole SearchActualNettoPurchaseForSupplier(int idArticle, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection)
        {
            // The same tuple serves as the query key and as the lookup key in the result, so the
            // two must match exactly.
            Tuple<int, int> articleValueRoleKey = new Tuple<int, int>(idArticle, 100);

            Dictionary<Tuple<int, int>, PriceSearchValueRole> dctPrice = SearchByRole(PriceSearchValueRoleParamCollection.Get(new List<Tuple<int, int>> { articleValueRoleKey })
                                                         , DateTimeSupport.CESTNow
                                                         , 10
                                                         , priceSearchScopeCollection
                                                         , priceSearchContactRoleCollection
                                                         , 0);
            if (dctPrice.ContainsKey(articleValueRoleKey))
            {
                return dctPrice[articleValueRoleKey];
            }

            // A null return means no price came back for the pair (idArticle, 100).
            return null;
        }

        /// <summary>
        /// článek, pricelistvaluerole (viz PricelistValue.Role)
        /// </summary>
        public static Dictionary<Tuple<int, int>, PriceSearchValueRole> SearchActualNettoByRole(List<Tuple<int, int>> idArticleIDRoleList, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection = null, int priceSearchContactRoleDenied = 0, int idContactPartner = int.MinValue, int idOrderingType = int.MinValue, int idCurrency = int.MinValue)
        {
            // Pair-list variant that leaves the denied types and the scope params null. The
            // contact partner, ordering type and currency pass through, with int.MinValue as their
            // "not given" default.
            return SearchByRole(PriceSearchValueRoleParamCollection.Get(idArticleIDRoleList)
                              , DateTimeSupport.CESTNow
                              , 10
                              , priceSearchScopeCollection
                              , priceSearchContactRoleCollection
                              , priceSearchContactRoleDenied
                              , null
                              , null
                              , idContactPartner
                              , idOrderingType
                              , idCurrency);
        }

        /// <summary>
        /// článek, pricelistvaluerole (viz PricelistValue.Role)
        /// </summary>
        public static Dictionary<int, PriceSearchValueRole> SearchActualNettoByRole(List<int> idArticleList, int idPriceListValueRole, PriceSearchScopeCollection priceSearchScopeCollection, List<int> priceSearchTypeDenied = null, int idContactPartner = int.MinValue, int idOrderingType = int.MinValue, int idCurrency = int.MinValue)
        {
            // Every queried pair has the same role, so the result is rekeyed by article id alone.
            // ToDictionary would throw if the result ever held two keys with the same article id.
            return SearchByRole(PriceSearchValueRoleParamCollection.Get(idArticleList.Select(p => new Tuple<int, int>(p, idPriceListValueRole)).ToList())
                              , DateTimeSupport.CESTNow
                              , 10
                              , priceSearchScopeCollection
                              , null
                              , 0
                              , priceSearchTypeDenied
                              , null
                              , idContactPartner
                              , idOrderingType
                              , idCurrency).ToDictionary(p => p.Key.Item1, l => l.Value);
        }

        /// <summary>
        /// článek, pricelistvaluerole (viz PricelistValue.Role) vrací ceník
        /// </summary>
        public static Dictionary<int, PriceSearchValueRole> SearchActualNettoByRoleForPriceList(List<int> idArticleList, int idPriceListValueRole, int idPriceList, List<int> priceSearchTypeDenied = null)
        {
            // Same as the overload above, but the scope comes from one price list through
            // SearchScopeForPriceList. Contact partner, ordering type and currency stay at their
            // int.MinValue defaults.
            return SearchByRole(PriceSearchValueRoleParamCollection.Get(idArticleList.Select(p => new Tuple<int, int>(p, idPriceListValueRole)).ToList())
                              , DateTimeSupport.CESTNow
                              , 10
                              , SearchScopeForPriceList(idPriceList)
                              , null
                              , 0
                              , priceSearchTypeDenied
                              , null).ToDictionary(p => p.Key.Item1, l => l.Value);
        }

        public static Dictionary<Tuple<int, int>, Tuple<int, int>> SearchActualCalcDefDetailValueType(List<Tuple<int, int>> idArticleIDRoleList, PriceSearchScopeCollection priceSearchScopeCollection, Dictionary<int, decimal> priceScopeParams = null)
        {
            // Uses item type 20 instead of 10. Of each found value it keeps only the pair
            // (IDPriceListValueDetail, IDPriceListValueType), under the same (article, role) key.
            return SearchByRole(PriceSearchValueRoleParamCollection.Get(idArticleIDRoleList)
                                                , DateTimeSupport.CESTNow
                                                , 20
                                                , priceSearchScopeCollection
                                                , null
                                                , 0
                                                , null
                                                , priceScopeParams).ToDictionary(p => p.Key, l => new Tuple<int, int>(l.Value.IDPriceListValueDetail, l.Value.IDPriceListValueType));
        }

        /// <summary>
        /// článek, pricelistvaluerole (viz PricelistValue.Role)
        /// </summary>
        public static Dictionary<Tuple<int, int>, PriceSearchValueRole> SearchByRole(PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchContactRoleCollection priceSearchContactRoleCollection = null, int priceSearchContactRoleDenied = 0, List<int> priceSearchTypeDenied = null, Dictionary<int, decimal> priceScopeParams = null, int idContactPartner = int.MinValue, int idOrderingType = int.MinValue, int idCurrency = int.MinValue)
        {
            // A null provider selects the built-in search. The provider receives the same values,
            // but with the zone placed right after the item type, so the argument order differs
            // between the two calls.
            if(_provider == null)
                return PriceSearchValueRoleCollection.Get(priceSearchScopeCollection
                                                        , priceSearchValueParamCollection
                                                        , validDate
                                                        , idPriceListItemType
                                                        , _idPriceListZone
                                                        , priceSearchContactRoleCollection
                                                        , priceSearchContactRoleDenied
                                                        , priceSearchTypeDenied
                                                        , idContactPartner
                                                        , idOrderingType
                                                        , idCurrency).GetFinallList(priceScopeParams);

            return _provider.SearchByRole(priceSearchValueParamCollection, validDate, idPriceListItemType, _idPriceListZone, priceSearchScopeCollection, priceSearchContactRoleCollection, priceSearchContactRoleDenied, priceSearchTypeDenied, priceScopeParams, idContactPartner, idOrderingType, idCurrency);
        }

        public static PriceSearchScopeCollection SearchScopeForPriceList(int idPriceList)
        {
            return PriceSearchScopeCollection.GetForPriceList(idPriceList);
        }

        public static PriceSearchScopeCollection SearchScopeForContact(int idContact)
        {
            return PriceSearchScopeCollection.GetForContact(idContact);
        }

        /// <summary>
        /// Fetches one scope per contact. Dictionary.Add throws ArgumentException if idContactList
        /// repeats a contact id.
        /// </summary>
        public static Dictionary<int, PriceSearchScopeCollection> SearchScopeForContact(List<int> idContactList)
        {
            Dictionary<int, PriceSearchScopeCollection> dct = new Dictionary<int, PriceSearchScopeCollection>();

            foreach (int idContact in idContactList)
            {
                dct.Add(idContact, SearchScopeForContact(idContact));
            }

            return dct;
        }

        /// <summary>
        /// Returns null whenever idSupplier is left at int.MinValue, even if a mediator is given.
        /// Otherwise the supplier gets role 20 and an optional mediator gets role 30. Example: (5,
        /// default) gives [(5,20)], and (5, 7) gives [(5,20), (7,30)].
        /// </summary>
        public static PriceSearchContactRoleCollection SearchContactRoleCollection(int idSupplier = int.MinValue, int idMediator = int.MinValue)
        {
            PriceSearchContactRoleCollection priceSearchContactRoleCollection = null;

            if (idSupplier != int.MinValue)
            {
                List<Tuple<int, int>> idContactIDPriceListContactRoleList = new List<Tuple<int, int>>();

                idContactIDPriceListContactRoleList.Add(new Tuple<int, int>(idSupplier, 20));
                if (idMediator != int.MinValue)
                {
                    idContactIDPriceListContactRoleList.Add(new Tuple<int, int>(idMediator, 30));
                }

                priceSearchContactRoleCollection = PriceSearchContactRoleCollection.Get(idContactIDPriceListContactRoleList);
            }
            return priceSearchContactRoleCollection;
        }
        #endregion

        #region Attributes

        /// <summary>
        /// While null, SearchByRole uses PriceSearchValueRoleCollection directly.
        /// </summary>
        private static IPriceSearchProvider _provider = null;

        /// <summary>
        /// Passed to every search as the zone. Nothing in this class assigns it after
        /// initialization.
        /// </summary>
        private static int _idPriceListZone = 10;

        #endregion
    }
}
