/*
 * Fetches the hint rows that match a search text. Get with a callback, Get and GetAsync all wrap
 * the text in a Criteria. Synchronous Get on the client fetches in-process, and every other path
 * goes through the data portal, whose DataPortalFetch casts the criteria and calls Fetch. Fetch
 * sends the owner id from the current user and the converted search text to
 * "pPartnerVehicleHelper_S", building each row through PartnerVehicleHint.Get. Empty gives a list
 * without any query. The collection defines no save path.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Collection of partner information.
    /// </summary>
    /// <inheritdoc cref="BusinessListBase{T,T}" />
    /// <summary>
    /// Initializes a new <see cref="T:VELVITO.Library.Contact.PartnerVehicleHintCollection" /> instance.
    /// </summary>
    [Serializable]
    public sealed partial class PartnerVehicleHintCollection : BusinessListBase<PartnerVehicleHintCollection, PartnerVehicleHint>
    {
        #region Factory Methods

        /// <summary>
        /// Runs no query; the list starts with no items.
        /// </summary>
        public static PartnerVehicleHintCollection Empty()
        {
            return new PartnerVehicleHintCollection();
        }

        /// <summary>
        /// Loads a PartnerVehicleHintCollection collection.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerVehicleHintCollection>> callback, string searchedText)
        {
            // The result comes back through the callback, and the portal always runs the fetch.
            DataPortal.BeginFetch<PartnerVehicleHintCollection>(new Criteria(searchedText), callback);
        }

        /// <summary>
        /// Loads a PartnerVehicleHintCollection collection.
        /// </summary>
        public static PartnerVehicleHintCollection Get(string searchedText)
        {
            return Get(new Criteria(searchedText));
        }

        private static PartnerVehicleHintCollection Get(Criteria criteria)
        {
            // On the client the fetch runs in this process; otherwise DataPortal calls
            // DataPortalFetch, which reaches the same Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var list = new PartnerVehicleHintCollection();
                list.Fetch(criteria);
                return list;
            }

            return DataPortal.Fetch<PartnerVehicleHintCollection>(criteria);
        }

        /// <summary>Loads a PartnerVehicleHintCollection collection.</summary>
        public static Task<PartnerVehicleHintCollection> GetAsync(string searchedText)
        {
            // No client shortcut here; it always goes through the data portal.
            return DataPortal.FetchAsync<PartnerVehicleHintCollection>(new Criteria(searchedText));
        }

        #endregion Factory Methods

        private PartnerVehicleHintCollection()
        {
        }

        private PartnerVehicleHintCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #region Data Access

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<string> SearchedTextProperty = RegisterProperty<string>(p => p.SearchedText);

            public string SearchedText
            {
                get => ReadProperty(SearchedTextProperty);
                private set => LoadProperty(SearchedTextProperty, value);
            }

            public Criteria(string searchedText)
            {
                // Stored unchanged; conversion happens later in Fetch.
                SearchedText = searchedText;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }

        private void Fetch(Criteria criteria)
        {
            // SearchedText goes through ConvertTarget<SearchStringConverter> before it is sent,
            // and IDOwner comes from the current user's identity.
            DataMap map = new DataMap
            {
                { "IDOwner", ApplicationContext.User.Identity.IDOwner },
                { "SearchedText", criteria.SearchedText.ConvertTarget<SearchStringConverter>() }
            };

            // PartnerVehicleHint.Get turns each returned DataMap into one item.
            Fetch("pPartnerVehicleHelper_S", map, PartnerVehicleHint.Get);
        }

        #endregion Data Access

#pragma warning disable SA1124 // Do not use regions

        #region Overrides

#pragma warning restore SA1124 // Do not use regions

        /// <summary>Handles large changes for class's DataPortal_Fetch override operation execution.</summary>
        protected override void DataPortalFetch(object criteria)
        {
            // The cast expects this class's private Criteria, which only the factory methods
            // create.
            Fetch((Criteria)criteria);
        }

        #endregion Overrides
    }
}
