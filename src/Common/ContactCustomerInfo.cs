/*
 * Holds a read-only snapshot of a customer contact's person, company, address and identification
 * fields, tied to a project. Values arrive in one of three ways: a blank instance, a create path
 * that sets only the project and object type, or a fetch path. The fetch path either runs a named
 * query through an inherited Fetch or copies a ContactCustomerInfoData object field by field. The
 * static New and Get factories build the object in-process when running on the server, and
 * otherwise hand a serializable criteria object to the client data portal, whose requests come
 * back through the DataPortalCreate and DataPortalFetch overrides. Every public property is
 * getter-only, so state changes only through LoadProperty inside these private methods.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Represents customer contact (person and/or company).
    /// </summary>
    [Serializable]
    [AvalancheX.Transport.RunLocal()]
    public sealed class ContactCustomerInfo : BusinessBase<ContactCustomerInfo>
    {
        #region Business Properties

        /// <summary>
        /// Each property is backed by a static registration that links the getter expression to a
        /// display label from the resource class; there is no setter, so values come only from
        /// LoadProperty in Create or Fetch.
        /// </summary>
        private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject, BRATEREX.Library.Properties.Resources.Ticket_ProjectCode);
        public int IDProject
        {
            get { return ReadProperty(IDProjectProperty); }
        }

        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
        }

        private static IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => p.FirstName, BRATEREX.Library.Properties.Resources.ContactPerson_FirstName);
        public string FirstName
        {
            get { return ReadProperty(FirstNameProperty); }
        }

        private static IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => p.LastName, BRATEREX.Library.Properties.Resources.ContactPerson_LastName);
        public string LastName
        {
            get { return ReadProperty(LastNameProperty); }
        }

        private static IPropertyInfo<string> FullNameProperty = RegisterProperty<string>(p => p.FullName, BRATEREX.Library.Properties.Resources.ContactPerson_FirstName);
        /// <summary>
        /// Computed on every read from LastName then FirstName, not from its registered field; Trim
        /// drops the separating space when one part is empty, e.g. LastName "Novak" and FirstName
        /// "" give "Novak " and then "Novak", and two empty parts give "".
        /// </summary>
        public string FullName
        {
            get { return String.Format("{0} {1}", this.LastName, this.FirstName).Trim(); }
        }

        private static IPropertyInfo<string> CompanyNameProperty = RegisterProperty<string>(p => p.CompanyName, BRATEREX.Library.Properties.Resources.ContactCompany_Name);
        public string CompanyName
        {
            get { return ReadProperty(CompanyNameProperty); }
        }

        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        private static IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => p.Street, BRATEREX.Library.Properties.Resources.ContactCompany_Street);
        public string Street
        {
            get { return ReadProperty(StreetProperty); }
        }

        private static IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => p.City, BRATEREX.Library.Properties.Resources.ContactCompany_City);
        public string City
        {
            get { return ReadProperty(CityProperty); }
        }

        private static IPropertyInfo<string> ZIPProperty = RegisterProperty<string>(p => p.ZIP, BRATEREX.Library.Properties.Resources.ContactCompany_Zip);
        public string ZIP
        {
            get { return ReadProperty(ZIPProperty); }
        }

        private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry, BRATEREX.Library.Properties.Resources.ContactCompany_IDCountry);
        public int IDCountry
        {
            get { return ReadProperty(IDCountryProperty); }
        }

        private static IPropertyInfo<string> EMailProperty = RegisterProperty<string>(p => p.EMail, BRATEREX.Library.Properties.Resources.ContactInfo_Email);
        public string EMail
        {
            get { return ReadProperty(EMailProperty); }
        }

        private static IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone, BRATEREX.Library.Properties.Resources.ContactInfo_Phone);
        public string Phone
        {
            get { return ReadProperty(PhoneProperty); }
        }

        private static IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID, BRATEREX.Library.Properties.Resources.ContactCompany_NumID);
        public string NumID
        {
            get { return ReadProperty(NumIDProperty); }
        }

        private static IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => p.NumTax, BRATEREX.Library.Properties.Resources.ContactCompany_NumTax);
        public string NumTax
        {
            get { return ReadProperty(NumTaxProperty); }
        }

        private static IPropertyInfo<string> NumVATSKProperty = RegisterProperty<string>(p => p.NumVATSK, BRATEREX.Library.Properties.Resources.ContactCompany_NumVATSK);
        public string NumVATSK
        {
            get { return ReadProperty(NumVATSKProperty); }
        }


        #endregion

        #region Factory Methods

        /// <summary>
        /// Returns an unloaded instance without going through Create, so IDProject and IDObjectType
        /// keep their type default of 0.
        /// </summary>
        public static ContactCustomerInfo New()
        {
            return new ContactCustomerInfo();
        }

        public static ContactCustomerInfo New(Int32 idProject)
        {
            return New(new Criteria(idProject));
        }
        private static ContactCustomerInfo New(Criteria criteria)
        {
            // On the server the object is built and filled directly; elsewhere the criteria goes
            // to the client data portal, and the DataPortalCreate override is the entry point that
            // turns it back into a Create call.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ContactCustomerInfo();
                result.Create(criteria);
                return result;
            }
            else
                return AvalancheX.Transport.Client.DataPortal.Create<ContactCustomerInfo>(criteria);
        }

        /// <summary>
        /// Both ids go into one FetchCriteria, contact first and project second; since both are
        /// plain ints, swapped arguments would compile and query with the ids reversed.
        /// </summary>
        public static ContactCustomerInfo Get(Int32 idContact, Int32 idProject)
        {
            return Get(new FetchCriteria(idContact, idProject));
        }

        /// <summary>
        /// Builds the object straight from an in-memory data object with no location check or data
        /// portal round trip.
        /// </summary>
        public static ContactCustomerInfo Get(ContactCustomerInfoData source)
        {
            var result = new ContactCustomerInfo();
            result.Fetch(source);
            return result;
        }

        private static ContactCustomerInfo Get(FetchCriteria criteria)
        {
            // Same split as the create path: a direct Fetch on the server, and a data portal Fetch
            // elsewhere, with DataPortalFetch receiving the criteria.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ContactCustomerInfo();
                result.Fetch(criteria);
                return result;
            }
            else
                return AvalancheX.Transport.Client.DataPortal.Fetch<ContactCustomerInfo>(criteria);
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Carries only the project id for the create path; it is serializable so it can travel
        /// through the data portal, and the private setter fixes the value at construction.
        /// </summary>
        [Serializable]
        class Criteria : CriteriaBase<ContactCustomerInfo.Criteria>
        {
            private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            public int IDProject
            {
                get { return ReadProperty(IDProjectProperty); }
                private set { LoadProperty(IDProjectProperty, value); }
            }

            public Criteria(Int32 idProject)
            {
                this.IDProject = idProject;
            }

            /// <summary>
            /// Deserialization constructor that lets the base class restore the registered property
            /// values after the criteria has been serialized.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// Carries the contact and project ids for the fetch path; like Criteria, its values are
        /// set once in the constructor and restored through the serialization constructor.
        /// </summary>
        [Serializable]
        class FetchCriteria : CriteriaBase<ContactCustomerInfo.FetchCriteria>
        {
            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }
            private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            public int IDProject
            {
                get { return ReadProperty(IDProjectProperty); }
                private set { LoadProperty(IDProjectProperty, value); }
            }

            public FetchCriteria(Int32 idContact, Int32 idProject)
            {
                this.IDContact = idContact;
                this.IDProject = idProject;
            }

            private FetchCriteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Public parameterless constructor used by New() and by the factories that fill the object
        /// afterwards.
        /// </summary>
        public ContactCustomerInfo() { }

		// used by serializer
        private ContactCustomerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion

        #region Data Access Methods

        /// <summary>
        /// Sets just the project id and the fixed object type; names, address and numbers stay
        /// unset, and unlike both Fetch methods this does not mark the object old.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty<Int32>(IDProjectProperty, criteria.IDProject);
            LoadProperty<Int32>(IDObjectTypeProperty, (int)Core.ObjectTypes.ContactCustomer);
        }

        /// <summary>
        /// Passes a query name and the criteria to an inherited Fetch overload that loads the
        /// properties. It then marks the result old so it is treated as existing data rather than
        /// new.
        /// </summary>
        private void Fetch(FetchCriteria criteria)
        {
            Fetch("pContactCustomerInfo_S", 
                criteria: criteria, 
                mapper: -1);
            this.MarkOld();
        }

        /// <summary>
        /// Copies each of the fifteen data fields into the matching property with no checks, so
        /// ContactCustomerInfoData defaults pass through unchanged: an id never set arrives as
        /// int.MinValue and an unset string as empty. FullName is not copied because it is computed
        /// on read.
        /// </summary>
        private void Fetch(ContactCustomerInfoData source)
        {
            LoadProperty<Int32>(IDProjectProperty, source.IDProject);
            LoadProperty<Int32>(IDContactProperty, source.IDContact);
            LoadProperty<string>(FirstNameProperty, source.FirstName);
            LoadProperty<string>(LastNameProperty, source.LastName);
            LoadProperty<string>(CompanyNameProperty, source.CompanyName);
            LoadProperty<Int32>(IDObjectTypeProperty, source.IDObjectType);
            LoadProperty<string>(StreetProperty, source.Street);
            LoadProperty<string>(CityProperty, source.City);
            LoadProperty<string>(ZIPProperty, source.ZIP);
            LoadProperty<Int32>(IDCountryProperty, source.IDCountry);
            LoadProperty<string>(EMailProperty, source.EMail);
            LoadProperty<string>(PhoneProperty, source.Phone);
            LoadProperty<string>(NumIDProperty, source.NumID);
            LoadProperty<string>(NumTaxProperty, source.NumTax);
            LoadProperty<string>(NumVATSKProperty, source.NumVATSK);
            this.MarkOld();
        }

        #endregion

        #region DataPortal hooks

        /// <summary>
        /// The object argument is cast directly, so any criteria type other than Criteria throws
        /// InvalidCastException rather than being ignored.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        /// <summary>
        /// Same rule for fetching: the argument must be a FetchCriteria or the cast throws.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }
        #endregion
    }

    /// <summary>
    /// Plain property bag consumed by Get(ContactCustomerInfoData). It has no behaviour and, unlike
    /// ContactCustomerInfo, carries no Serializable attribute.
    /// </summary>
    public sealed class ContactCustomerInfoData
    {
        #region Properties

        /// <summary>
        /// Id fields start at int.MinValue rather than 0, and strings start at String.Empty rather
        /// than null. A caller who sets only some properties therefore still hands Fetch non-null
        /// strings and distinguishable unset ids.
        /// </summary>
        public Int32 IDProject { get; set; } = int.MinValue;
        public Int32 IDContact { get; set; } = int.MinValue;
        public string FirstName { get; set; } = String.Empty;
        public string LastName { get; set; } = String.Empty;
        public string CompanyName { get; set; } = String.Empty;
        public int IDObjectType { get; set; } = int.MinValue;
        public string Street { get; set; } = String.Empty;
        public string City { get; set; } = String.Empty;
        public string ZIP { get; set; } = String.Empty;
        public int IDCountry { get; set; } = int.MinValue;
        public string EMail { get; set; } = String.Empty;
        public string Phone { get; set; } = String.Empty;
        public string NumID { get; set; } = String.Empty;
        public string NumTax { get; set; } = String.Empty;
        public string NumVATSK { get; set; } = String.Empty;

        #endregion

    }

}
