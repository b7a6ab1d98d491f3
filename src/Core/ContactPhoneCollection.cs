/*
 * Holds the phone entries of one contact and lets callers read or write a number by its type code,
 * adding a new ContactPhone when that code is not present. The collection keeps its own contact
 * id, passes it to existing and new items, and writes it, together with the parent id, into its
 * serialized state through OnGetState and OnSetState. It can be created empty, created as a copy
 * of another contact's stored phones re-keyed to this contact, or fetched for one contact, each
 * either directly on the server or through the client DataPortal. Update deletes removed items
 * first and then saves the rest.
 */
using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    public class ContactPhoneCollection : AvalancheX.BusinessListBase<ContactPhoneCollection, ContactPhone>, ILogChange
    {
        #region Properties

        /// <summary>
        /// Given to every item the indexer creates and pushed to existing items by
        /// SuppressValidation. OnGetState does not write it, so it is not carried through that
        /// serialization path.
        /// </summary>
        private bool _suppressValidation;

        /// <summary>
        /// Stays int.MinValue until Create, Fetch or the setter supplies an id.
        /// </summary>
        int _idContact = int.MinValue;
        public int IDContact
        {
            get { return _idContact; }
            // Writes through to every item only when the value actually changes, so assigning the
            // current id again leaves the items untouched.
            set {
                if (!_idContact.Equals(value))
                {
                    _idContact = value;
                    foreach (var item in this)
                        item.IDContact = _idContact;
                }
            }
        }

        /// <summary>
        /// Set only by the parent-based Create to the contact whose phones were copied; it is kept
        /// in serialization state.
        /// </summary>
        protected int _idContactParent = int.MinValue;

        /// <summary>
        /// Linear scan that returns the Value of the first item whose code matches exactly, with a
        /// case-sensitive ==. An unknown code gives string.Empty, not null.
        /// </summary>
        public virtual string this[string code]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.ContactPhoneCode == code)
                        return item.Value;
                }
                return string.Empty;
            }
            set
            {
                // The type id is looked up in the ContactPhoneTypeX dial before the search, so the
                // lookup runs even when the code already exists.
                var idTyp = (int)ToolSupport.GetDial("ContactPhoneTypeX").GetEntry("Code", code).GetPropertyValue("ID");
                var found = false;
                foreach (var item in this)
                {
                    if (item.ContactPhoneCode == code)
                    {
                        item.Value = value;
                        found = true;
                        break;
                    }
                }
                // With no match, a new item is created for the collection's current contact id and
                // suppression flag. Example: this["FAX"] = "123" on a collection without FAX adds
                // one item with code FAX, the looked-up type id and value "123". A second
                // assignment only changes that item's Value.
                if (!found)
                {
                    var item = ContactPhone.New(_idContact, _suppressValidation);
                    item.IDContactPhoneType = idTyp;
                    item.ContactPhoneCode = code;
                    item.Value = value;

                    Add(item);
                }
            }
        }

        /// <summary>
        /// This and the four properties below wrap the indexer with a fixed code. Reading gives
        /// string.Empty when the entry is absent, and writing adds the entry when it is missing.
        /// </summary>
        public string Line
        {
            get { return this["LINE"]; }
            set { this["LINE"] = value; }
        }

        public string Mobil
        {
            get { return this["MOBIL"]; }
            set { this["MOBIL"] = value; }
        }

        public string Fax
        {
            get { return this["FAX"]; }
            set { this["FAX"] = value; }
        }

        public string Alt
        {
            get { return this["ALT"]; }
            set { this["ALT"] = value; }
        }

        public string Home
        {
            get { return this["HOME"]; }
            set { this["HOME"] = value; }
        }

        public LogType LogType
        {
            get { return LogType.Value; }
        }


        /// <summary>
        /// Stores the flag for items created later and applies it to every current item.
        /// </summary>
        public void SuppressValidation(bool value)
        {
            _suppressValidation = value;
            foreach (var item in this)
            {
                item.SuppressValidation(value);
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates an empty collection for the contact: only the id is stored and nothing is read.
        /// </summary>
        public static ContactPhoneCollection New(int idContact)
        {
            return ContactPhoneCollection.New(new FetchCriteria(idContact));
        }

        static ContactPhoneCollection New(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ContactPhoneCollection();
                obj.Create(criteria);
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Create<ContactPhoneCollection>(criteria);
            }
        }

        /// <summary>
        /// Creates a collection holding copies of idContactParent's stored phones, re-keyed to
        /// idContact.
        /// </summary>
        public static ContactPhoneCollection New(int idContact, int idContactParent)
        {
            return ContactPhoneCollection.New(new ParentBasedCriteria(idContact, idContactParent));
        }

        static ContactPhoneCollection New(ParentBasedCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ContactPhoneCollection();
                obj.Create(criteria);
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Create<ContactPhoneCollection>(criteria);
            }
        }

        public static ContactPhoneCollection Get(int idContact)
        {
            return Get(new FetchCriteria(idContact));
        }

        /// <summary>
        /// Asynchronous fetch: completed receives the DataPortalResult when loading finishes.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactPhoneCollection>> completed, int idContact)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<ContactPhoneCollection>(new FetchCriteria(idContact), completed);
        }

        /// <summary>
        /// Same server-or-client split as New, ending in Fetch.
        /// </summary>
        static ContactPhoneCollection Get(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ContactPhoneCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<ContactPhoneCollection>(criteria);
            }
        }

        #endregion

        #region Constructors

        protected ContactPhoneCollection()
        { /* require use of factory methods */ }

        #endregion

        #region Criteria

        /// <summary>
        /// Used both for empty creation and for fetching; DataPortalCreate tells it apart from
        /// ParentBasedCriteria by its type.
        /// </summary>
        [Serializable]
        public sealed class FetchCriteria : AvalancheX.CriteriaBase<FetchCriteria>
        {
            static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            public FetchCriteria(int idContact)
            {
                IDContact = idContact;
            }

            private FetchCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            { /* required for serialization */ }
        }

        [Serializable]
        protected sealed class ParentBasedCriteria : AvalancheX.CriteriaBase<ParentBasedCriteria>
        {
            static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactParentProperty = RegisterProperty<int>(p => p.IDContactParent);

            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            public int IDContactParent
            {
                get { return ReadProperty(IDContactParentProperty); }
                private set { LoadProperty(IDContactParentProperty, value); }
            }

            public ParentBasedCriteria(int idContact, int idContactParent)
            {
                IDContact = idContact;
                IDContactParent = idContactParent;
            }

            private ParentBasedCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            { /* required for serialization */ }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Both ids are written under these keys and read back in OnSetState under the same keys,
        /// so the two methods must be changed together.
        /// </summary>
        protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idContact", _idContact);
            info.AddValue("_idContactParent", _idContactParent);
        }

        protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnSetState(info);
            _idContact = info.GetValue<int>("_idContact");
            _idContactParent = info.GetValue<int>("_idContactParent");
        }

        private ContactPhoneCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { /* required for serialization */ }

        #endregion

        #region Data Access

        /// <summary>
        /// Stores the id only; the collection stays empty.
        /// </summary>
        protected void Create(FetchCriteria criteria)
        {
            _idContact = criteria.IDContact;
        }

        /// <span class="code-SummaryCommentTag">summary</span>
        /// Loads a <span class="code-see" langword="see"><see cref="ContactPhoneCollection"><span class="code-paramref">ContactPhoneCollection</span></see></span> collection from the database.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected void Create(ParentBasedCriteria criteria)
        {
            // _idContact is set before the loop below because ChangeIDContact gives each copied
            // item this value.
            _idContact = criteria.IDContact;
            _idContactParent = criteria.IDContactParent;

            // Reads the parent contact's rows, not the new contact's. Each row becomes an item
            // through ContactPhone.Get, which marks it old.
            Fetch("pContactPhone_S", new DataMap{

                { "IDContact", criteria.IDContactParent },

            }, ContactPhone.Get, commandTimeout: 180);

            // Re-keys every copied item to this contact with ChangeIDContact, which writes the id
            // through LoadProperty and then calls MarkClean.
            foreach (var item in this)
            {
                item.ChangeIDContact(_idContact);
            }
        }

        /// <summary>
        /// Stores the id first, then loads this contact's rows through pContactPhone_S, one
        /// ContactPhone per row.
        /// </summary>
        protected void Fetch(FetchCriteria criteria)
        {
            _idContact = criteria.IDContact;

            Fetch("pContactPhone_S", new DataMap{

                { "IDContact", criteria.IDContact },

            }, ContactPhone.Get, commandTimeout: 180);
        }

        /// <summary>
        /// Items are saved with whatever IDContact they hold, so callers set IDContact first, as
        /// ContactPersonEdit.Update does. Deleted items are processed first and the list is then
        /// cleared, so a later Update does not delete them again. Each remaining item skips itself
        /// when unchanged.
        /// </summary>
        public void Update()
        {
            using (CollectionChangedBatch())
            {
                foreach (var item in DeletedList)
                    item.DeleteSelf();
                DeletedList.Clear();

                foreach (var item in this)
                {
                    item.Update();
                }
            }
        }

        #endregion

        #region DataPortal Hooks

        /// <span class="code-SummaryCommentTag">summary</span>
        /// Called when creating a new object.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected override void DataPortalCreate(object criteria)
        {
            // Dispatches on the criteria type. Any other type, including null, matches neither
            // branch and leaves the collection unchanged.
            if (criteria is FetchCriteria)
                Create((FetchCriteria)criteria);
            else if (criteria is ParentBasedCriteria)
                Create((ParentBasedCriteria)criteria);
        }


        /// <span class="code-SummaryCommentTag">summary</span>
        /// Called when fetching an existing object.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected override void DataPortalFetch(object criteria)
        {
            // The cast throws InvalidCastException for any criteria other than FetchCriteria.
            Fetch((FetchCriteria)criteria);
        }

        /// <span class="code-SummaryCommentTag">summary</span>
        /// Called when updating an existing object.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected override void DataPortalUpdate()
        {
            // Update runs inside one transaction scope; Complete is reached only when every delete
            // and save returns without an exception.
            using (var dac = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                Update();
                dac.Complete();
            }
        }

        #endregion
    }
}
