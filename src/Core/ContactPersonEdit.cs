/*
 * Editable contact person that adds three child parts to the base contact: one postal address, a
 * collection of net addresses and a phone collection. The factory methods do the work in place
 * when already executing on the server and otherwise go through the client DataPortal, whose hooks
 * call back into Create, Fetch, Update or DeleteSelf. Create and Fetch fill the base contact first
 * and then load the children for its IDContact. Update writes the base contact, copies its
 * IDContact into each child and then saves the children, all inside one transaction scope opened
 * by the update hook.
 */
using System;
using AvalancheX;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using BRATEREX.Library;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    [RunLocal(DataPortalOperation.Create)]
    public class ContactPersonEdit : ContactPerson
    {
        #region Business Rules

        /// <summary>
        /// No rules are added beyond those of the base contact.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// idCountry reaches only the postal address child, which is created for that country; the
        /// two collections are created empty for the new contact's id.
        /// </summary>
        public static ContactPersonEdit New(int idCountry)
        {
            return New(new CreateCriteria(idCountry));
        }

        /// <summary>
        /// On the server the object is built and filled directly; on a client DataPortal.Create
        /// ends in DataPortalCreate, which calls the same Create, so both paths run the same steps.
        /// </summary>
        static ContactPersonEdit New(CreateCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ContactPersonEdit();
                obj.Create(criteria);
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Create<ContactPersonEdit>(criteria);
            }
        }

        /// <summary>
        /// Asynchronous load: the callback receives the DataPortalResult when the fetch completes.
        /// The criteria is Contact.Criteria, the type DataPortalFetch casts to.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactPersonEdit>> callback, int idContact)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<ContactPersonEdit>(new VELVITO.Library.Core.Contact.Criteria(idContact), callback);
        }
        public static ContactPersonEdit Get(int idContact)
        {
            return Get(new VELVITO.Library.Core.Contact.Criteria(idContact));
        }

        /// <summary>
        /// Same server-or-client split as New, ending in Fetch.
        /// </summary>
        static ContactPersonEdit Get(VELVITO.Library.Core.Contact.Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ContactPersonEdit();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<ContactPersonEdit>(criteria);
            }
        }

        #endregion
        
        #region Criteria

        /// <summary>
        /// Carries only the country id, which only ContactAddressPost.New uses.
        /// </summary>
        [Serializable]
        protected sealed class CreateCriteria : AvalancheX.CriteriaBase<CreateCriteria>
        {
            static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
            public int IDCountry
            {
                get { return ReadProperty(IDCountryProperty); }
                private set { LoadProperty(IDCountryProperty, value); }
            }

            public CreateCriteria(int idCountry)
            {
                IDCountry = idCountry;
            }

            private CreateCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            { /* required for serialization */ }
        }

        #endregion

        #region Property Info

        /// <summary>
        /// Read-only to callers: each child is put in place only by LoadProperty in Create and
        /// Fetch.
        /// </summary>
        public ContactAddressPost ContactAddressPost
        {
            get { return ReadProperty(ContactAddressPostProperty); }
        }
        /// <summary>
        /// The lambda casts p to ContactPersonEdit because these child properties exist only on
        /// this subclass.
        /// </summary>
        static AvalancheX.Business.FieldManager.IPropertyInfo<ContactAddressPost> ContactAddressPostProperty = RegisterProperty<ContactAddressPost>(p => ((ContactPersonEdit)p).ContactAddressPost);

        public ContactAddressNetCollection ContactAddressNetCollection
        {
            get { return ReadProperty(ContactAddressNetCollectionProperty); }
        }
        static AvalancheX.Business.FieldManager.IPropertyInfo<ContactAddressNetCollection> ContactAddressNetCollectionProperty = RegisterProperty<ContactAddressNetCollection>(p => ((ContactPersonEdit)p).ContactAddressNetCollection);

        public ContactPhoneCollection ContactPhoneCollection
        {
            get { return ReadProperty(ContactPhoneCollectionProperty); }
        }
        static AvalancheX.Business.FieldManager.IPropertyInfo<ContactPhoneCollection> ContactPhoneCollectionProperty = RegisterProperty<ContactPhoneCollection>(p => ((ContactPersonEdit)p).ContactPhoneCollection);

        #endregion

        #region Constructors

        protected ContactPersonEdit()
        {
            /* require use of factory methods */
        }

        #endregion

        #region Data Access

        /// <summary>
        /// The base Create runs first so that IDContact holds the new contact's value before the
        /// net-address and phone collections are created with it; the postal address needs only the
        /// country.
        /// </summary>
        void Create(CreateCriteria criteria)
        {
            Create();
            LoadProperty(ContactAddressPostProperty, VELVITO.Library.Core.ContactAddressPost.New(criteria.IDCountry));
            LoadProperty(ContactAddressNetCollectionProperty, VELVITO.Library.Core.ContactAddressNetCollection.New(IDContact));
            LoadProperty(ContactPhoneCollectionProperty, VELVITO.Library.Core.ContactPhoneCollection.New(IDContact));
        }

        /// <summary>
        /// base.Fetch must run first because all three child loads read IDContact from the data it
        /// loads. MarkOld at the end flags the object as existing.
        /// </summary>
        protected override void Fetch(VELVITO.Library.Core.Contact.Criteria criteria)
        {
            base.Fetch(criteria);
            LoadProperty(ContactAddressPostProperty, VELVITO.Library.Core.ContactAddressPost.Get(IDContact));
            LoadProperty(ContactAddressNetCollectionProperty, ContactAddressNetCollection.Get(IDContact));
            LoadProperty(ContactPhoneCollectionProperty, ContactPhoneCollection.Get(IDContact));
            MarkOld();
        }

        /// <summary>
        /// Returns at once when nothing is dirty. The base contact is written first and each child
        /// then gets IDContact copied from this object, so the children are saved under whatever id
        /// the base write leaves. MarkOld flags the object as saved.
        /// </summary>
        public override void Update()
        {
            if (!IsDirty)
                return;

            base.Update();

            ContactAddressPost.IDContact = IDContact;
            ContactAddressNetCollection.IDContact = IDContact;
            ContactPhoneCollection.IDContact = IDContact;

            ContactAddressPost.Update();
            ContactAddressNetCollection.Update();
            ContactPhoneCollection.Update();

            MarkOld();
        }

        /// <summary>
        /// Returns without work when the object is unchanged or not yet stored. Only the base
        /// DeleteSelf runs here; MarkNew then flags the object as not stored.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty || IsNew)
                return;

            base.DeleteSelf();            

            MarkNew();
        }

        #endregion

        #region Serialization

        protected ContactPersonEdit(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { /* required for serialization */ }

        #endregion

        #region DataPortal Hooks

        /// <span class="code-SummaryCommentTag">summary</span>
        /// Called when creating a new object.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected override void DataPortalCreate(object criteria)
        {
            // The cast throws InvalidCastException for any other criteria type.
            Create((CreateCriteria)criteria);
        }

        /// <span class="code-SummaryCommentTag">summary</span>
        /// Called when fetching an existing object.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((VELVITO.Library.Core.Contact.Criteria)criteria);
        }

        /// <span class="code-SummaryCommentTag">summary</span>
        /// Called when updating an existing object.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected override void DataPortalUpdate()
        {
            // Update runs inside one transaction scope. Complete is reached only when Update
            // returns without an exception, so a failure in the base or any child save leaves the
            // scope disposed without Complete.
            using (var dac = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                Update();
                dac.Complete();
            }
        }

        /// <span class="code-SummaryCommentTag">summary</span>
        /// Called when self-deleting an existing object.
        /// <span class="code-SummaryCommentTag">/summary</span>
        protected override void DataPortalDeleteSelf()
        {
            // Same pattern as the update hook: Complete is reached only if DeleteSelf returns
            // normally.
            using (var dac = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                dac.Complete();
            }
        }

        #endregion
    }
}
