/*
 * Collection of PriceSearchValueRoleParam items that becomes a table named
 * "dtPriceSearchValueRoleTable" with the columns IDArticle and IDPriceListValueRole. One Get
 * overload returns an empty list, one adds existing items, and one builds items from (article id,
 * role id) pairs. ParamTable in the base class then renders the list for use as a parameter table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;

namespace VELVITO.Library.PriceList {
    [Serializable]
    public sealed class PriceSearchValueRoleParamCollection
        : PriceSearchValueParamCollection<PriceSearchValueRoleParamCollection, PriceSearchValueRoleParam> {
        /// <summary>
        /// The base call keeps the IDArticle column; the added column name must match what
        /// PriceSearchValueRoleParam.FillDataRow writes.
        /// </summary>
        protected override void AddDataColumns(DataTable dataTable) {
            base.AddDataColumns(dataTable);
            dataTable.Columns.Add("IDPriceListValueRole", typeof(int));
        }

        protected override string ParamTableName {
            get { return "dtPriceSearchValueRoleTable"; }
        }

        #region Constructors

        /// <summary>
        /// Private, so instances come only from the Get overloads or deserialization.
        /// </summary>
        private PriceSearchValueRoleParamCollection() {
        }

        private PriceSearchValueRoleParamCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The adds run inside the scope returned by CollectionChangedBatch(false), and the using
        /// block disposes that scope even if an Add throws.
        /// </summary>
        public static PriceSearchValueRoleParamCollection Get(IEnumerable<PriceSearchValueRoleParam> items) {
            PriceSearchValueRoleParamCollection searchValueParamCollection = new PriceSearchValueRoleParamCollection();

            using (searchValueParamCollection.CollectionChangedBatch(false)) {
                foreach (PriceSearchValueRoleParam item in items) {
                    searchValueParamCollection.Add(item);
                }
            }

            return searchValueParamCollection;
        }

        /// <summary>
        /// Empty collection; its ParamTable has the two columns and no rows.
        /// </summary>
        public static PriceSearchValueRoleParamCollection Get() {
            return new PriceSearchValueRoleParamCollection();
        }

        /// <summary>
        /// Item1 is the article id and Item2 is the role id. For example, [(10, 3), (11, 4)] gives
        /// two params and later two table rows. Unlike the overload that takes items, these adds
        /// run outside a batch scope.
        /// </summary>
        public static PriceSearchValueRoleParamCollection Get(List<Tuple<int, int>> idArticleIDRoleList) {
            PriceSearchValueRoleParamCollection searchValueParamCollection = new PriceSearchValueRoleParamCollection();

            foreach (Tuple<int, int> idArticleIDRoleTuple in idArticleIDRoleList) {
                searchValueParamCollection.Add(PriceSearchValueRoleParam.Get(idArticleIDRoleTuple.Item1, idArticleIDRoleTuple.Item2));
            }

            return searchValueParamCollection;
        }

        #endregion
    }
}
