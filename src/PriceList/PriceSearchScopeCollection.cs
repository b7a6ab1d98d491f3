/*
 * A list of weighted contacts that forms the scope of a price search, built either for a price
 * list or for a contact. For a contact alone it first takes matching entries from the
 * PriceSearchScopeBranchDialX dial. If none match, or if a price list was given, it runs
 * pPriceSearchScope_S with whichever ids are set. Get fetches in-process on the client and through
 * DataPortal elsewhere. ParamTable exports the result as IDContact/ContactWeight rows.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using AvalancheX.Business;
using AvalancheX.Components;
using AvalancheX.Data;

using System.Data;

using AvalancheX.Library;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.PriceList
{
    [Serializable] public sealed partial class PriceSearchScopeCollection
    {
        #region Data access

        /// <summary>
        /// int.MinValue means "not set". GetForPriceList sets only IDPriceList, and GetForContact
        /// sets only IDContact.
        /// </summary>
        [Serializable] private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            public int IDPriceList { get; private set; }

            public int IDContact { get; private set; }

            public Criteria(int idPriceList = int.MinValue, int idContact = int.MinValue) { IDPriceList = idPriceList; IDContact = idContact; }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Example: for contact 42 with two dial entries whose IDContactBranch is 42, the
        /// collection holds those two contacts with their weights and pPriceSearchScope_S is never
        /// run. With no matching entry, it runs with IDContact = 42.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            Boolean filled = false;

            if (criteria.IDContact != int.MinValue && criteria.IDPriceList == int.MinValue)
            {
                PriceSearchScopeBranchDial priceSearchScopeBranchDial = ToolSupport.GetDial("PriceSearchScopeBranchDialX") as PriceSearchScopeBranchDial;

                // The additions run inside CollectionChangedBatch(false). The filled flag records
                // whether any dial entry matched.
                using (CollectionChangedBatch(false))
                {
                    foreach (PriceSearchScopeBranchDialEntry entry in priceSearchScopeBranchDial.Where(p => p.IDContactBranch == criteria.IDContact))
                    {
                        Add(PriceSearchScope.Get(entry.IDContact, entry.ContactWeight));
                        filled = true;
                    }
                }
            }

            // Runs when no branch entry matched or when a price list id was given. Only the ids
            // that are set go into the map.
            if (filled == false)
            {
                DataMap map = new DataMap(1);


                if (criteria.IDPriceList != int.MinValue)
                    map.Add("IDPriceList", criteria.IDPriceList);

                if (criteria.IDContact != int.MinValue)
                    map.Add("IDContact", criteria.IDContact);

                Fetch("pPriceSearchScope_S", map, PriceSearchScope.Get);
            }
        }

        /// <summary>
        /// DataPortal hands back the Criteria object it was given, so the cast matches what Get
        /// passes in.
        /// </summary>
        protected override void DataPortalFetch(Object criteria) { Fetch((Criteria)criteria); }

        #endregion
    }

    public sealed partial class PriceSearchScopeCollection
    {
        #region Properties

        /// <summary>
        /// Builds a new table on every read, with one row per scope in collection order.
        /// AcceptChanges leaves the rows Unchanged.
        /// </summary>
        public DataTable ParamTable
        {
            get
            {
                DataTable dataTable = new DataTable("dtPriceSearchScopeTable");
                dataTable.Columns.Add("IDContact", typeof(int)); ;
                dataTable.Columns.Add("ContactWeight", typeof(int));

                foreach (PriceSearchScope item in this)
                {
                    DataRow dr = dataTable.NewRow();

                    dr["IDContact"] = item.IDContact;
                    dr["ContactWeight"] = item.ContactWeight;

                    dataTable.Rows.Add(dr);
                }

                dataTable.AcceptChanges();
                return dataTable;
            }
        }

        #endregion
    }

    public sealed partial class PriceSearchScopeCollection : AvalancheX.BusinessListBase<PriceSearchScopeCollection, PriceSearchScope> 
    {
        #region Methods

        public static PriceSearchScopeCollection GetForPriceList(int idPriceList)
        {
            return Get(new Criteria(idPriceList));
        }

        public static PriceSearchScopeCollection GetForContact(int idContact)
        {
            return Get(new Criteria(idContact: idContact));
        }

        /// <summary>
        /// Private, so scopes can only be requested by price list or by contact through the two
        /// public factories.
        /// </summary>
        private static PriceSearchScopeCollection Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                PriceSearchScopeCollection PriceSearchScopeCollection = new PriceSearchScopeCollection();
                PriceSearchScopeCollection.Fetch(criteria);

                return PriceSearchScopeCollection;
            }
            else
            {
                return DataPortal.Fetch<PriceSearchScopeCollection>(criteria);
            }
        }

        #endregion

        #region Constructors

        private PriceSearchScopeCollection() { }

        private PriceSearchScopeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
