/*
 * Holds every network address of one contact as ContactAddressNet children and exposes them as
 * named slots (Email, Url, Facebook, Icq, Skype) through a string indexer. The indexer turns a
 * code into a type ID through the "ContactAddressNetTypeX" dial: assigning text finds or adds the
 * child of that type, and assigning empty text removes it. Factory methods build the object
 * in-process when the execution location is Client, and otherwise go through DataPortal, which
 * comes back through DataPortalCreate or DataPortalFetch. Saving deletes removed children first
 * and then updates the rest, inside a transaction when it runs through DataPortalUpdate.
 * _idContact and _idContactParent travel through OnGetState and OnSetState.
 */
#region Using Directives

using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Validation;
using AvalancheX.Security;
using BRATEREX.Library.Properties;

#endregion Using Directives

namespace VELVITO.Library.Core
{
    [Serializable]
    public class ContactAddressNetCollection : BusinessListBase<ContactAddressNetCollection, ContactAddressNet>, ILogChange
    {
        #region Business Properties

		/// <summary>
		/// Int32.MinValue marks that no contact has been assigned yet.
		/// </summary>
		private Int32 _idContact = Int32.MinValue;
		protected Int32 _idContactParent = Int32.MinValue;

        /// <summary>
        /// A new ID is pushed into every child through its internal setter, so each one is changed
        /// like a normal edit; assigning the current value does nothing.
        /// </summary>
        public int IDContact 
        { 
            get { return _idContact; } 
            set 
            {
                if (!_idContact.Equals(value))
                {
                    _idContact = value;
                    foreach (var item in this)
                    {
                        item.IDContact = _idContact;           
                    }
                }
            }
        }
        /// <summary>
        /// The indexer getter returns an empty string rather than null, so Equals is safe here;
        /// assigning null or "" to a filled slot fails the comparison and removes that child, and
        /// assigning the current value raises no event.
        /// </summary>
        public string Email
        {
            get { return this["EMAIL"]; }
            set
            {
                if (!this["EMAIL"].Equals(value))
                {
                    this["EMAIL"] = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        public string Url
        {
            get { return this["URL"]; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (!value.StartsWith("http://") && !value.StartsWith("https://") && !value.StartsWith("ftp://"))
                        value = value.Insert(0, "http://");
                }
                this["URL"] = value;
                OnPropertyChanged("Url");
            }
        }

        /// <summary>
        /// Same prefix handling as Url, stored under the FACEBOOK code.
        /// </summary>
        public string Facebook
        {
            get { return this["FACEBOOK"]; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (!value.StartsWith("http://") && !value.StartsWith("https://") && !value.StartsWith("ftp://"))
                        value = value.Insert(0, "http://");
                }
                this["FACEBOOK"] = value;
                OnPropertyChanged("Facebook");
            }
        }

        /// <summary>
        /// Same compare-then-assign pattern as Email.
        /// </summary>
        public string Icq
        {
            get { return this["ICQ"]; }
            set
            {
                if (!this["ICQ"].Equals(value))
                {
                    this["ICQ"] = value;
                    OnPropertyChanged("Icq");
                }
            }
        }

        /// <summary>
        /// Same compare-then-assign pattern as Email.
        /// </summary>
        public string Skype
        {
            get { return this["SKYPE"]; }
            set
            {
                if (!this["SKYPE"].Equals(value))
                {
                    this["SKYPE"] = value;
                    OnPropertyChanged("Skype");
                }
            }
        }

        /// <summary>
        /// Handed to each child this indexer creates and pushed to existing children by
        /// SuppressValidation.
        /// </summary>
        [NonSerialized]
        private bool _suppressValidation;
        /// <summary>
        /// Looks up the first child whose type matches the code. A code missing from the dial maps
        /// to int.MinValue, which normally matches no child, so the getter then returns an empty
        /// string.
        /// </summary>
        public virtual string this[string code] 
        {
            get 
            {
                if (string.IsNullOrEmpty(code))
                    throw new ArgumentException("code");

                string result = string.Empty;
                int idContactAddressNetType = GetAddressNetTypeID(code);

                var abn = this.FirstOrDefault(n => n.IDContactAddressNetType == idContactAddressNetType);

                if (abn != null)
                    result = abn.Value;

                return result;
            }
            set 
            {
                if (string.IsNullOrEmpty(code))
                    throw new ArgumentException("code");

                int idContactAddressNetType = GetAddressNetTypeID(code);

                var abn = this.FirstOrDefault(n => n.IDContactAddressNetType == idContactAddressNetType);
                // Empty or null text means the slot should not exist: a matching child is removed,
                // and if there is none, nothing changes.
                if (string.IsNullOrEmpty(value))
                {
                    if (abn != null)
                    {
                        Remove(abn);
                    }
                    return;
                }
                else
                {
                    if (abn == null)
                    {
                        // The type is set after New because New always starts a child as Email;
                        // the child is added before Value is set, so that assignment runs on a
                        // child already in the list.
                        abn = ContactAddressNet.New(this.IDContact,_suppressValidation);
                        abn.IDContactAddressNetType = GetAddressNetTypeID(code);
                        Add(abn);
                    }
                    abn.Value = value;
                }
            }
        }

        #endregion Business Properties

        #region Business Methods


        public AvalancheX.Business.ObjectLogging.LogType LogType
        {
            get { return LogType.CollectionChild; }
        }

        /// <summary>
        /// Reads the dial entry whose Code field equals the code and casts its value to int; with
        /// no such entry, int.MinValue comes back.
        /// </summary>
        private int GetAddressNetTypeID(string code)
        {
            var dialEntry = AvalancheX.Components.ToolSupport.GetDial("ContactAddressNetTypeX").GetEntry("Code", code);

            if (dialEntry == null) return int.MinValue;

            return (int)dialEntry.Value;
        }

        /// <summary>
        /// Sets the flag for children created later and forwards it to every current child.
        /// </summary>
        public void SuppressValidation(bool value)
        {
            _suppressValidation = value;
            foreach (var item in this)
            {
                item.SuppressValidation(value);
            }
        }

        #endregion Business Methods

        #region Factory Methods

        /// <summary>
        /// Gives an empty collection for the contact; Create(FetchCriteria) stores the ID and reads
        /// nothing.
        /// </summary>
        public static ContactAddressNetCollection New(int idContact)
        {
            return New(new FetchCriteria(idContact));
        }

        /// <summary>
        /// Client runs build the object directly; anywhere else DataPortal.Create is used, which
        /// ends in DataPortalCreate with the same criteria.
        /// </summary>
        private static ContactAddressNetCollection New(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var item = new ContactAddressNetCollection();
                item.Create(criteria);
                return item;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Create<ContactAddressNetCollection>(criteria);
            }
        }

