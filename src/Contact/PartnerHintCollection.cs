/*
 * Searches for partner hints and returns them as a list of PartnerHint items. Every public factory
 * wraps its arguments in a serializable Criteria. The data is then fetched either through the data
 * portal or, for the synchronous Get when it runs on the server, directly in process. The fetch
 * turns the criteria into a five-entry DataMap, adds the current user's owner ID, and hands the
 * map with a command name to the base Fetch, using PartnerHint.Get to build items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;
using System.Runtime.Serialization;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class PartnerHintCollection : BusinessListBase<PartnerHintCollection, PartnerHint>
    {
        #region Factory Methods
        /// <summary>
        /// Returns a collection with no items and runs no fetch.
        /// </summary>
        public static PartnerHintCollection Empty()
            => new PartnerHintCollection();

        /// <summary>
        /// Callback form: BeginFetch starts the fetch and reports the result or error through
        /// callback instead of returning it.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PartnerHintCollection>> callback,
            string searchedText, int[] idRoleList, int[] idObjectTypeList, string[] numIDExcludedList)
            => DataPortal.BeginFetch(new Criteria(searchedText, idRoleList, idObjectTypeList, numIDExcludedList), callback);

        public static PartnerHintCollection Get(string searchedText,
            int[] idRoleList, int[] idObjectTypeList, string[] numIDExcludedList)
            => Get(new Criteria(searchedText, idRoleList, idObjectTypeList, numIDExcludedList));

        /// <summary>
        /// On the server the collection is built and filled in this process, skipping a data portal
        /// call. Anywhere else, DataPortal.Fetch carries the Criteria across and ends in
        /// DataPortalFetch.
        /// </summary>
        private static PartnerHintCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new PartnerHintCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<PartnerHintCollection>(criteria);
        }

        /// <summary>
        /// Always goes through DataPortal.FetchAsync, with no server-side shortcut like the
        /// synchronous Get has.
        /// </summary>
        public static Task<PartnerHintCollection> GetAsync(string searchedText,
            int[] idRoleList, int[] idObjectTypeList, string[] numIDExcludedList)
            => DataPortal.FetchAsync<PartnerHintCollection>(new Criteria(searchedText, idRoleList, idObjectTypeList, numIDExcludedList));
        #endregion

        #region Constructors
        private PartnerHintCollection()
        { /* require use of factory methods */ }

        private PartnerHintCollection(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        { }
        #endregion

        #region Data Access
        /// <summary>
        /// Carries the four search arguments. Setters are private, so the constructor fixes the
        /// values, and the class is serializable so it can travel with a data portal call.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<string> SearchedTextProperty =
                RegisterProperty<string>(_ => _.SearchedText);
            public string SearchedText
            {
                get => ReadProperty(SearchedTextProperty);
                private set => LoadProperty(SearchedTextProperty, value);
            }

            private static readonly IPropertyInfo<int[]> IDRoleListProperty =
                RegisterProperty<int[]>(_ => _.IDRoleList);
            public int[] IDRoleList
            {
                get => ReadProperty(IDRoleListProperty);
                private set => LoadProperty(IDRoleListProperty, value);
            }

            private static readonly IPropertyInfo<int[]> IDObjectTypeListProperty =
                RegisterProperty<int[]>(_ => _.IDObjectTypeList);
            public int[] IDObjectTypeList
            {
                get => ReadProperty(IDObjectTypeListProperty);
                private set => LoadProperty(IDObjectTypeListProperty, value);
            }

            private static readonly IPropertyInfo<string[]> NumIDExcludedListProperty =
                RegisterProperty<string[]>(_ => _.NumIDExcludedList);
            public string[] NumIDExcludedList
            {
                get => ReadProperty(NumIDExcludedListProperty);
                private set => LoadProperty(NumIDExcludedListProperty, value);
            }

            public Criteria(string searchedText,
                int[] idRoleList, int[] idObjectTypeList, string[] numIDExcludedList)
            {
                SearchedText = searchedText;
                IDRoleList = idRoleList;
                IDObjectTypeList = idObjectTypeList;
                NumIDExcludedList = numIDExcludedList;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// Any criteria object that is not this Criteria type fails the cast with an
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
            => Fetch((Criteria)criteria);

        private void Fetch(Criteria criteria)
        {
            // Capacity 5 matches the five entries added below.
            var map = new DataMap(5);
            // The owner comes from the current user's identity, not from the criteria, so every
            // search passes the owner ID of the identity it runs under.
            map.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
            // The search text goes through SearchStringConverter.ConvertTarget before it is added.
            map.Add("SearchedText", SearchStringConverter.Instance.ConvertTarget(criteria.SearchedText));
            // The role and object-type arrays are passed unchanged, under keys ending in Table.
            map.Add("AllowedRolesTable", criteria.IDRoleList);
            map.Add("AllowedObjectTypesTable", criteria.IDObjectTypeList);
            // A null or empty exclusion list becomes null, because null?.Length compares as false.
            // Otherwise each NumID becomes one element, so ["123", "456"] gives
            // <List><NumID>123</NumID><NumID>456</NumID></List>.
            map.Add("NumIDExcludedList", criteria.NumIDExcludedList?.Length > 0 ? new System.Xml.Linq.XDocument(
                new System.Xml.Linq.XElement("List", criteria.NumIDExcludedList.Select(i =>
                new System.Xml.Linq.XElement("NumID", i)))) : null);
            // PartnerHint.Get has the factory shape the base Fetch takes, turning a DataMap into
            // one item.
            Fetch("pPartnerHelper_S", map, PartnerHint.Get);
        }
        #endregion
    }
}
