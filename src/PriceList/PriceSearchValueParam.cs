/*
 * Base class for one row of price-search parameters keyed by article id. Derived classes add one
 * more id and override FillDataRow to write it after the IDArticle column.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;
using System.Data;
using System.Runtime.Serialization;

namespace VELVITO.Library.PriceList {
    [Serializable]
    public abstract class PriceSearchValueParam<T> : BusinessBase<T>
        where T : PriceSearchValueParam<T> {
        protected static IPropertyInfo<Int32> IDArticleProperty = RegisterProperty<Int32>(p => p.IDArticle);

        /// <summary>
        /// Writes into a row that must already have an "IDArticle" column;
        /// PriceSearchValueParamCollection.AddDataColumns adds it. Overrides call this first and
        /// then write their own column.
        /// </summary>
        public virtual void FillDataRow(DataRow dataRow) {
            dataRow["IDArticle"] = IDArticle;
        }

        #region Properties

        public int IDArticle {
            get { return ReadProperty(IDArticleProperty); }
            set { SetProperty(IDArticleProperty, value); }
        }

        #endregion

        #region Constructors

        protected PriceSearchValueParam() {
        }

        protected PriceSearchValueParam(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion

        #region Data Access

        /// <summary>
        /// LoadProperty sets the article id, and MarkOld then marks the object as existing rather
        /// than new.
        /// </summary>
        protected void Fetch(int idArticle) {
            LoadProperty(IDArticleProperty, idArticle);
            MarkOld();
        }

        #endregion
    }
}
