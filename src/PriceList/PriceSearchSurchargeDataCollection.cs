/*
 * Loads surcharge rows for a set of items within a price-search scope, then overwrites each row's
 * purchase price with a current net price found by role. Get and GetAsync wrap the scope and item
 * ids in a private Criteria object. On the server Get fetches in place; elsewhere the client data
 * portal fetches, and DataPortalFetch passes that request on to the same Fetch. Fetch first runs
 * the named query with the scope's parameter table and the ids, then does the price lookup and
 * patches the rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceSearchSurchargeDataCollection : AvalancheX.BusinessListBase<PriceSearchSurchargeDataCollection, PriceSearchSurchargeData>
    {

        #region Authorization Rules

        #endregion

        #region Validation Rules

        #endregion

        #region Factory Methods

        public static PriceSearchSurchargeDataCollection Get(PriceSearchScopeCollection priceSearchScopeCollection, List<int> idItemTable)
        {
            return Get(new Criteria(priceSearchScopeCollection, idItemTable));
        }

        /// <summary>
        /// Checks the execution location so that a call already running on the server skips the
        /// portal round trip and fetches directly.
        /// </summary>
        static PriceSearchSurchargeDataCollection Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var t = new PriceSearchSurchargeDataCollection();
                t.Fetch(criteria);
                return t;
            }

            return AvalancheX.Transport.Client.DataPortal.Fetch<PriceSearchSurchargeDataCollection>(criteria);
        }

        /// <summary>
        /// Unlike Get, this always goes through the client data portal, even when the caller is
        /// already on the server.
        /// </summary>
        public static Task<PriceSearchSurchargeDataCollection> GetAsync(PriceSearchScopeCollection priceSearchScopeCollection, List<int> idItemTable)
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<PriceSearchSurchargeDataCollection>(new Criteria(priceSearchScopeCollection, idItemTable));
        }

        PriceSearchSurchargeDataCollection()
        {

        }

        PriceSearchSurchargeDataCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion

        #region Server-side

        void Fetch(Criteria criteria)
        {
            // The ids are sent as an array, or as null when no list was given, because the
            // null-conditional call then skips ToArray.
            var map = new AvalancheX.Data.DataMap(2)
            {
                { "PriceSearchScope" , criteria.PriceSearchScopeCollection.ParamTable },
                { "IDItemTable", (criteria.IDItemTable?.ToArray()) },
            };
            Fetch("pPriceSearchSurchargeData_S", map, PriceSearchSurchargeData.Get);

            // The lookup result is keyed by item id, and rows whose id has no entry keep the
            // purchase price the query loaded. For example, with ids 5 and 7 and only 5 found, row
            // 5 takes the looked-up Value and row 7 stays as queried.
            var itemTable = PriceSearch.SearchActualNettoByRole(criteria.IDItemTable, 100, criteria.PriceSearchScopeCollection);

            foreach (var itemD in this)
            {
                if (itemTable.ContainsKey(itemD.IDItem))
                {
                    itemD.PurchasePrice = itemTable[itemD.IDItem].Value;
                }
            }
        }

        /// <summary>
        /// The criteria must be this class's Criteria; any other object fails the cast with an
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #endregion

        #region Server-side - partial implementations
        #endregion

        #region Criteria

        /// <summary>
        /// Carries the scope and the item ids together as one serializable criteria object. Both
        /// values are set once in the constructor, and their setters are private.
        /// </summary>
        [Serializable]
        sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            #region Property Definitions

            static AvalancheX.Business.FieldManager.IPropertyInfo<PriceSearchScopeCollection> PriceSearchScopeCollectionProperty = RegisterProperty<PriceSearchScopeCollection>(p => p.PriceSearchScopeCollection);
            public PriceSearchScopeCollection PriceSearchScopeCollection
            {
                get { return ReadProperty<PriceSearchScopeCollection>(PriceSearchScopeCollectionProperty); }
                private set { LoadProperty<PriceSearchScopeCollection>(PriceSearchScopeCollectionProperty, value); }
            }

            static AvalancheX.Business.FieldManager.IPropertyInfo<List<int>> IDItemTableProperty = RegisterProperty<List<int>>(p => p.IDItemTable);
            public List<int> IDItemTable
            {
                get { return ReadProperty<List<int>>(IDItemTableProperty); }
                private set { LoadProperty<List<int>>(IDItemTableProperty, value); }
            }

            #endregion

            #region Factory Methods

            public Criteria(PriceSearchScopeCollection priceSearchScopeCollection, List<int> idItemTable) 
            {
                this.PriceSearchScopeCollection = priceSearchScopeCollection;
                this.IDItemTable = idItemTable; 
            }

            #endregion

            #region Serialization

            Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

            #endregion
        }

        #endregion

        #region Event Handlers
        #endregion

        #region System.Object Overrides
        #endregion
    }
}
