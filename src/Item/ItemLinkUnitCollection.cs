/*
 * Loads a serializable list of ItemLinkUnit children for one item, with an object type id that is
 * passed along with it. The public factories wrap both ids in a private Criteria. The synchronous
 * path fills a new instance directly when it already runs on the server, and otherwise goes
 * through the data portal, whose DataPortalFetch hook casts the criteria back and calls Fetch.
 * Fetch passes the command name, the criteria and ItemLinkUnit.Get, as the per-row child factory,
 * to the base list fetch.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using System.Runtime.Serialization;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Services;
namespace VELVITO.Library.Item
{
    /// <summary>
	/// ItemLinkUnitCollection (business list).
	/// </summary>
	[Serializable]    
    public sealed class ItemLinkUnitCollection : BusinessListBase<ItemLinkUnitCollection, ItemLinkUnit>
    {
        #region Factory Methods

        /// <summary>
        /// Factory method. Loads a <see cref="ItemLinkUnitCollection"/> collection.
        /// </summary>
        /// <param name="idItem"></param>
        /// <param name="idObjectType"></param>
        /// <returns>A reference to the fetched <see cref="ItemLinkUnitCollection"/> collection.</returns>
        public static ItemLinkUnitCollection Get(int idItem, int idObjectType = int.MinValue)
        {
            // When the caller omits idObjectType it is int.MinValue, and that value is carried in
            // the criteria unchanged.
            return Get(new Criteria(idItem, idObjectType));
        }

        /// <summary>
        /// Factory method. Asynchronously loads a <see cref="ItemLinkUnitCollection"/> collection.
        /// </summary>
        /// <param name="idItem"></param>
        /// <param name="idObjectType"></param>
        /// <returns>A reference to the fetched <see cref="ItemLinkUnitCollection"/> collection.</returns>
        public static Task<ItemLinkUnitCollection> GetAsync(int idItem, int idObjectType = int.MinValue)
        {
            // Skips the server check and always goes through the data portal.
            return DataPortal.FetchAsync<ItemLinkUnitCollection>(new Criteria(idItem, idObjectType));
        }

        private static ItemLinkUnitCollection Get(Criteria criteria)
        {
            // On the server the list is filled in place rather than making another data portal
            // call.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ItemLinkUnitCollection();
                result.Fetch(criteria);
                return result;
            }

            return DataPortal.Fetch<ItemLinkUnitCollection>(criteria);
        }

        private static Task<ItemLinkUnitCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemLinkUnitCollection>(criteria);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances come only from the factories or the data portal.
        /// </summary>
        private ItemLinkUnitCollection()
        { }

        /// <summary>
        /// Used when the list is deserialized; the state goes to the base class.
        /// </summary>
        private ItemLinkUnitCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Criteria.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Both ids are stored as registered properties so they travel with the data portal
            /// request.
            /// </summary>
            public Criteria(int idItem, int idObjectType)
            {
                this.IDItem = idItem;
                this.IDObjectType = idObjectType;
            }

            #region Constructor

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }

            #endregion

            #region Properties

            #region IDItem

            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            public int IDItem
            {
                get { return ReadProperty<int>(IDItemProperty); }
                private set { LoadProperty<int>(IDItemProperty, value); }
            }

            #endregion

            #region IDObjectType

            private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            public int IDObjectType
            {
                get { return ReadProperty<int>(IDObjectTypeProperty); }
                private set { LoadProperty<int>(IDObjectTypeProperty, value); }
            }

            #endregion

            #endregion
        }

        #endregion

        #region Fetching

        private void Fetch(Criteria criteria)
        {
            this.FetchCore(criteria, ItemLinkUnit.Get);
        }

        private void FetchCore(Criteria criteria, Func<DataMap, ItemLinkUnit> getChild)
        {
            // getChild builds one ItemLinkUnit from a DataMap; the base fetch receives it together
            // with the command name and criteria.
            base.Fetch("pItemLinkUnit_S", criteria, getChild, -1);
        }

        #endregion

        #region DataPortal hooks

        protected override void DataPortalFetch(object criteria)
        {
            // Any criteria object that is not a Criteria makes this cast throw
            // InvalidCastException.
            this.Fetch((Criteria)criteria);
        }

        #endregion
    }
}
