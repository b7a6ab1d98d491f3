using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library.Core;

// ReSharper disable PartialMethodWithSinglePart

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Vehicle data - edit from ContactVehicleEdit.
    /// </summary>
    /// <inheritdoc cref="IPartner" />
    /// <summary>
    /// Initializes a new <see cref="T:VELVITO.Library.Contact.PartnerVehicleEdit" /> instance.
    /// </summary>
    [Serializable]
    [RunLocal]
    public partial class PartnerVehicleEdit : ContactVehicle, IPartner
    {
        #region Property PartnerCollection (PartnerCollection)

        private static readonly IPropertyInfo<PartnerCollection> PartnerCollectionProperty = RegisterProperty<PartnerCollection>(p => ((PartnerVehicleEdit)p).PartnerCollection);

        public PartnerCollection PartnerCollection
        {
            get
            {
                // The partner list is loaded lazily on first read and then cached in the field, so
                // later reads reuse the same instance.
                if (!FieldManager.FieldHasValue(PartnerCollectionProperty))
                {
                    // A new vehicle has no stored partners, so an empty list is created rather
                    // than queried.
                    if (IsNew)
                    {
                        LoadProperty(PartnerCollectionProperty, Contact.PartnerCollection.New(IDContact, IDObjectType, int.MinValue, int.MinValue, int.MinValue, int.MinValue, false));
                    }
                    else
                    {
                        LoadProperty(PartnerCollectionProperty, Contact.PartnerCollection.Get(IDContact, IDObjectType, int.MinValue, int.MinValue, int.MinValue, int.MinValue, false));
                    }
                }

                return ReadProperty(PartnerCollectionProperty);
            }
        }

        #endregion Property PartnerCollection (PartnerCollection)

        /// <summary>
        /// Returns the object types of the selected partners. A later unselected partner with the
        /// same type removes one earlier entry, so the list order follows the collection order.
        /// </summary>
        private List<int> SelectedPartnerType()
        {
            List<int> idObjectTypeList = new List<int>();

            foreach (Partner partner in PartnerCollection)
            {
                if (partner.Selected)
                {
                    idObjectTypeList.Add(partner.IDObjectType);
                }
                else
                {
                    idObjectTypeList.Remove(partner.IDObjectType);
                }
            }

            return idObjectTypeList;
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }

        #region Factory Methods

        /// <summary>
        /// Creates a new object.
        /// </summary>
        public static PartnerVehicleEdit New()
        {
            // On the client the object is built in-process; elsewhere the data portal creates it
            // through DataPortalCreate.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var instance = new PartnerVehicleEdit();
                instance.Create();
                return instance;
            }

            return DataPortal.Create<PartnerVehicleEdit>();
        }

        /// <summary>
        /// Loads a PartnerVehicleEdit object from the database, based on given criteria.
        /// </summary>
        /// <param name="idContact">The id contact value.</param>
        public static PartnerVehicleEdit Get(int idContact)
        {
            return Get(new Core.Contact.Criteria(idContact));
        }

        private static PartnerVehicleEdit Get(Core.Contact.Criteria key)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var instance = new PartnerVehicleEdit();
                instance.Fetch(key);
                return instance;
            }

            return DataPortal.Fetch<PartnerVehicleEdit>(key);
        }

        /// <summary>
        /// Loads a PartnerVehicleEdit object from the database, based on given criteria.
        /// </summary>
        /// <param name="completed">The completion callback method.</param>
        /// <param name="idContact">The id contact value.</param>
        public static void Get(EventHandler<DataPortalResult<PartnerVehicleEdit>> completed, int idContact)
        {
            DataPortal.BeginFetch<PartnerVehicleEdit>(new Core.Contact.Criteria(idContact), completed);
        }

        /// <summary>Loads a PartnerVehicleEdit object from the database, based on given criteria.</summary>
        /// <param name="idContact">The id contact value.</param>
        public static Task<PartnerVehicleEdit> GetAsync(int idContact)
        {
            return DataPortal.FetchAsync<PartnerVehicleEdit>(new Core.Contact.Criteria(idContact));
        }

        #endregion Factory Methods

        #region Lifecycle

        private PartnerVehicleEdit()
        {
            /* require use of factory method */
        }

        private PartnerVehicleEdit(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Lifecycle

        #region Data Access

        /// <summary>Standard Create with transaction.</summary>
        protected override void Create()
        {
            base.Create();
        }

        /// <summary>Standard Fetch on the client.</summary>
        /// <param name="criteria">The criteria.</param>
        protected override void Fetch(Core.Contact.Criteria criteria)
        {
            base.Fetch(criteria);

            // Marking the record old after the base fetch keeps a freshly loaded vehicle from
            // counting as dirty.
            MarkOld();
        }

        /// <summary>Standard Update with transaction.</summary>
        public override void Update()
        {
            // A dirty child list also makes the parent dirty, so this check normally covers
            // pending partner changes as well.
            if (!IsDirty)
            {
                return;
            }

            // The vehicle is saved first, so that a newly inserted vehicle has its IDContact
            // before the partners are tied to it.
            base.Update();

            // Partners are only saved if the list was ever loaded; reading PartnerCollection here
            // would otherwise trigger a needless database read.
            if (FieldManager.FieldHasValue(PartnerCollectionProperty))
            {
                // The partner list is given the contact id, which may only now be known, before
                // its items are saved.
                PartnerCollection.IDContact = IDContact;
                PartnerCollection.Update();
            }

            // MarkOld after both saves leaves the vehicle and its state consistent for the next
            // edit.
            MarkOld();
        }

        /// <summary>Custom DeleteSelf with transaction.</summary>
        internal void DeleteSelf()
        {
            // Nothing is deleted for a record that was never stored or that has no pending change.
            if (!IsDirty || IsNew)
            {
                return;
            }

            base.DeleteSelf();
            // After deletion the object is marked new, so saving it again would insert rather than
            // update.
            MarkNew();
        }

        #endregion Data Access

        #region Overrides

        /// <inheritdoc />
        /// <summary>Handles large changes for class's DataPortal_Create override operation execution.</summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        /// <summary>Handles large changes for class's DataPortal_Fetch override operation execution.</summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Core.Contact.Criteria)criteria);
        }

        /// <summary>Handles large changes for class's DataPortal_Update override operation execution.</summary>
        protected override void DataPortalUpdate()
        {
            // The vehicle and its partners are saved in one transaction and are committed only if
            // both succeed.
            using (ITransactionScope transaction = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                transaction.Complete();
            }
        }

        /// <summary>Handles large changes for class's DataPortal_DeleteSelf override operation execution.</summary>
        protected override void DataPortalDeleteSelf()
        {
            using (ITransactionScope transaction = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                transaction.Complete();
            }
        }

        #endregion Overrides
    }
}
