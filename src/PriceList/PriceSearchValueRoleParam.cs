/*
 * Holds one article id together with a price-list value role id. Get fills both values through
 * Fetch and marks the object as existing. FillDataRow writes both values into a row of the table
 * that PriceSearchValueRoleParamCollection builds.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;
using System.Runtime.Serialization;
using System.Data;

namespace VELVITO.Library.PriceList {
    [Serializable]
    public sealed class PriceSearchValueRoleParam : PriceSearchValueParam<PriceSearchValueRoleParam> {
        private static IPropertyInfo<Int32> IDPriceListValueRoleProperty = RegisterProperty<Int32>(p => p.IDPriceListValueRole);

        /// <summary>
        /// Calls base first so IDArticle is filled. The "IDPriceListValueRole" column name must
        /// match the one PriceSearchValueRoleParamCollection.AddDataColumns adds.
        /// </summary>
        public override void FillDataRow(DataRow dataRow) {
            base.FillDataRow(dataRow);
            dataRow["IDPriceListValueRole"] = IDPriceListValueRole;
        }

        #region Properties

        public int IDPriceListValueRole {
            get { return ReadProperty(IDPriceListValueRoleProperty); }
            set { SetProperty(IDPriceListValueRoleProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from Get or deserialization.
        /// </summary>
        private PriceSearchValueRoleParam() {
        }

        private PriceSearchValueRoleParam(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// For example, Get(5, 2) returns a param with IDArticle 5 and IDPriceListValueRole 2,
        /// already marked as existing.
        /// </summary>
        public static PriceSearchValueRoleParam Get(int idArticle, int idPriceListValueRole) {
            PriceSearchValueRoleParam searchValueParam = new PriceSearchValueRoleParam();
            searchValueParam.Fetch(idArticle, idPriceListValueRole);
            return searchValueParam;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// The role id is loaded first, and then the base Fetch loads the article id and calls
        /// MarkOld last, so the object is marked old only after both values are set.
        /// </summary>
        private void Fetch(int idArticle, int idPriceListValueRole) {
            LoadProperty(IDPriceListValueRoleProperty, idPriceListValueRole);
            this.Fetch(idArticle);
        }

        #endregion

    }
}
