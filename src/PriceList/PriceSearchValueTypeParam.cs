/*
 * Holds one article id together with a price-list value type id. Get fills both values through
 * Fetch and marks the object as existing. FillDataRow writes both values into a row of the table
 * that PriceSearchValueTypeParamCollection builds.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;
using System.Runtime.Serialization;
using System.Data;

namespace VELVITO.Library.PriceList {
    [Serializable]
    public sealed class PriceSearchValueTypeParam : PriceSearchValueParam<PriceSearchValueTypeParam> {
        private static IPropertyInfo<Int32> IDPriceListValueTypeProperty = RegisterProperty<Int32>(p => p.IDPriceListValueType);

        /// <summary>
        /// Calls base first so IDArticle is filled. The "IDPriceListValueType" column name must
        /// match the one PriceSearchValueTypeParamCollection.AddDataColumns adds.
        /// </summary>
        public override void FillDataRow(DataRow dataRow) {
            base.FillDataRow(dataRow);
            dataRow["IDPriceListValueType"] = IDPriceListValueType;
        }

        #region Properties

        public int IDPriceListValueType {
            get { return ReadProperty(IDPriceListValueTypeProperty); }
            set { SetProperty(IDPriceListValueTypeProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from Get or deserialization.
        /// </summary>
        private PriceSearchValueTypeParam() {
        }

        private PriceSearchValueTypeParam(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// For example, Get(7, 1) returns a param with IDArticle 7 and IDPriceListValueType 1,
        /// already marked as existing.
        /// </summary>
        public static PriceSearchValueTypeParam Get(int idArticle, int idPriceListValueType) {
            PriceSearchValueTypeParam searchValueParam = new PriceSearchValueTypeParam();
            searchValueParam.Fetch(idArticle, idPriceListValueType);
            return searchValueParam;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// The type id is loaded first, and then the base Fetch loads the article id and calls
        /// MarkOld last, so the object is marked old only after both values are set.
        /// </summary>
        private void Fetch(int idArticle, int idPriceListValueType) {
            LoadProperty(IDPriceListValueTypeProperty, idPriceListValueType);
            this.Fetch(idArticle);
        }

        #endregion
    }
}
