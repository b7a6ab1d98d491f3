using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Threading.Tasks;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Tools;


namespace VELVITO.Library.Contact
{
    
    /// <summary>
    /// Quick search service for partners. 
    /// </summary>
    [Serializable]
    public class PartnerQuickSearch : CommandBase<PartnerQuickSearch>
    {
        #region Properties registration

        /// <summary>
        /// Enables the storing of a specified value in the <see cref="SearchedText"/> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> SearchedTextProperty =
            RegisterProperty<string>(p => p.SearchedText);

        /// <summary>
        /// Enables the storing of a specified value in the <see cref="FoundResults"/> property. 
        /// </summary>
        private static readonly IPropertyInfo<string> FoundResultsProperty =
            RegisterProperty<string>(p => p.FoundResults);

        /// <summary>
        /// Enables the storing of a specified value in the <see cref="AllowedRolesTable"/> property. 
        /// </summary>
        private static readonly IPropertyInfo<int[]> AllowedRolesTableProperty =
            RegisterProperty<int[]>(p => p.AllowedRolesTable);

        /// <summary>
        /// Enables the storing of a specified value in the <see cref="AllowedObjectTypesTable"/> property. 
        /// </summary>
        private static readonly IPropertyInfo<int[]> AllowedObjectTypesTableProperty =
            RegisterProperty<int[]>(p => p.AllowedObjectTypesTable);

        /// <summary>
        /// Enables the storing of a specified value in the <see cref="NumIDExcludedList"/> property. 
        /// </summary>
        private static readonly IPropertyInfo<string[]> NumIdExcludedListProperty =
            RegisterProperty<string[]>(p => p.NumIDExcludedList);

        #endregion
        #region Factory methods

        /// <summary>
        /// Starts the execution, sending to the <see cref="DataPortal"/>, an object with the given parameters. 
        /// </summary>
        /// <param name="searchedText">The <see cref="string"/> value to be sent to the <see cref="SearchedText"/> property. </param>
        /// <param name="allowedRoles">The value to be sent to the <see cref="AllowedRolesTable"/> property. </param>
        /// <param name="allowedObjectTypes">The value to be sent to the <see cref="AllowedObjectTypesTable"/> property. </param>
        /// <param name="numIdExcludedList">The value to be sent to the <see cref="NumIDExcludedList"/> property. </param>
        /// <returns>The found results. </returns>
        public static string Execute(string searchedText, int[] allowedRoles = null, int[] allowedObjectTypes = null, string[] numIdExcludedList = null)
        {
            // An empty search text also throws ArgumentNullException, not just null.
            if (string.IsNullOrEmpty(searchedText))
                throw new ArgumentNullException(nameof(searchedText));

            return DataPortal.Execute(new PartnerQuickSearch(searchedText, allowedRoles, allowedObjectTypes, numIdExcludedList)).FoundResults;

        }

        /// <summary>
        /// Starts the execution, sending to the <see cref="DataPortal"/>, an object with the given parameters, asynchronously. 
        /// </summary>
        /// <param name="searchedText">The <see cref="string"/> value to be sent to the <see cref="SearchedText"/> property. </param>
        /// <param name="allowedRoles">The value to be sent to the <see cref="AllowedRolesTable"/> property. </param>
        /// <param name="allowedObjectTypes">The value to be sent to the <see cref="AllowedObjectTypesTable"/> property. </param>
        /// <param name="numIdExcludedList">The value to be sent to the <see cref="NumIDExcludedList"/> property. </param>
        /// <returns>The result of the execution is Task. </returns>
        public static async Task<string> ExecuteAsync(string searchedText, int[] allowedRoles = null, int[] allowedObjectTypes = null, string[] numIdExcludedList = null)
        {
            if (string.IsNullOrEmpty(searchedText))
                throw new ArgumentNullException(nameof(searchedText));

            return (await DataPortal.ExecuteAsync(new PartnerQuickSearch(searchedText, allowedRoles, allowedObjectTypes, numIdExcludedList))).FoundResults;

        }

