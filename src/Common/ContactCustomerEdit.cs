/*
 * Extends the core customer contact object with two child collections, the object attribute tree
 * and the per-project customer entries. Both Create and Fetch load these after the base data. On
 * the server, the factory methods build the object directly; elsewhere they go through the client
 * data portal, whose DataPortalCreate and DataPortalFetch overrides lead back to the same Create
 * and Fetch. Saving runs Update inside a transaction from the registered ITransactionScopeFactory:
 * the base contact is saved first, then each child collection receives the contact ID and saves
 * itself.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Common
{
    [Serializable]
    [RunLocal(DataPortalOperation.Create)]
    public class ContactCustomerEdit : VELVITO.Library.Core.ContactCustomerEdit
    {
        #region Property

        private static IPropertyInfo<ObjectAttributeTreeCollection> ObjectAttributeTreeCollectionProperty = RegisterProperty<ObjectAttributeTreeCollection>(p => ((ContactCustomerEdit)p).ObjectAttributeTreeCollection);
        public ObjectAttributeTreeCollection ObjectAttributeTreeCollection { get { return ReadProperty(ObjectAttributeTreeCollectionProperty); } }

        private static IPropertyInfo<ProjectCustomerCollection> ProjectCustomerCollectionProperty = RegisterProperty<ProjectCustomerCollection>(p => ((ContactCustomerEdit)p).ProjectCustomerCollection);
        public ProjectCustomerCollection ProjectCustomerCollection { get { return ReadProperty(ProjectCustomerCollectionProperty); } }

        #endregion

        #region Methods

        /// <summary>
        /// Only the first entry for the project is checked. The customer counts as registered there
        /// when that entry exists and has a non-empty email.
        /// </summary>
        public Boolean IsRegistered(Int32 idProject)
        {
            ProjectCustomer projectCustomer = ProjectCustomerCollection.FirstOrDefault((p) =>
            {
                return (p.IDProject == idProject);
            });
            if (projectCustomer == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(projectCustomer.Email))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when any project entry has a non-empty email, whatever its project.
        /// </summary>
        public Boolean IsRegisteredInAnyProject
        {
            get
            {
                return ProjectCustomerCollection.FirstOrDefault((e) => !String.IsNullOrEmpty(e.Email)) != null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting the flag also sets it on ProjectCustomerCollection, which must already be
        /// loaded.
        /// </summary>
        public override Boolean IsReadOnly
        {
            get
            {
                return base.IsReadOnly;
            }
            set
            {
                base.IsReadOnly = value;
                this.ProjectCustomerCollection.IsReadOnly = value;
            }
        }

        #endregion

        #region Validation Rules

        /// <summary>
        /// Adds no rules beyond those of the base class.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }

        #endregion

        #region Factory Methods

        public static ContactCustomerEdit New()
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                ContactCustomerEdit result = new ContactCustomerEdit();
                result.Create();
                return result;
            }
            return AvalancheX.Transport.Client.DataPortal.Create<ContactCustomerEdit>();
        }

        public static ContactCustomerEdit Get(Int32 idContact)
        {
            return ContactCustomerEdit.Get(new VELVITO.Library.Core.Contact.Criteria(idContact));
        }

        private static ContactCustomerEdit Get(VELVITO.Library.Core.Contact.Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                ContactCustomerEdit result = new ContactCustomerEdit();
                result.Fetch(criteria);
                return result;
            }
            return AvalancheX.Transport.Client.DataPortal.Fetch<ContactCustomerEdit>(criteria);
        }

        /// <summary>
        /// This asynchronous variant always goes through the data portal, even on the server, and
        /// reports the result through completed.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ContactCustomerEdit>> completed, Int32 idContact)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<ContactCustomerEdit>(new VELVITO.Library.Core.Contact.Criteria(idContact), completed);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor is protected rather than private, so subclasses can construct instances;
        /// callers use New or Get.
        /// </summary>
        protected ContactCustomerEdit() { }

        protected ContactCustomerEdit(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        /// <summary>
        /// The base Create runs first so that IDContact and IDObjectType are set before the
        /// attribute tree is loaded with them. The project list starts new rather than fetched.
        /// </summary>
        protected override void Create()
        {
            base.Create();

            LoadProperty(ContactCustomerEdit.ObjectAttributeTreeCollectionProperty, VELVITO.Library.Common.ObjectAttributeTreeCollection.Get(this.IDContact, this.IDObjectType));
            LoadProperty(ContactCustomerEdit.ProjectCustomerCollectionProperty, VELVITO.Library.Common.ProjectCustomerCollection.New(this.IDContact));
        }

        protected override void Fetch(VELVITO.Library.Core.Contact.Criteria criteria)
        {
            base.Fetch(criteria);

            LoadProperty(ContactCustomerEdit.ObjectAttributeTreeCollectionProperty, VELVITO.Library.Common.ObjectAttributeTreeCollection.Get(this.IDContact, this.IDObjectType));
            LoadProperty(ContactCustomerEdit.ProjectCustomerCollectionProperty, VELVITO.Library.Common.ProjectCustomerCollection.Get(this.IDContact));

            // Marks the whole object as existing once the children are loaded.
            MarkOld();
        }

        public override void Update()
        {
            // A clean object skips both the base save and the child saves.
            if (!IsDirty) { return; }

            base.Update();

            // The ID is read after base.Update, so the children are saved against the contact ID
            // as it stands after the base save.
            ObjectAttributeTreeCollection.IDObject = this.ReadProperty(IDContactProperty);
            ObjectAttributeTreeCollection.Update();

            ProjectCustomerCollection.IDCustomer = this.ReadProperty(IDContactProperty);
            ProjectCustomerCollection.Update();

            MarkOld();
        }

        internal void DeleteSelf()
        {
            // New or unchanged objects are left alone. After the base delete, the object is
            // flagged new again.
            if (!IsDirty || IsNew) { return; }

            base.DeleteSelf();

            MarkNew();
        }

        #endregion

        #region Data Portal
        // Only for Internal Use
        #region DataPortal - Create

        protected override void DataPortalCreate(Object criteria)
        {
            this.Create();
        }

        #endregion
        #region DataPortal - Fetch

        protected override void DataPortalFetch(Object criteria)
        {
            // The cast throws InvalidCastException if the portal passes any other criteria type.
            this.Fetch((VELVITO.Library.Core.Contact.Criteria)criteria);
        }

        #endregion
        #region DataPortal - Update

        protected override void DataPortalUpdate()
        {
            using (var transaction = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                // Complete is reached only when Update returns without throwing, so a failure in
                // the base save or any child save leaves the transaction uncompleted.
                this.Update();

                transaction.Complete();
            }
        }

        #endregion
        #region DataPortal - DeleteSelf

        protected override void DataPortalDeleteSelf()
        {
            using (var transaction = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {

                // Follows the same transaction pattern as the update path: Complete runs only if
                // DeleteSelf returns normally.
                this.DeleteSelf();

                transaction.Complete();
            }
        }

        #endregion
        #endregion
    }
}
