/*
 * Holds the identifier entries of one contact and object type, and exposes each kind of identifier
 * (login, password, PIN and so on) as a string property tied to a code. Each named property goes
 * through the string indexer. The indexer maps the code to an ident-type ID through the IdentTypeX
 * dial, then finds, adds, changes or removes the matching ContactIdent. Loading goes through the
 * static Get overloads and Fetch, which record the contact and object type IDs that new entries
 * later receive. Saving deletes removed entries before updating the rest, inside a transaction
 * scope when reached through the data portal.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable()]
    public sealed class ContactIdentCollection : BusinessListBase<ContactIdentCollection, ContactIdent>
    {
        /// <summary>
        /// Changing the contact ID rewrites IDContact on every entry already in the list, so all
        /// entries stay tied to the same contact. Assigning the current value does nothing.
        /// </summary>
        public int IDContact 
        {
            get { return _idContact; }
            set 
            { 
                if (!_idContact.Equals(value)) 
                {
                    _idContact = value;
                    foreach (ContactIdent item in this) item.IDContact = _idContact;
                } 
            }
        }
        /// <summary>
        /// Only Fetch or deserialization sets this. New entries created by the indexer take this
        /// object type.
        /// </summary>
        public int IDObjectType
        {
            get { return _idObjectType; }
        }

        /// <summary>
        /// Each identifier property below reads and writes through the indexer with a fixed code,
        /// so assigning null or an empty string removes that identifier from the list.
        /// </summary>
        public string Login
        {
            get { return this["LOGIN"]; }
            set { this["LOGIN"] = value; }        
        }
        public string Password
        {
            get { return this["PASSWORD"]; }
            set { this["PASSWORD"] = value; }
        }
        public string Pin
        {
            get { return this["PIN"]; }
            set { this["PIN"] = value; }
        }
        public string Ean
        {
            get { return this["EAN"]; }
            set { this["EAN"] = value; }
        }
        public string Guid
        {
            get { return this["GUID"]; }
            set { this["GUID"] = value; }
        }
        public string Account
        {
            get { return this["ACCOUNT"]; }
            set { this["ACCOUNT"] = value; }
        }
        public string SerNum
        {
            get { return this["SERNUM"]; }
            set { this["SERNUM"] = value; }
        }
        public string ContactIdentCode
        {
            get { return this["CODE"]; }
            set { this["CODE"] = value; }
        }

        /// <summary>
        /// Finds the entry whose IDIdentType matches the ID of the given code. A code missing from
        /// the dial maps to int.MinValue and is then matched against entries with that ID. Reading
        /// gives an empty string, not null, when no entry matches.
        /// </summary>
        public string this[string code]
        {
            get
            { 
                if (String.IsNullOrEmpty(code)) throw new ArgumentException(nameof(code));
                string result = string.Empty;
                int idIdentType = GetIdentTypeID(code);
                ContactIdent contactIdent = this.FirstOrDefault(n => n.IDIdentType == idIdentType);
                if (contactIdent != null) result = contactIdent.Value;
                return result;
            }
            set
            {
                if (String.IsNullOrEmpty(code)) throw new ArgumentException(nameof(code));
                int idIdentType = GetIdentTypeID(code);
                ContactIdent contactIdent = this.FirstOrDefault(n => n.IDIdentType == idIdentType);

                // A null or empty value deletes the matching entry, so setting an identifier to
                // empty never leaves an entry behind. For example, Pin = "" removes the PIN entry
                // if there is one.
                if (String.IsNullOrEmpty(value))
                {
                    if (contactIdent != null) Remove(contactIdent);
                } 
                else
                {
                    // When no entry exists yet, one is created with the current IDContact and
                    // object type and added before its value is set. For example, Pin = "1234"
                    // with no PIN entry adds a new PIN entry holding "1234".
                    if (contactIdent == null)
                    {
                        contactIdent = ContactIdent.New(IDContact, _idObjectType);
                        contactIdent.IDIdentType = GetIdentTypeID(code);
                        Add(contactIdent);
                    }
                    contactIdent.Value = value;
                }
            }
        }

        /// <summary>
        /// Resolves a code to its ident-type ID by looking it up in the Code column of the
        /// IdentTypeX dial. Returns int.MinValue when no dial entry has that code.
        /// </summary>
        private int GetIdentTypeID(string code)
        {
            var dial = ToolSupport.GetDial("IdentTypeX");
            IDialEntry identTypeDialEntry = dial.GetEntry("Code", code);
            if (identTypeDialEntry == null) return int.MinValue;
            return identTypeDialEntry.ID;
        }

        /// <summary>
        /// int.MinValue marks the IDs as not yet loaded. Fetch and OnSetState overwrite them.
        /// </summary>
        private int _idContact = int.MinValue;
        private int _idObjectType = int.MinValue;

        /// <summary>
        /// Carries the contact ID and object type ID to Fetch, across the data portal when Get goes
        /// through it.
        /// </summary>
        [Serializable()]
        private sealed class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);

            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }
            public int IDObjectType
            {
                get { return ReadProperty(IDObjectTypeProperty); }
                private set { LoadProperty(IDObjectTypeProperty, value); }
            }

            public FetchCriteria(int idContact, int idObjectType)
            {
                IDContact = idContact;
                IDObjectType = idObjectType;
            }

            /// <summary>
            /// Basic serialization support for serializing objects over remoting etc.
            /// </summary>
            /// <param name="info">SerializationInfo</param>
            /// <param name="context">StreamingContext</param>
            private FetchCriteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        #region Constructor

        /// <summary>
        /// Private, so instances come only from Get or from deserialization.
        /// </summary>
        private ContactIdentCollection() { }

        #endregion

        #region Serialization

        /// <summary>
        /// Method allow descendent types to implement serlialization of custom values.
        /// </summary>
        /// <param name="info">Serialization state.</param>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // The two ID fields are plain fields rather than registered properties, so they are
            // written here explicitly to survive serialization. OnSetState reads them back under
            // the same names.
            info.AddValue(nameof(_idContact), _idContact);
            info.AddValue(nameof(_idObjectType), _idObjectType);
        }

        /// <summary>
        /// Method allow descendent types to implement deserlialization of custom values.
        /// </summary>
        /// <param name="info">Serialization state.</param>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            _idContact = info.GetValue<int>(nameof(_idContact));
            _idObjectType = info.GetValue<int>(nameof(_idObjectType));
        }

        /// <summary>
        /// Basic serialization support for serializing objects over remoting etc.
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        private ContactIdentCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        #region Fetch

        public static void Get(EventHandler<DataPortalResult<ContactIdentCollection>> callback, int idContact, int idObjectType)
        {
            DataPortal.BeginFetch<ContactIdentCollection>(new FetchCriteria(idContact, idObjectType), callback);
        }

        public static ContactIdentCollection Get(int idContact, int idObjectType)
        {
            return Get(new FetchCriteria(idContact, idObjectType));
        }

        /// <summary>
        /// At the client location the collection is built and fetched in this process. Otherwise
        /// the fetch goes through DataPortal, which ends in DataPortalFetch.
        /// </summary>
        private static ContactIdentCollection Get(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                ContactIdentCollection collection = new ContactIdentCollection();
                collection.Fetch(criteria);
                return collection;
            }

            return DataPortal.Fetch<ContactIdentCollection>(criteria);
        }

        private void Fetch(FetchCriteria criteria)
        {
            // The IDs are stored before loading so that the indexer and the IDContact setter use
            // them afterwards.
            _idContact = criteria.IDContact;
            _idObjectType = criteria.IDObjectType;

            DataMap parameters = new DataMap(1)
            {
                { ContactIdent.CriteriaProperties.IDContact, criteria.IDContact },
                { ContactIdent.CriteriaProperties.IDObjectType, criteria.IDObjectType },
            };
            // Runs the pContactIdent_S procedure with the contact and object type parameters,
            // passing ContactIdent.Get to the base Fetch for the returned data.
            Fetch("pContactIdent_S", parameters, ContactIdent.Get);
        }

        #endregion

        #region Update

        /// <summary>
        /// Deleted entries are handled first, and the deleted list is emptied so that a second call
        /// does not delete them again. Then each remaining entry saves itself.
        /// </summary>
        public void Update()
        {
            using (CollectionChangedBatch(false))
            {
                foreach (ContactIdent item in DeletedList) item.DeleteSelf();
                DeletedList.Clear();
                foreach (ContactIdent item in this) item.Update();
            }
        }

        #endregion

        #region DataPortal

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }

        /// <summary>
        /// Complete is reached only when Update finishes without throwing. The using block disposes
        /// the scope either way.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                transactionScope.Complete();
            }
        }

        #endregion

        #endregion
    }
}
