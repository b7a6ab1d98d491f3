/*
 * Holds a serializable list of ContactLocationStoreAmount items loaded for the signed-in user's
 * branch. The factory methods either build the list in-process when already running on the server,
 * or go through DataPortal. DataPortal reaches the same private Create and Fetch through the
 * DataPortalCreate and DataPortalFetch overrides. Creating gives an empty list.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Store
{
    [Serializable]
    [RunLocal]
    public sealed class ContactLocationStoreAmountCollection : BusinessListBase<ContactLocationStoreAmountCollection, ContactLocationStoreAmount>
    {
        #region factory

        public static ContactLocationStoreAmountCollection New()
        {
            // On the server the list is built and loaded directly, skipping the portal; elsewhere
            // the portal does the same work through the overrides below.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ContactLocationStoreAmountCollection result = new ContactLocationStoreAmountCollection();
                result.Create();
                return result;
            }
            else
            {
                return DataPortal.Create<ContactLocationStoreAmountCollection>();
            }
        }

        public static Task<ContactLocationStoreAmountCollection> NewAsync()
        {
            return DataPortal.CreateAsync<ContactLocationStoreAmountCollection>();
        }

        /// <summary>
        /// Callback form, where the loaded list arrives through the handler instead of a return
        /// value.
        /// </summary>
        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<ContactLocationStoreAmountCollection>> callback)
        {
            DataPortal.BeginFetch<ContactLocationStoreAmountCollection>(callback);
        }

        public static ContactLocationStoreAmountCollection Get()
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ContactLocationStoreAmountCollection result = new ContactLocationStoreAmountCollection();
                result.Fetch();
                return result;
            }
            else
            {
                return DataPortal.Fetch<ContactLocationStoreAmountCollection>();
            }
        }

        public static Task<ContactLocationStoreAmountCollection> GetAsync()
        {
            return DataPortal.FetchAsync<ContactLocationStoreAmountCollection>();
        }

        private ContactLocationStoreAmountCollection() { }

        /// <summary>
        /// Deserialization constructor, which hands the serialized state to the base list.
        /// </summary>
        private ContactLocationStoreAmountCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        #endregion factory

        /// <summary>
        /// There is nothing to initialize, so a new collection starts empty.
        /// </summary>
        private void Create()
        {
        }

        private void Fetch()
        {
            // The query is filtered by the current identity's branch, so two users in different
            // branches get different lists, and ContactLocationStoreAmount.Get builds each item.
            DataMap map = new DataMap { { "IDBranch", ApplicationContext.User.Identity.IDBranch } };
            Fetch("pContactLocationStoreAmount_S", map, ContactLocationStoreAmount.Get);
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        /// <summary>
        /// The criteria are ignored, and the fetch always uses the current user's branch.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch();
        }
    }
}