        /// <summary>
        /// Gives a collection for idContact filled with copies of idContactParent's addresses.
        /// </summary>
        public static ContactAddressNetCollection New(int idContact, int idContactParent)
        {
            return New(new ParentBasedCriteria(idContact, idContactParent));
        }

        private static ContactAddressNetCollection New(ParentBasedCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var item = new ContactAddressNetCollection();
                item.Create(criteria);
                return item;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Create<ContactAddressNetCollection>(criteria);
            }
        }

        /// <summary>
        /// Loads the stored addresses of one contact.
        /// </summary>
        public static ContactAddressNetCollection Get(int idContact)
        {
            return Get(new FetchCriteria(idContact));
        }

        private static ContactAddressNetCollection Get(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var item = new ContactAddressNetCollection();
                item.Fetch(criteria);
                return item;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<ContactAddressNetCollection>(criteria);
            }
        }

        /// <summary>
        /// Asynchronous version of Get; the result arrives through the completed handler that
        /// BeginFetch is given.
        /// </summary>
        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<ContactAddressNetCollection>> completed, int idContact)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<ContactAddressNetCollection>(new FetchCriteria(idContact), completed);
        }

        /// <summary>
        /// Used by both New(int) and Get(int); DataPortalCreate and DataPortalFetch tell the paths
        /// apart by which DataPortal method was called.
        /// </summary>
        [Serializable]
        public sealed class FetchCriteria : CriteriaBase<FetchCriteria>
        {
			private static readonly IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>(p=>p.IDContact);
			public Int32 IDContact { get { return ReadProperty<Int32>(IDContactProperty); } private set {  LoadProperty<Int32>(IDContactProperty, value); } }

            public FetchCriteria(int idContact)
			{
				IDContact = idContact;
            }

            private FetchCriteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        /// <summary>
        /// Carries the target contact and the contact whose addresses are copied.
        /// </summary>
        [Serializable]
        protected sealed class ParentBasedCriteria : CriteriaBase<ParentBasedCriteria>
        {
			private static readonly IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>(p => p.IDContact);
            public Int32 IDContact { get { return ReadProperty<Int32>(IDContactProperty); } private set { LoadProperty<Int32>(IDContactProperty, value); } }
            private static readonly IPropertyInfo<Int32> IDContactParentProperty = RegisterProperty<Int32>(p => p.IDContactParent);
            public Int32 IDContactParent { get { return ReadProperty<Int32>(IDContactParentProperty); } private set { LoadProperty<Int32>(IDContactParentProperty, value); } }

            public ParentBasedCriteria (int idContact, int idContactParent)
			{
				IDContact = idContact;
                IDContactParent = idContactParent;
            }

            private ParentBasedCriteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

		#endregion Factory Methods

        #region Constructors

		protected ContactAddressNetCollection()
        {
        }

		private ContactAddressNetCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion Constructors

        #region State Management

        /// <summary>
        /// The key names here must match the ones read back in OnSetState.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
			info.AddValue("_idContact", _idContact);
			info.AddValue("_idContactParent", _idContactParent);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
			_idContact = info.GetValue<Int32>("_idContact");
			_idContactParent = info.GetValue<Int32>("_idContactParent");
        }

        #endregion State Management

        #region Data Access

        protected void Create(FetchCriteria criteria)
        {
			_idContact = criteria.IDContact;
        }

        /// <summary>
        /// Rows are read for the parent contact and then moved to the new one. For example, New(20,
        /// 7) loads contact 7's rows, and each child ends up with IDContact 20 through
        /// ChangeIDContact, which leaves it clean.
        /// </summary>
        protected void Create(ParentBasedCriteria criteria)
        {
			_idContact = criteria.IDContact;
			_idContactParent = criteria.IDContactParent;

            DataMap parameters = new DataMap(1);
            parameters.Add("IDContact", criteria.IDContactParent);
            Fetch("pContactAddressNet_S", parameters, ContactAddressNet.Get, -1);

            foreach (var item in this)
            { 
                item.ChangeIDContact(_idContact);            
            }
        }

        /// <summary>
        /// Reads every row stored for the contact; each row becomes a child through
        /// ContactAddressNet.Get.
        /// </summary>
        protected void Fetch(FetchCriteria criteria)
        {
			_idContact = criteria.IDContact;
            
            DataMap parameters = new DataMap(1);
            parameters.Add("IDContact", criteria.IDContact);
            Fetch("pContactAddressNet_S", parameters, ContactAddressNet.Get, -1);
        }

		/// <summary>
		/// Deletes run before updates, so when a removed entry and a re-added one share a contact
		/// and type, the procedure sees the delete first; DeletedList is cleared afterwards so
		/// those deletes are not sent again.
		/// </summary>
		public void Update()
		{
			using (CollectionChangedBatch(noEvents:false))
            {
                foreach (var item in DeletedList)
                {
                    item.DeleteSelf();
                }
                DeletedList.Clear();
                foreach (var item in this)
                {
                    item.Update();
                }
            }
        }
        #endregion Data Access

        #region DataPortal

        /// <summary>
        /// Criteria of any other type are ignored, which leaves an empty collection with no contact
        /// ID.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            if (criteria is FetchCriteria)
                Create((FetchCriteria)criteria);
            else if (criteria is ParentBasedCriteria)
                Create((ParentBasedCriteria)criteria);
        }

        /// <summary>
        /// Only FetchCriteria is accepted here; any other type throws InvalidCastException at the
        /// cast.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }

        /// <summary>
        /// Complete is reached only when Update returns normally, so an exception from any child
        /// leaves the scope uncompleted when it is disposed.
        /// </summary>
        protected override void DataPortalUpdate()
		{
			var transactionScopeFactory = ServiceProvider.GetService<ITransactionScopeFactory>();
            using(var transactionScope = transactionScopeFactory.Create())
			{
                Update();
				transactionScope.Complete();
			}
		}
		#endregion DataPortal
    }
}
