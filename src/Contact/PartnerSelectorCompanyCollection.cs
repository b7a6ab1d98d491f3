/*
 * Runs a company partner search and holds its results as a list of PartnerSelectorCompany items.
 * Callers use one of the Get or GetAsync factories, which pack their four arguments into a private
 * Criteria; on the server the list is filled directly, otherwise the data portal carries the
 * criteria across and ends in DataPortalFetch. Fetch keeps the criteria in fields, queries only
 * when all four parameters are present, and then appends a blank item that carries the searched
 * NumID. The kept fields travel with the list through OnGetState and OnSetState.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class PartnerSelectorCompanyCollection : BusinessListBase<PartnerSelectorCompanyCollection, PartnerSelectorCompany>
    {
        #region Properties
        /// <summary>
        /// int.MinValue in these fields means "not given"; Fetch leaves a parameter out of the
        /// query when it still holds that value.
        /// </summary>
        private int _idObjectType = int.MinValue;
        private int _mode = int.MinValue;
        private string _numID;
        private int _idCountry = int.MinValue;
        public int IDObjectType => _idObjectType;
        public int IDCountry => _idCountry;        
        #endregion
        #region Access
        /// <summary>
        /// Appends a new, unsaved item, so its ResultState is None, and seeds it with the NumID the
        /// search used.
        /// </summary>
        private PartnerSelectorCompany AddItem()
        {
            var c = PartnerSelectorCompany.New();            
            c.NumID = this._numID;
            Add(c);
            return c;
        }
        #endregion
        #region 
        /// <summary>
        /// Carries the four search arguments through the data portal as one serializable object;
        /// the private setters keep them fixed after construction.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            public int IDObjectType
            {
                get { return ReadProperty(IDObjectTypeProperty); }
                private set { LoadProperty(IDObjectTypeProperty, value); }
            }
            private static AvalancheX.Business.FieldManager.IPropertyInfo<PartnerSelector.SelectionMode> ModeProperty = RegisterProperty<PartnerSelector.SelectionMode>(p => p.Mode);
            public PartnerSelector.SelectionMode Mode
            {
                get { return ReadProperty(ModeProperty); }
                private set { LoadProperty(ModeProperty, value); }
            }
            private static AvalancheX.Business.FieldManager.IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID);
            public string NumID
            {
                get
                {
                    return ReadProperty(NumIDProperty);
                }
                private set { LoadProperty(NumIDProperty, value); }
            }
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
            public int IDCountry
            {
                get { return ReadProperty(IDCountryProperty); }
                private set { LoadProperty(IDCountryProperty, value); }
            }
            public Criteria(int idObjectType, PartnerSelector.SelectionMode mode, string numID, int idCountry)
            {
                IDObjectType = idObjectType;
                Mode = mode;
                NumID = numID;
                IDCountry = idCountry;
            }

            #region Serialization
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context){ }
            #endregion
        }

        #endregion

        #region Factory
        /// <summary>
        /// Async Get
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="idObjectType"></param>
        public static void Get(EventHandler<DataPortalResult<PartnerSelectorCompanyCollection>> callback, int idObjectType, PartnerSelector.SelectionMode mode, string numID, int idCountry)
        {
            // Returns at once; the result or error reaches the caller through the callback.
            DataPortal.BeginFetch<PartnerSelectorCompanyCollection>(new Criteria(idObjectType, mode, numID,idCountry), callback);
        }
        public static PartnerSelectorCompanyCollection Get(int idObjectType, PartnerSelector.SelectionMode mode, string numID, int idCountry)
        {
            return Get(new Criteria(idObjectType, mode, numID, idCountry));
        }

        private static PartnerSelectorCompanyCollection Get(Criteria criteria)
        {
            // When already on the server, fetches in place without going through the data portal;
            // anywhere else, the portal runs the fetch and returns the list.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var r = new PartnerSelectorCompanyCollection();
                r.Fetch(criteria);
                return r;
            }
            else return DataPortal.Fetch<PartnerSelectorCompanyCollection>(criteria);
        }
        /// <summary>
        /// Task-based version of the same fetch, always routed through the data portal.
        /// </summary>
        public static Task<PartnerSelectorCompanyCollection> GetAsync(int idObjectType, PartnerSelector.SelectionMode mode, string numID, int idCountry)
        {
            return DataPortal.FetchAsync<PartnerSelectorCompanyCollection>(new Criteria(idObjectType, mode, numID, idCountry));
        }
        #endregion

        #region Root members.
        private PartnerSelectorCompanyCollection() { /* require use of factory methods */ }
        #endregion
        #region Serializable implementation
        private PartnerSelectorCompanyCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Used by BusinessBase to deserialize object.*/ }
        #endregion
        #region Serialization
        /// <summary>
        /// Adds the kept criteria fields to the serialized state, with _mode stored as an int.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idObjectType", _idObjectType);
            info.AddValue("_mode", _mode);
            info.AddValue("_numID", _numID);
            info.AddValue("_idCountry", _idCountry);
        }
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // Each field is read only when its key is present, so state without a key leaves that
            // field at its default.
            var names = info.GetNameSet();
            if (names.Contains("_idObjectType")) { _idObjectType = info.GetValue<int>("_idObjectType"); }
            if (names.Contains("_mode")) { _mode = info.GetValue<int>("_mode"); }
            if (names.Contains("_numID")) { _numID = info.GetValue<string>("_numID"); }
            if (names.Contains("_idCountry")) { _idCountry = info.GetValue<int>("_idCountry"); }
        }
        #endregion
        #region Backend methods.
        /// <summary>
        /// Copies the criteria into fields first, so they are kept and serialized even when no
        /// query runs.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            _idObjectType = criteria.IDObjectType;
            _mode = (int)criteria.Mode;
            _numID = criteria.NumID;
            _idCountry = criteria.IDCountry;
            // Sized for the four parameters; IDOwner comes from the current user's identity and
            // IDObjectType is always added.
            var map = new DataMap(4);
            map.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
            map.Add("IDObjectType", _idObjectType);
            // IDCountry and NumID are added only when set, so the map reaches four entries only
            // when both are given.
            if (_idCountry != int.MinValue) map.Add("IDCountry", _idCountry);
            if (!String.IsNullOrEmpty(_numID)) map.Add("NumID", _numID);
            // With a missing parameter the list stays empty, without even the blank item; for
            // example, NumID "" leaves three entries and returns here.
            if (!map.Count.Equals(4)) { return; }
            // Runs the stored procedure with the map, passing PartnerSelectorCompany.Get as the
            // factory that turns a DataMap into a fetched item.
            Fetch("pPartnerSelectorCompany_S", map, PartnerSelectorCompany.Get);
            // Placed after the fetch, so the blank candidate with the searched NumID is always the
            // last item.
            AddItem();
        }
        #endregion
        #region Data Access - Fetch (Retrieve)
        /// <summary>
        /// Entry point the data portal calls; the cast holds because every factory here passes a
        /// Criteria.
        /// </summary>
        protected override void DataPortalFetch(object criteria) { Fetch((Criteria)criteria); }
        #endregion
    }
}
