/*
 * Holds the list of company records stored for one contact and lets a ContactCompanyEdit parent
 * start a new record from its current values. Fetch loads the list through the stored procedure
 * pContactCompany_Hierarchy_S and builds each item with ContactCompany.Get. The static Get and
 * GetAsync methods choose between a direct fetch on the server and a DataPortal call elsewhere.
 * The parent reads this list lazily, copies edits on its first new record back onto itself in
 * OnChildChanged, and fetches the list again after each Update.
 */
using AvalancheX;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ContactCompanyHierarchy : BusinessListBase<ContactCompanyHierarchy, ContactCompany>
    {
        #region AddNew

        /// <summary>
        /// A new record is allowed only while the list has no unsaved changes.
        /// </summary>
        public bool CanAddNewHistoryRecord()
        {
            return !IsDirty;
        }

        /// <summary>
        /// Requires Parent to be a ContactCompanyEdit: the as-cast yields null for any other
        /// parent, and the first property read then throws. The new record starts as a copy of the
        /// parent's current values, NumVATSK included, and is added to this list; later edits to it
        /// are what the parent copies back in OnChildChanged.
        /// </summary>
        public ContactCompany AddNew()
        {
            var company = ContactCompany.New();
            var parentEdit = Parent as ContactCompanyEdit;
            company.Name = parentEdit.Name;
            company.AltName = parentEdit.AltName;
            company.NumID = parentEdit.NumID;
            company.NumTax = parentEdit.NumTax;
            company.NumReg = parentEdit.NumReg;
            company.Street = parentEdit.Street;
            company.HouseNum = parentEdit.HouseNum;
            company.City = parentEdit.City;
            company.District = parentEdit.District;
            company.Zip = parentEdit.Zip;
            company.IDCountry = parentEdit.IDCountry;
            company.IDLegalForm = parentEdit.IDLegalForm;
            company.Note = parentEdit.Note;
            company.LineOfBusiness = parentEdit.LineOfBusiness;
            company.NumVATSK = parentEdit.NumVATSK;
            Add(company);
            return company;
        }

        /// <summary>
        /// Same copy as AddNew, but the new record is created with ContactCompany.NewAsync.
        /// </summary>
        public async Task<ContactCompany> AddNewAsync()
        {
            var company = await ContactCompany.NewAsync();
            var parentEdit = Parent as ContactCompanyEdit;
            company.Name = parentEdit.Name;
            company.AltName = parentEdit.AltName;
            company.NumID = parentEdit.NumID;
            company.NumTax = parentEdit.NumTax;
            company.NumReg = parentEdit.NumReg;
            company.Street = parentEdit.Street;
            company.HouseNum = parentEdit.HouseNum;
            company.City = parentEdit.City;
            company.District = parentEdit.District;
            company.Zip = parentEdit.Zip;
            company.IDCountry = parentEdit.IDCountry;
            company.IDLegalForm = parentEdit.IDLegalForm;
            company.Note = parentEdit.Note;
            company.LineOfBusiness = parentEdit.LineOfBusiness;
            company.NumVATSK = parentEdit.NumVATSK;
            Add(company);
            return company;
        }

        #endregion

        #region static methods

        public static ContactCompanyHierarchy Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }

        /// <summary>
        /// On the server the list is fetched in place; elsewhere DataPortal.Fetch carries the
        /// criteria.
        /// </summary>
        private static ContactCompanyHierarchy Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var hierarchy = new ContactCompanyHierarchy();
                hierarchy.Fetch(criteria);
                return hierarchy;
            }
            else
                return DataPortal.Fetch<ContactCompanyHierarchy>(criteria);
        }


        /// <summary>
        /// Callback form: DataPortal.BeginFetch starts the fetch and hands the result to completed.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactCompanyHierarchy>> completed, int idContact)
        {
            DataPortal.BeginFetch(new Criteria(idContact), completed);
        }


        public static Task<ContactCompanyHierarchy> GetAsync(int idContact)
        {
            return GetAsync(new Criteria(idContact));
        }

        /// <summary>
        /// On the server the synchronous Fetch runs on a thread-pool thread through Task.Run, so
        /// the caller's thread is not blocked; elsewhere the task comes from DataPortal.FetchAsync.
        /// </summary>
        private static Task<ContactCompanyHierarchy> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return Task.Run(() =>
                {
                    var hierarchy = new ContactCompanyHierarchy();
                    hierarchy.Fetch(criteria);
                    return hierarchy;
                });
            }
            else
                return DataPortal.FetchAsync<ContactCompanyHierarchy>(criteria);
        }

        #endregion

        #region contructors

        /// <summary>
        /// Private so that lists come only from the static Get methods and the data portal.
        /// </summary>
        private ContactCompanyHierarchy()
        { }

        private ContactCompanyHierarchy(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region datamapping

        private void Fetch(Criteria criteria)
        {
            // Hands the stored procedure name, the criteria and the item factory
            // ContactCompany.Get to the base Fetch overload.
            Fetch("pContactCompany_Hierarchy_S", criteria, ContactCompany.Get, -1);
        }
        #endregion

        #region  DataPortal

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion

        /// <summary>
        /// Carries the contact id to the fetch; it is serializable and has a serialization
        /// constructor so that it can travel through the data portal.
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            #region properties

            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                // Private setter: the id is set once, in the constructor.
                private set { LoadProperty(IDContactProperty, value); }
            }
            #endregion

            #region Factory methodes

            public Criteria(int idContact)
            {
                IDContact = idContact;
            }
            #endregion

            #region Data Access

            private Criteria(SerializationInfo info, StreamingContext context)
                 : base(info, context)
            { }
            #endregion
        }
    }
}
