#region using statements
using System;
using AvalancheX;
using AvalancheX.Transport.Client;
using BRATEREX.Library.Properties;
#endregion

namespace VELVITO.Library.Payment
{
    #region Main Object

    /// <summary>
    /// Payment service item list.<br />
    /// This is a generated <see cref="PaymentServiceItemCollection"/> business object.
    /// </summary>
    /// <remarks>
    /// This class is a collection of type <see cref="PaymentServiceItem"/> objects.
    /// </remarks>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "Microsoft.Naming",
        "CA1707:IdentifiersShouldNotContainUnderscores",
        Justification = "Using tablenames for consistensy whith 'pa_' SP-naming conventions.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Microsoft.Naming",
    "CA1724:TypeNamesShouldNotMatchNamespaces",
    MessageId = "BRATEREX.Library",
    Justification = "Naming compliant with object model.")]
    public sealed class PaymentServiceItemCollection : BusinessListBase<PaymentServiceItemCollection, PaymentServiceItem>
    {
        #region Factory Methods

        /// <summary>
        /// Generates empty object.
        /// </summary>
        public static PaymentServiceItemCollection Empty()
        {
            // Gives an empty list without a database call.
            return new PaymentServiceItemCollection();
        }

        /// <summary>
        /// Get Items list object asynchronously.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PaymentServiceItemCollection>> callback)
        {
            // Callback-based fetch; it always goes through the data portal.
            DataPortal.BeginFetch<PaymentServiceItemCollection>(callback);
        }

        /// <summary>
        /// Get Items list object (synchronous).
        /// </summary>
        public static PaymentServiceItemCollection Get()
        {
            // On the server the list loads directly, avoiding a second trip through the data
            // portal.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new PaymentServiceItemCollection();
                obj.Fetch();
                return obj;
            }

            return DataPortal.Fetch<PaymentServiceItemCollection>();
        }

        public static System.Threading.Tasks.Task<PaymentServiceItemCollection> GetAsync()
        {
            // Unlike Get, this always uses the data portal, even on the server.
            return DataPortal.FetchAsync<PaymentServiceItemCollection>();
        }

        #endregion

        #region Constructors

        private PaymentServiceItemCollection() 
        { 
            /* require use of factory method */ 
        }

        #endregion

        #region Serialization

        #region ISerializable Members

        /// <summary>
        /// Used by serialization to create an instance of the type.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        private PaymentServiceItemCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion

        #endregion

        #region Data Access

        /// <summary>
        /// Loads all Items.
        /// </summary>
        private void Fetch()
        {
            // The list is limited to the owner of the current user's identity, so each user sees
            // only their own owner's services.
            var param = new AvalancheX.Data.DataMap(1)
                {
                    { "IDOwner", AvalancheX.ApplicationContext.User.Identity.IDOwner }
                };

            // Each returned row becomes a PaymentServiceItem through its map factory.
            base.Fetch("pPaymentServiceItem_S", param, PaymentServiceItem.Get);
        }

        /// <summary>
        /// Called when [fetch].
        /// </summary>
        protected override void DataPortalFetch(Object criteria)
        {
            // Criteria are ignored; the owner always comes from the current user.
            Fetch();
        }

        #endregion

    }

    #endregion
}