        #endregion

        #region Constructors

        private PartnerQuickSearch(string searchedText, int[] allowedRoles, int[] allowedObjectTypes, string[] numIDExcludedList)
        {
            SearchedText = searchedText;
            // Missing filters become empty arrays, so the execute step can read Length and pass
            // the arrays on without null checks.
            AllowedRolesTable = allowedRoles ?? Array.Empty<int>();
            AllowedObjectTypesTable = allowedObjectTypes ?? Array.Empty<int>();
            NumIDExcludedList = numIDExcludedList ?? Array.Empty<string>();
            
        }

        private PartnerQuickSearch(SerializationInfo info, StreamingContext context)
            : base(info, context){}

        #endregion

        #region Business Properties and Methods

        /// <summary>
        /// Gets a <see cref="string"/> containing the searched text. 
        /// </summary>
        public string SearchedText
        {
            get { return ReadProperty(SearchedTextProperty); }
            private set { LoadProperty(SearchedTextProperty, value); }
        }

        /// <summary>
        /// Gets a <see cref="string"/> containing the found results. 
        /// </summary>
        public string FoundResults
        {
            get { return ReadProperty(FoundResultsProperty); }
            private set { LoadProperty(FoundResultsProperty, value); }
        }

        /// <summary>
        /// Gets an <see cref="int"/> array containing the valid roles for the search. 
        /// </summary>
        public int[] AllowedRolesTable
        {
            get { return ReadProperty(AllowedRolesTableProperty); }
            private set { LoadProperty(AllowedRolesTableProperty, value); }
        }

        /// <summary>
        /// Gets an <see cref="int"/> array containing the valid object types for the search.
        /// </summary>
        public int[] AllowedObjectTypesTable
        {
            get { return ReadProperty(AllowedObjectTypesTableProperty); }
            private set { LoadProperty(AllowedObjectTypesTableProperty, value); }
        }

        /// <summary>
        /// Gets an <see cref="string"/> array containing excluded person id in the search. 
        /// </summary>
        public string[] NumIDExcludedList
        {
            get { return ReadProperty(NumIdExcludedListProperty); }
            private set { LoadProperty(NumIdExcludedListProperty, value); }
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Defines the Data access rules for partner search.
        /// </summary>
        protected override void DataPortalExecute()
        {
            var db = AvalancheX.Services.ServiceProvider.GetService<IPersister>();
            // The text is converted by SearchStringConverter before it reaches the stored
            // procedure, so what is stored does not match the raw input.
            var searchedText = SearchStringConverter.Instance.ConvertTarget(SearchedText);
            // No exclusions are passed as null rather than an empty List element. For example,
            // {"12","40"} becomes <List><NumID>12</NumID><NumID>40</NumID></List>.
            XDocument excludedNumIDList = NumIDExcludedList.Length != 0 ? 
                    new XDocument(
                        new XElement("List",
                            from i in NumIDExcludedList
                            select new XElement("NumID", i))):null;

            var dataMap = new DataMap(6)
            {
                {"IDOwner",ApplicationContext.User.Identity.IDOwner},
                {"SearchedText", searchedText},
                {"AllowedRolesTable", AllowedRolesTable},
                {"AllowedObjectTypesTable", AllowedObjectTypesTable},
                {"NumIDExcludedList", excludedNumIDList},
                {("FoundResults", typeof(XDocument)), null}
            };

            db.Execute("pPartner_QuickSearch_S", dataMap, -1, false);
            
            // The inputs are cleared before the command returns, so only FoundResults goes back to
            // the caller.
            SearchedText = string.Empty;
            // No result becomes an empty string, never null.
            FoundResults = dataMap["FoundResults"]?.ToString() ?? string.Empty;
            AllowedRolesTable = Array.Empty<int>();
            AllowedObjectTypesTable = Array.Empty<int>();
            NumIDExcludedList = Array.Empty<string>();
        }

        #endregion
        
    }
}
