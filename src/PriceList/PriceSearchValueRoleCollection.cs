/*
 * Loads role-based price search values for a set of articles and then adjusts them in place. Get
 * runs Fetch directly on the server and goes through DataPortal.Fetch elsewhere. Fetch builds the
 * parameter map from the derived Criteria and loads the items. Then, for each article, it derives
 * type 3 values as a percentage off the best type 300 price, sets ListPrice and applies surcharges
 * to type 50 and 51 items, removing items whose base value is missing. GetTopWeightList, used by
 * the inherited lookups, keys the results by article and IDPriceListValueRole.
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
    public class PriceSearchValueRoleCollection : PriceSearchValueCollection<PriceSearchValueRoleCollection, PriceSearchValueRole, PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam>
    {        
        /// <summary>
        /// Within each (article, role) group, keeps only the items with the lowest Weight, then for
        /// each price condition node keeps the first item with the lowest Value. Example: weights
        /// 1, 1 and 3 on node 10 with values 5, 4 and 9 leave the item with weight 1 and value 4.
        /// </summary>
        protected override Dictionary<Tuple<int, int>, List<Tuple<int, PriceSearchValueRole>>> GetTopWeightList()
        {
            return this.
                GroupBy(p => new Tuple<int, int>(p.IDArticle, p.IDPriceListValueRole)).
                Select(l => new Tuple<Tuple<int, int>, List<PriceSearchValueRole>>(
                    l.Key, l.Where(m => m.Weight == l.Min(n => n.Weight)).ToList())).
                ToDictionary(o => o.Item1, p => p.Item2.
                    GroupBy(q => q.IDPriceCondNode).
                    Select(r => new Tuple<int, PriceSearchValueRole>(
                        r.Key, r.Where(s => s.Value == r.Min(t => t.Value)).First())).ToList());
        }

        public static PriceSearchValueRoleCollection Get(PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchValueRoleParamCollection priceSearchValueParamCollection, DateTime validDate, int idPriceListItemType, int idPriceListZone, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, int idContactPartner, int idOrderingType, int idCurrency)
        {
            return PriceSearchValueRoleCollection.Get(
                new Criteria(priceSearchScopeCollection, priceSearchValueParamCollection, validDate, idPriceListItemType, idPriceListZone, priceSearchContactRoleCollection, priceSearchContactRoleDenied, priceSearchTypeDenied, idContactPartner, idOrderingType, idCurrency));
        }

        /// <summary>
        /// On the server the collection is filled in-process; anywhere else the same criteria go to
        /// DataPortal.Fetch.
        /// </summary>
        static PriceSearchValueRoleCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                PriceSearchValueRoleCollection priceSearchValueRoleCollection = new PriceSearchValueRoleCollection();
                priceSearchValueRoleCollection.Fetch(criteria);
                return priceSearchValueRoleCollection;
            }
            else
                return DataPortal.Fetch<PriceSearchValueRoleCollection>(criteria);
        }

        #region Client-Server

        /// <summary>
        /// Adds the contact and ordering filters; int.MinValue in IDContactPartner, IDOrderingType
        /// or IDCurrency means that filter is left out of the parameter map.
        /// </summary>
        [Serializable]
        protected sealed class Criteria : PriceSearchValueCollection<PriceSearchValueRoleCollection, PriceSearchValueRole, PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam>.Criteria
        {
            public PriceSearchContactRoleCollection PriceSearchContactRoleCollection { get; private set; }
            public int PriceSearchContactRoleDenied { get; private set; }
            public List<int> PriceSearchTypeDenied { get; private set; }
            public int IDContactPartner { get; private set; }
            public int IDOrderingType { get; private set; }
            public int IDCurrency { get; private set; }

            public Criteria(PriceSearchScopeCollection priceSearchScopeCollection, PriceSearchValueRoleParamCollection priceSearchValueParamList, System.DateTime validDate, int idPriceListItemType, int idPriceListZone, PriceSearchContactRoleCollection priceSearchContactRoleCollection, int priceSearchContactRoleDenied, List<int> priceSearchTypeDenied, int idContactPartner, int idOrderingType, int idCurrency)
                : base(priceSearchScopeCollection, priceSearchValueParamList, validDate, idPriceListItemType, idPriceListZone)
            {
                this.PriceSearchContactRoleCollection = priceSearchContactRoleCollection;
                this.PriceSearchContactRoleDenied = priceSearchContactRoleDenied;
                this.PriceSearchTypeDenied = priceSearchTypeDenied;
                this.IDContactPartner = idContactPartner;
                this.IDOrderingType = idOrderingType;
                this.IDCurrency = idCurrency;
            }
        }

        protected override void Fetch(PriceSearchValueCollection<PriceSearchValueRoleCollection, PriceSearchValueRole, PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam>.Criteria baseCriteria)
        {
            // Requires the derived Criteria built by Get; the as-cast gives null for a plain base
            // Criteria.
            Criteria criteria = baseCriteria as Criteria;
            DataMap dataMap = new DataMap(7);
            dataMap.Add("PriceSearchScope", criteria.PriceSearchScopeCollection.ParamTable);
            dataMap.Add("PriceSearchValueRole", criteria.PriceSearchValueParamList.ParamTable);
            dataMap.Add("ValidDate", criteria.ValidDate);
            dataMap.Add("IDPriceListItemType", criteria.IDPriceListItemType);
            // The contact role table and its denied flag are sent together, and only when a
            // contact role collection is given.
            if (criteria.PriceSearchContactRoleCollection != null)
            {
                dataMap.Add("PriceSearchContactRole", criteria.PriceSearchContactRoleCollection.ParamTable);
                dataMap.Add("PriceSearchContactRoleDenied", criteria.PriceSearchContactRoleDenied);
            }
            if (criteria.PriceSearchTypeDenied != null)
            {
                // Passes the denied search types as a one-column int table with one row per id; an
                // empty list still sends an empty table, while null sends nothing.
                System.Data.DataTable dataTable = new System.Data.DataTable("dtIDTable");
                dataTable.Columns.Add("ID", typeof(int));

                foreach (int idPriceSearchType in criteria.PriceSearchTypeDenied)
                {
                    dataTable.Rows.Add(idPriceSearchType);
                }

                dataMap.Add("PriceSearchTypeDenied", dataTable);
            }
            dataMap.Add("IDPriceListZone", criteria.IDPriceListZone);
            // The provider is always the current user's owner id, not a value from the criteria.
            dataMap.Add("IDContactProvider", ApplicationContext.User.Identity.IDOwner);
            if (criteria.IDContactPartner != int.MinValue)
                dataMap.Add("IDContactPartner", criteria.IDContactPartner);
            if (criteria.IDOrderingType != int.MinValue)
                dataMap.Add("IDOrderingType", criteria.IDOrderingType);
            if (criteria.IDCurrency != int.MinValue)
                dataMap.Add("IDCurrency", criteria.IDCurrency);
            // Fills this collection from the named query, passing PriceSearchValueRole.Get; the
            // steps below work on the loaded items.
            Fetch("pPriceSearchValueRole_S", dataMap, PriceSearchValueRole.Get);

            // The edits and removals below run inside one CollectionChangedBatch scope.
            using (this.CollectionChangedBatch(false))
            {
                // Surcharge data is fetched only for articles that have type 50 or 51 items; when
                // there are none, priceSearchSurchargeList stays null and the surcharge step is
                // skipped.
                List<int> idArticles = this.Where(p => p.IDPriceListValueType == 50 || p.IDPriceListValueType == 51).Select(p => p.IDArticle).Distinct().ToList();
                PriceSearchSurchargeDataCollection priceSearchSurchargeList = idArticles.Count > 0 ? PriceSearchSurchargeDataCollection.Get(criteria.PriceSearchScopeCollection, idArticles) : null;

                // Each article's items are copied into arrays first, so the Remove calls in this
                // loop don't alter the sequences being walked.
                foreach (var itemGroup in this.GroupBy(p => p.IDArticle).ToDictionary(p => p.Key, l => l.ToArray()))
                {
                    // The base price for an article is its type 300 item with the lowest Weight,
                    // with ties going to the lowest Value; for example, weights 2, 1 and 1 with
                    // values 90, 80 and 85 give 80.
                    PriceSearchValueRole priceSearchValue = this.Where(p => p.IDArticle == itemGroup.Key && p.IDPriceListValueType == 300).OrderBy(p => p.Weight).ThenBy(p => p.Value).FirstOrDefault();
                    if (priceSearchValue != null)
                    {
                        foreach (PriceSearchValueRole item in itemGroup.Value)
                        {
                            if (item.IDPriceListValueType == 3)
                            {          
                                // A type 3 value is a percentage off the base price, rounded with
                                // the base item's currency: a base of 80 and a value of 25 give 80
                                // * 0.75 = 60 before rounding.
                                item.Value = VELVITO.Library.Common.PriceRoundDial.Round(priceSearchValue.IDCurrency, 2020, priceSearchValue.Value * (1 - (item.Value / 100)));
                            }
                            // Every item of the article, the base item included, records the base
                            // value as its ListPrice.
                            item.ListPrice = priceSearchValue.Value;
                        }
                    }
                    else
                    {
                        // Without a base price, a type 3 percentage has nothing to apply to, so
                        // those items are dropped; the article's other items get no ListPrice
                        // here.
                        foreach (PriceSearchValueRole item in itemGroup.Value.Where(p => p.IDPriceListValueType == 3))
                        {
                            Remove(item);
                        }
                    }

                    if (priceSearchSurchargeList != null)
                    {
                        // Only the first surcharge entry whose IDItem equals the article id is
                        // used.
                        PriceSearchSurchargeData priceSearchSurchargeData = priceSearchSurchargeList.FirstOrDefault(p => p.IDItem == itemGroup.Key);
                        if (priceSearchSurchargeData != null)
                        {
                            decimal priceToSurcharge = priceSearchSurchargeData.PriceToSurcharge;

                            foreach (PriceSearchValueRole item in itemGroup.Value)
                            {
                                if (item.IDPriceListValueType == 50 || item.IDPriceListValueType == 51)
                                {
                                    // decimal.MinValue marks a missing surcharge price; in that
                                    // case type 50 and 51 items are removed instead of priced.
                                    if (priceToSurcharge != decimal.MinValue)
                                    {
                                        if (item.IDPriceListValueType == 50)
                                        {
                                            // Type 50 adds its value as an amount, rounded with
                                            // the item's own currency: 100 + 5 = 105.
                                            item.Value = VELVITO.Library.Common.PriceRoundDial.Round(item.IDCurrency, 2020, priceToSurcharge + item.Value);
                                        }
                                        else
                                        {
                                            // Type 51 adds its value as a percentage: 100 * (1 +
                                            // 10 / 100) = 110 before rounding.
                                            item.Value = VELVITO.Library.Common.PriceRoundDial.Round(item.IDCurrency, 2020, priceToSurcharge * (1 + (item.Value / 100)));
                                        }
                                    }
                                    else
                                    {
                                        Remove(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        protected PriceSearchValueRoleCollection() { }
        protected PriceSearchValueRoleCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
