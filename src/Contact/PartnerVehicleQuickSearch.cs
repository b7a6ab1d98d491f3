/*
 * Runs a quick partner and vehicle search on the portal side and gives the caller the results as a
 * string. Execute and ExecuteAsync reject null or empty text, build the command with the text and
 * flag, and send it through the data portal. DataPortalExecute then sends the owner id, the
 * converted text, the flag and an output slot for "FoundResults" to
 * "pPartnerVehicle_QuickSearch_S". It reads the output back, clears SearchedText and stores the
 * results. Callers get FoundResults from the command the portal returns.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

// ReSharper disable PartialMethodWithSinglePart

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Quick search (Partner-vehicle).
    /// </summary>
    /// <inheritdoc cref="CommandBase{T}" />
    /// <summary>
    /// Initializes a new <see cref="T:VELVITO.Library.Contact.PartnerVehicleQuickSearch" /> instance.
    /// </summary>
    [Serializable]
    public sealed partial class PartnerVehicleQuickSearch : CommandBase<PartnerVehicleQuickSearch>
    {
        private static readonly IPropertyInfo<string> SearchedTextProperty = RegisterProperty<string>(p => p.SearchedText);

        public string SearchedText
        {
            get => ReadProperty(SearchedTextProperty);
            private set => LoadProperty(SearchedTextProperty, value);
        }

        private static readonly IPropertyInfo<bool> SearchContactsProperty = RegisterProperty<bool>(p => p.SearchContacts);

        public bool SearchContacts
        {
            get => ReadProperty(SearchContactsProperty);
            private set => LoadProperty(SearchContactsProperty, value);
        }

        private static readonly IPropertyInfo<string> FoundResultsProperty = RegisterProperty<string>(p => p.FoundResults);

        public string FoundResults
        {
            get => ReadProperty(FoundResultsProperty);
            private set => LoadProperty(FoundResultsProperty, value);
        }

#pragma warning disable SA1124 // Do not use regions

        #region Client side code

#pragma warning restore SA1124 // Do not use regions

        /// <summary>
        /// Calls the two-argument overload with searchContacts set to true.
        /// </summary>
        public static string Execute(string searchedText)
        {
            return Execute(searchedText, true);
        }

        public static string Execute(string searchedText, bool searchContacts)
        {
            // An empty string throws the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(searchedText))
            {
                throw new ArgumentNullException("searchedText");
            }

            PartnerVehicleQuickSearch cmd = new PartnerVehicleQuickSearch(searchedText, searchContacts);
            // FoundResults is read from the command that DataPortal.Execute returns, not from cmd.
            return DataPortal.Execute(cmd).FoundResults;
        }

        /// <summary>
        /// Same default as Execute: searchContacts is true.
        /// </summary>
        public static Task<string> ExecuteAsync(string searchedText)
        {
            return ExecuteAsync(searchedText, true);
        }

        public static async Task<string> ExecuteAsync(string searchedText, bool searchContacts)
        {
            if (string.IsNullOrEmpty(searchedText))
            {
                throw new ArgumentNullException("searchedText");
            }

            PartnerVehicleQuickSearch cmd = new PartnerVehicleQuickSearch(searchedText, searchContacts);
            return (await DataPortal.ExecuteAsync(cmd)).FoundResults;
        }

        /// <summary>
        /// Private, so commands are built only through Execute and ExecuteAsync, after the text is
        /// checked.
        /// </summary>
        private PartnerVehicleQuickSearch(string searchedText, bool searchContacts)
        {
            SearchedText = searchedText;
            SearchContacts = searchContacts;
        }

        private PartnerVehicleQuickSearch(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

#pragma warning disable SA1124 // Do not use regions

        #endregion Client side code

#pragma warning restore SA1124 // Do not use regions

        protected override void DataPortalExecute()
        {
            // IPersister is resolved from the service provider at execution time.
            IPersister persister = AvalancheX.Services.ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap
            {
                { "IDOwner", ApplicationContext.User.Identity.IDOwner },
                { "SearchedText", SearchedText.ConvertTarget<SearchStringConverter>() },
                { "SearchContacts", SearchContacts },
                { ("FoundResults", new OutputMapping(typeof(XDocument), 8000)), null }
            };

            persister.Execute("pPartnerVehicle_QuickSearch_S", map);

            // SearchedText is cleared before the command is returned, so the returned command no
            // longer holds the search text.
            SearchedText = string.Empty;
            // A null output becomes string.Empty, so FoundResults is never null after this runs.
            FoundResults = map["FoundResults"]?.ToString() ?? string.Empty;
        }
    }
}
