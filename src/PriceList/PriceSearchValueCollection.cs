/*
 * Provides the shared base for price search result lists: a derived class loads the items through
 * its Fetch, and this base lets callers look up the best candidates per article and key. On first
 * read of TopWeightList, the derived GetTopWeightList builds a dictionary from (article, second
 * key) to a list of (price condition node, item) pairs, and the result is cached in
 * _topWeightList. The two indexers and GetFinallList all read from that cache, so they reflect the
 * items present when it was first built. DataPortalFetch receives the criteria object and forwards
 * it, cast to Criteria, to the abstract Fetch.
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
    public abstract class PriceSearchValueCollection<T, C, P, Q> : BusinessListBase<T, C>
        where T : BusinessListBase<T, C>
        where C : PriceSearchValue
        where P : PriceSearchValueParamCollection<P, Q>
        where Q : PriceSearchValueParam<Q>
    {
        /// <summary>
        /// Returns the whole candidate list for the pair; the dictionary indexer throws
        /// KeyNotFoundException when the pair has no items.
        /// </summary>
        public List<Tuple<int, C>> this[int idArticle, int idPriceListValueTypeRole]
        {
            get
            {
                return this.TopWeightList[
                    new Tuple<int, int>(idArticle, idPriceListValueTypeRole)];
            }
        }

        /// <summary>
        /// Picks the entry whose node id matches; First throws InvalidOperationException when no
        /// entry has that node.
        /// </summary>
        public C this[int idArticle, int idPriceListValueTypeRole, int idPriceCondNode]
        {
            get
            {
                return this[idArticle, idPriceListValueTypeRole]
                    .Where(p => p.Item1 == idPriceCondNode).First().Item2;
            }
        }

        #region Fetch

        /// <summary>
        /// Stays null until TopWeightList is first read; nothing in this class resets it
        /// afterwards.
        /// </summary>
        protected Dictionary<Tuple<int, int>, List<Tuple<int, C>>> _topWeightList;

        public Dictionary<Tuple<int, int>, List<Tuple<int, C>>> TopWeightList
        {
            get
            {
                if (_topWeightList == null)
                {
                    _topWeightList = GetTopWeightList();
                }
                return _topWeightList;
            }
        }

        protected abstract Dictionary<Tuple<int, int>, List<Tuple<int, C>>> GetTopWeightList();

        /// <summary>
        /// Reduces each key to one item by taking the first entry of its list; with the
        /// GroupBy-based builders in the derived classes, that is the node that appears first in
        /// the collection among the kept items.
        /// </summary>
        public Dictionary<Tuple<int, int>, C> GetFinallList(Dictionary<int, decimal> priceScopeParams)
        {
            return TopWeightList.
                Select(m => new Tuple<int, int, C>(m.Key.Item1, m.Key.Item2, m.Value.First().Item2)).
                ToDictionary(m => new Tuple<int, int>(m.Item1, m.Item2), n => n.Item3);
        }

        /// <summary>
        /// Holds the parameters every price search needs and is marked serializable, since the
        /// derived Get methods pass it to DataPortal.Fetch.
        /// </summary>
        [Serializable]
        protected class Criteria : CriteriaBase<PriceSearchValueCollection<T, C, P, Q>.Criteria>
        {
            public PriceSearchScopeCollection PriceSearchScopeCollection { get; private set; }
            public P PriceSearchValueParamList { get; private set; }
            public DateTime ValidDate { get; private set; }
            public int IDPriceListItemType { get; private set; }
            public int IDPriceListZone { get; private set; }

            public Criteria(PriceSearchScopeCollection priceSearchScopeCollection, P priceSearchValueParamList, DateTime validDate, int idPriceListItemType, int idPriceListZone)
            {
                PriceSearchScopeCollection = priceSearchScopeCollection;
                PriceSearchValueParamList = priceSearchValueParamList;
                ValidDate = validDate;
                IDPriceListItemType = idPriceListItemType;
                IDPriceListZone = idPriceListZone;
            }
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected abstract void Fetch(Criteria criteria);

        #endregion

        protected PriceSearchValueCollection() { }
        protected PriceSearchValueCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
