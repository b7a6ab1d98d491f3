/*
 * A list of contact/role pairs that can be exported as a two-column DataTable named
 * dtPriceSearchContactRoleTable. Get turns each (contact, role) tuple into a
 * PriceSearchContactRole, in list order. ParamTable turns each item into one row through the
 * item's FillDataRow.
 */
using System;
using System.Runtime.Serialization;

using System.Collections.Generic;
using System.Data;

using AvalancheX.Business;
using AvalancheX.Data;

using AvalancheX.Library;
using AvalancheX.Tools;

namespace VELVITO.Library.PriceList
{
    [Serializable] public sealed partial class PriceSearchContactRoleCollection
    {
        #region Properties

        private string ParamTableName { get { return "dtPriceSearchContactRoleTable"; } }

        /// <summary>
        /// Builds a new table on every read, so changes to the returned table never reach the
        /// collection. An empty collection yields the columns with no rows.
        /// </summary>
        public DataTable ParamTable
        {
            get
            {
                DataTable dataTable = new DataTable(ParamTableName);
                AddDataColumns(dataTable);

                foreach (PriceSearchContactRole item in this)
                {
                    DataRow dr = dataTable.NewRow();

                    item.FillDataRow(dr);
                    dataTable.Rows.Add(dr);
                }

                // AcceptChanges leaves every row in the Unchanged state instead of Added.
                dataTable.AcceptChanges();
                return dataTable;
            }
        }

        #endregion

        #region Methods

        private void AddDataColumns(DataTable dataTable)
        {
            dataTable.Columns.Add("IDContact", typeof(int));
            dataTable.Columns.Add("IDPriceListContactRole", typeof(int));
        }

        #endregion
    }

    public sealed partial class PriceSearchContactRoleCollection : AvalancheX.BusinessListBase<PriceSearchContactRoleCollection, PriceSearchContactRole>
    {
        #region Factory methods

        /// <summary>
        /// Returns an empty collection.
        /// </summary>
        public static PriceSearchContactRoleCollection Get()
        {
            PriceSearchContactRoleCollection PriceSearchContactRoleCollection = new PriceSearchContactRoleCollection();
            return PriceSearchContactRoleCollection;
        }

        /// <summary>
        /// Item1 is the contact id and Item2 the role. Duplicate tuples are not merged, so each one
        /// becomes its own item and its own row.
        /// </summary>
        public static PriceSearchContactRoleCollection Get(List<Tuple<int, int>> idContactIDPriceListContactRoleList)
        {
            PriceSearchContactRoleCollection priceSearchContactRoleCollection = new PriceSearchContactRoleCollection();

            foreach (Tuple<int, int> item in idContactIDPriceListContactRoleList)
            {
                priceSearchContactRoleCollection.Add(PriceSearchContactRole.Get(item.Item1, item.Item2));
            }

            return priceSearchContactRoleCollection;
        }

        private PriceSearchContactRoleCollection() { }

        private PriceSearchContactRoleCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
