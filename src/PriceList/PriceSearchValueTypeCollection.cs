/*
 * Loads price search values keyed by article and value type, with no post-processing of the loaded
 * items. Get fills a new instance directly when running on the server and otherwise passes the
 * base Criteria to DataPortal.Fetch. Fetch turns the criteria into a parameter map and loads the
 * items through the named query. The inherited indexers and GetFinallList read from
 * GetTopWeightList, which groups the items by article and IDPriceListValueType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX;
using AvalancheX.Transport.Client;
using AvalancheX.Data;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceSearchValueTypeCollection : PriceSearchValueCollection<PriceSearchValueTypeCollection, PriceSearchValueType, PriceSearchValueTypeParamCollection, PriceSearchValueTypeParam>
    {        
        /// <summary>
        /// Makes the same selection as the role list but groups by (article, value type): the
        /// lowest Weight per group, then for each price condition node the first item with the
        /// lowest Value.
        /// </summary>
        protected override Dictionary<Tuple<int, int>, List<Tuple<int, PriceSearchValueType>>> GetTopWeightList()
        {
            return this.
                GroupBy(p => new Tuple<int, int>(p.IDArticle, p.IDPriceListValueType)).
                Select(l => new Tuple<Tuple<int, int>, List<PriceSearchValueType>>(
                    l.Key, l.Where(m => m.Weight == l.Min(n => n.Weight)).ToList())).
                ToDictionary(o => o.Item1, p => p.Item2.
                    GroupBy(q => q.IDPriceCondNode).
                    Select(r => new Tuple<int, PriceSearchValueType>(
                        r.Key, r.Where(s => s.Value == r.Min(t => t.Value)).First())).ToList());
        }

        /// <summary>
        /// Uses the base Criteria unchanged, as this search takes no contact, ordering or currency
        /// filters.
        /// </summary>
        public static PriceSearchValueTypeCollection Get(PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchValueTypeParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, int idPriceListZone)
        {
            return PriceSearchValueTypeCollection.Get(
                new Criteria(priceSearchScopeCollection, priceSearchValueParamCollection, validDate, idPriceListItemType, idPriceListZone));
        }

        static PriceSearchValueTypeCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PriceSearchValueTypeCollection priceSearchValueTypeCollection = new PriceSearchValueTypeCollection();
                priceSearchValueTypeCollection.Fetch(criteria);
                return priceSearchValueTypeCollection;
            }
            else
                return DataPortal.Fetch<PriceSearchValueTypeCollection>(criteria);
        }

        #region Client-Server

        protected override void Fetch(PriceSearchValueCollection<PriceSearchValueTypeCollection, PriceSearchValueType, PriceSearchValueTypeParamCollection, PriceSearchValueTypeParam>.Criteria criteria)
        {
            // Every parameter is always sent, and IDContactProvider comes from the current user's
            // owner id rather than from the criteria.
            DataMap dataMap = new DataMap(6);
            dataMap.Add("PriceSearchScope", criteria.PriceSearchScopeCollection.ParamTable);
            dataMap.Add("PriceSearchValueType", criteria.PriceSearchValueParamList.ParamTable);
            dataMap.Add("ValidDate", criteria.ValidDate);
            dataMap.Add("IDPriceListItemType", criteria.IDPriceListItemType);
            dataMap.Add("IDPriceListZone", criteria.IDPriceListZone);
            dataMap.Add("IDContactProvider", ApplicationContext.User.Identity.IDOwner);
            Fetch("pPriceSearchValueType_S", dataMap, PriceSearchValueType.Get);
        }

        #endregion

        /// <summary>
        /// The constructors are private, so outside code gets instances through Get.
        /// </summary>
        private PriceSearchValueTypeCollection() { }
        private PriceSearchValueTypeCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
