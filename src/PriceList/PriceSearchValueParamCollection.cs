/*
 * Turns a list of price-search parameters into an ADO.NET DataTable. ParamTable creates the table,
 * lets AddDataColumns define its columns, and then has each item write its own row through
 * FillDataRow. Derived collections name the table and add one column each.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;

namespace VELVITO.Library.PriceList {
    [Serializable]
    public abstract class PriceSearchValueParamCollection<T, C> : BusinessListBase<PriceSearchValueParamCollection<T, C>, C>
        where T : PriceSearchValueParamCollection<T, C>
        where C : PriceSearchValueParam<C> {

        protected abstract string ParamTableName {
            get;
        }

        /// <summary>
        /// Builds a new table on each read. For example, two items give two rows, and an empty
        /// collection gives the columns with no rows. AcceptChanges leaves every row Unchanged
        /// instead of Added.
        /// </summary>
        public DataTable ParamTable {
            get {
                DataTable dataTable = new DataTable(ParamTableName);
                AddDataColumns(dataTable);

                foreach (C item in this) {
                    DataRow dataRow = dataTable.NewRow();
                    item.FillDataRow(dataRow);
                    dataTable.Rows.Add(dataRow);
                }

                dataTable.AcceptChanges();
                return dataTable;
            }
        }

        /// <summary>
        /// Overrides must call this base method, or the "IDArticle" column that FillDataRow writes
        /// would be missing.
        /// </summary>
        protected virtual void AddDataColumns(DataTable dataTable) {
            dataTable.Columns.Add("IDArticle", typeof(int));
        }

        #region Constructors

        protected PriceSearchValueParamCollection() {
        }

        protected PriceSearchValueParamCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion
    }
}
