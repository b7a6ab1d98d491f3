/*
 * Holds a user's document search filter and runs it through the data portal to get matching
 * document IDs. The registered properties are mapped by the data mapper into parameters of a
 * stored procedure, and the resulting IDs are loaded into IDList. The three state flags are views
 * over codes -1, 0 and 1 in IDStateTable. SearchAsync sends the filter to DataPortal.ExecuteAsync,
 * which reaches DataPortalExecute, then Execute and GetIDsCore, and the IDs are read from the
 * object the portal returns.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed partial class DocExtFilter : BusinessBase<DocExtFilter>
    {
        #region Fields

        /// <summary>
        /// The search text passes through SearchStringConverter when it is mapped for the fetch.
        /// </summary>
        private static IPropertyInfo<string> SearchedTextProperty = RegisterProperty<string>(p => p.SearchedText, new PropertyMetadata.Fetch { Converter = SearchStringConverter.Instance });
        private static IPropertyInfo<List<int>> IDDocObjectTypeTableProperty = RegisterProperty<List<int>>(p => p.IDDocObjectTypeTable, Resources.DocFilter_IDDocObjectTypeTable);
        private static IPropertyInfo<List<int>> IDBranchTableProperty = RegisterProperty<List<int>>(p => p.IDBranchTable, Resources.DocFilter_IDBranchTable);
        private static IPropertyInfo<List<int>> IDStateTableProperty = RegisterProperty<List<int>>(p => p.IDStateTable);
        private static IPropertyInfo<DateTime> DocDateFromProperty = RegisterProperty<DateTime>(p => p.DocDateFrom, Resources.DocExtFilter_DocDateFrom);
        private static IPropertyInfo<DateTime> DocDateToProperty = RegisterProperty<DateTime>(p => p.DocDateTo, Resources.DocExtFilter_DocDateTo);
        /// <summary>
        /// Fetch(false) metadata is set on IDList, which only receives results.
        /// </summary>
        private static IPropertyInfo<int[]> IDListProperty = RegisterProperty<int[]>(p => p.IDList, new PropertyMetadata.Fetch(false));

        #endregion

        #region Properties

        public string SearchedText
        {
            get { return ReadProperty(SearchedTextProperty); }
            set { SetProperty(SearchedTextProperty, value); }
        }

        public List<int> IDDocObjectTypeTable
        {
            get { return ReadProperty(IDDocObjectTypeTableProperty); }
            set { SetProperty(IDDocObjectTypeTableProperty, value); }
        }

        public List<int> IDBranchTable
        {
            get { return ReadProperty(IDBranchTableProperty); }
            set { SetProperty(IDBranchTableProperty, value); }
        }

        public List<int> IDStateTable
        {
            get { return ReadProperty(IDStateTableProperty); }
            set { SetProperty(IDStateTableProperty, value, OnIDStateTableChanged); }
        }

        /// <summary>
        /// Adds or removes -1 in the existing list instead of replacing it, so SetProperty and
        /// OnIDStateTableChanged do not run and only this flag's change is raised. For example, {0}
        /// becomes {0, -1} when set to true. The equality check keeps the list from getting a
        /// duplicate through this setter.
        /// </summary>
        public bool StateDeleted
        {
            get { return IDStateTable.Contains(-1); }
            set
            {
                if (StateDeleted != value)
                {
                    if (value)
                        IDStateTable.Add(-1);
                    else
                        IDStateTable.Remove(-1);

                    OnPropertyChanged(nameof(StateDeleted));
                }
            }
        }

        /// <summary>
        /// Same pattern as StateDeleted, using code 0.
        /// </summary>
        public bool StateOpened
        {
            get { return IDStateTable.Contains(0); }
            set
            {
                if (StateOpened != value)
                {
                    if (value)
                        IDStateTable.Add(0);
                    else
                        IDStateTable.Remove(0);

                    OnPropertyChanged(nameof(StateOpened));
                }
            }
        }

        /// <summary>
        /// Same pattern as StateDeleted, using code 1.
        /// </summary>
        public bool StateClosed
        {
            get { return IDStateTable.Contains(1); }
            set
            {
                if (StateClosed != value)
                {
                    if (value)
                        IDStateTable.Add(1);
                    else
                        IDStateTable.Remove(1);

                    OnPropertyChanged(nameof(StateClosed));
                }
            }
        }

        public DateTime DocDateFrom
        {
            get { return ReadProperty(DocDateFromProperty); }
            set { SetProperty(DocDateFromProperty, value); }
        }

        public DateTime DocDateTo
        {
            get { return ReadProperty(DocDateToProperty); }
            set { SetProperty(DocDateToProperty, value); }
        }

        public int[] IDList
        {
            get { return ReadProperty(IDListProperty); }
            private set { LoadProperty(IDListProperty, value); }
        }
        #endregion

        #region Change Properties

        /// <summary>
        /// Assigning a new list can change all three flags at once, so a change is raised for each
        /// of them.
        /// </summary>
        private void OnIDStateTableChanged(List<int> oldValue, List<int> newValue)
        {
            OnPropertyChanged(nameof(StateDeleted));
            OnPropertyChanged(nameof(StateOpened));
            OnPropertyChanged(nameof(StateClosed));
        }

        #endregion

        #region Methods

        /// <summary>
        /// The filter counts as applied when text is present, when the state list is exactly {0},
        /// or when DocDateFrom is set. A list of {0, 1} does not count, and neither does DocDateTo
        /// alone.
        /// </summary>
        private bool IsAppliedCore { get { return !string.IsNullOrEmpty(SearchedText) || (IDStateTable.Count == 1 && IDStateTable[0] == 0) || DocDateFrom != DateTime.MinValue; } }

        public bool CanSearch() { return IsAppliedCore; }

        public async Task<int[]> SearchAsync()
        {
            // Returns null, not an empty array, when the filter is not applied, so callers must
            // handle null.
            if (!CanSearch())
                return null;
            // The IDs are read from the object the portal returns, not from this instance.
            var item = await DataPortal.ExecuteAsync(this);
            return item.IDList;
        }

        #endregion

        #region Set Defaults

        private void SetDefaultValues()
        {
            // Replaces the empty list from the constructor with one holding the current user's
            // branch.
            IDBranchTable = new List<int>() { ApplicationContext.User.Identity.IDBranch };
        }

        #endregion

        #region Validations

        protected override void AddBusinessRules()
        {
            // Rules
            ValidationRules.AddRule(Compare<DateTime>,
                new CompareRuleArgs(DocDateFromProperty, DocDateToProperty, Operator.EqualLessThan));
            // The two rules state the same bound from each side, so a bad pair of dates flags both
            // properties; DocDateTo is also registered as dependent on DocDateFrom.
            ValidationRules.AddRule(Compare<DateTime>,
                new CompareRuleArgs(DocDateToProperty, DocDateFromProperty, Operator.EqualGreaterThan));

            // Dependent Properties
            ValidationRules.AddDependentProperty(DocDateFromProperty, DocDateToProperty, true);
        }

        #endregion

        #region Factory Methods

        public static DocExtFilter New() { return new DocExtFilter(); }

        #endregion
    }

    public sealed partial class DocExtFilter
    {
        #region Constructors

        private DocExtFilter()
        {
            // The lists are loaded before the defaults are set, so the state flag getters and
            // setters always have a list to work with.
            LoadProperty(IDDocObjectTypeTableProperty, new List<int>());
            LoadProperty(IDBranchTableProperty, new List<int>());
            LoadProperty(IDStateTableProperty, new List<int>());
            SetDefaultValues();
        }

        #endregion

        #region Serializing

        private DocExtFilter(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #endregion

        #region Private Methods

        private int[] GetIDsCore()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            var resultMappings = new DataMapping[] { "IDDoc" };
            // Builds the parameter map from this filter's properties by their fetch mappings, then
            // adds the current user's owner ID as an extra parameter.
            var map = DataMapper.GetMap(this, DataMapper.GetMappings<PropertyMetadata.Fetch>(this));
            map.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
            var maps = persister.Fetch("pDocExtFilter_S", resultMappings, map, -1);
            // Casts each row's IDDoc to int and keeps the rows in the order the procedure returns
            // them.
            return maps.Select(i => (int)i["IDDoc"]).ToArray();
        }

        private void Execute()
        {
            // The private setter loads the IDs without going through change handling.
            IDList = GetIDsCore();
        }

        #endregion

        #region Data Access

        /// <summary>
        /// The criteria argument is ignored, because the filter's own properties carry all search
        /// input.
        /// </summary>
        protected override void DataPortalExecute(object criteria)
        {
            Execute();
        }

        #endregion
    }
}
