/*
 * Collection of PriceSearchValueTypeParam items that becomes a table named
 * "dtPriceSearchValueTypeTable" with the columns IDArticle and IDPriceListValueType. One Get
 * overload returns an empty list, and the other builds items from (article id, type id) pairs.
 * ParamTable in the base class then renders the list for use as a parameter table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;

namespace VELVITO.Library.PriceList {
    [Serializable]
    public sealed class PriceSearchValueTypeParamCollection
        : PriceSearchValueParamCollection<PriceSearchValueTypeParamCollection, PriceSearchValueTypeParam> {
        /// <summary>
        /// The base call keeps the IDArticle column; the added column name must match what
        /// PriceSearchValueTypeParam.FillDataRow writes.
        /// </summary>
        protected override void AddDataColumns(DataTable dataTable) {
            base.AddDataColumns(dataTable);
            dataTable.Columns.Add("IDPriceListValueType", typeof(int));
        }

        protected override string ParamTableName {
            get { return "dtPriceSearchValueTypeTable"; }
        }

        #region Constructors

        /// <summary>
        /// Private, so instances come only from the Get overloads or deserialization.
        /// </summary>
        private PriceSearchValueTypeParamCollection() {
        }

        private PriceSearchValueTypeParamCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Empty collection; its ParamTable has the two columns and no rows.
        /// </summary>
        public static PriceSearchValueTypeParamCollection Get() {
            return new PriceSearchValueTypeParamCollection();
        }

        /// <summary>
        /// Item1 is the article id and Item2 is the type id. For example, [(10, 2)] gives one param
        /// with IDArticle 10 and IDPriceListValueType 2. A null list makes the foreach throw
        /// NullReferenceException.
        /// </summary>
        public static PriceSearchValueTypeParamCollection Get(List<Tuple<int, int>> idArticleIDTypeList) {
            PriceSearchValueTypeParamCollection searchValueParamCollection = new PriceSearchValueTypeParamCollection();

            foreach (Tuple<int, int> idArticleIDTypeTuple in idArticleIDTypeList) {
                searchValueParamCollection.Add(PriceSearchValueTypeParam.Get(idArticleIDTypeTuple.Item1, idArticleIDTypeTuple.Item2));
            }

            return searchValueParamCollection;
        }

        #endregion
    }
}
