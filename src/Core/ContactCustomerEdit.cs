/*
 * Editable customer contact that extends ContactCustomer with three children: a postal address, a
 * net address collection and a phone collection. Each data step calls the base first and then
 * handles the children. Create makes new children, Fetch loads them by the criteria's contact ID,
 * and Update saves the base record, hands IDContact to each child and saves them. Factory methods
 * either run in place on the server or go through DataPortal, synchronously, with a callback or as
 * a Task. The save and delete hooks wrap the work in a transaction scope.
 */
using System;
using AvalancheX.Security;
using AvalancheX;
using AvalancheX.Validation;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using System.Threading.Tasks;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Core
{
	[AvalancheX.Transport.RunLocal]
    [Serializable]
	public class ContactCustomerEdit : ContactCustomer
	{
		#region Business Properties and Methods
		
		
		private static IPropertyInfo<ContactAddressPost> ContactAddressPostProperty = RegisterProperty<ContactAddressPost>(p => ((ContactCustomerEdit)p).ContactAddressPost);
		public ContactAddressPost ContactAddressPost
		{
			get { return ReadProperty(ContactAddressPostProperty); }
		}
		
		
		private static IPropertyInfo<ContactAddressNetCollection> ContactAddressNetCollectionProperty = RegisterProperty<ContactAddressNetCollection>(p => ((ContactCustomerEdit)p).ContactAddressNetCollection);
		public ContactAddressNetCollection ContactAddressNetCollection
		{
			get { return ReadProperty(ContactAddressNetCollectionProperty); }
		}
		
		private static IPropertyInfo<ContactPhoneCollection> ContactPhoneCollectionProperty = RegisterProperty<ContactPhoneCollection>(p => ((ContactCustomerEdit)p).ContactPhoneCollection);
		public ContactPhoneCollection ContactPhoneCollection
		{
			get { return ReadProperty(ContactPhoneCollectionProperty); }
		}
		#endregion

        /// <summary>
        /// Setting read-only on the contact sets the same value on all three children, so the
        /// children must already be loaded when it is set.
        /// </summary>
        public override Boolean IsReadOnly
        {
            get { return base.IsReadOnly; }
            set
            {
                base.IsReadOnly = value;
                ContactAddressPost.IsReadOnly = IsReadOnly;
                ContactAddressNetCollection.IsReadOnly = IsReadOnly;
                ContactPhoneCollection.IsReadOnly = IsReadOnly;
            }
        }

		#region Validation Rules
		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();
		}
		#endregion

		#region Factory Methods

		public static ContactCustomerEdit New()
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				ContactCustomerEdit obj = new ContactCustomerEdit();
				obj.Create();
				return obj;
			}
			else
			{
				return DataPortal.Create<ContactCustomerEdit>();
			}
		}


		/// <summary>
		/// In the callback form, the fetch starts through DataPortal.BeginFetch and the result or
		/// error arrives in the callback, always through DataPortal and without the server
		/// shortcut.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<ContactCustomerEdit>> callback, Int32 idContact)
		{
			DataPortal.BeginFetch<ContactCustomerEdit>(new Criteria(idContact), callback);
		}


		public static ContactCustomerEdit Get(Int32 idContact)
		{
			return Get(new Criteria(idContact));
		}

		private static ContactCustomerEdit Get(Criteria criteria)
		{
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ContactCustomerEdit obj = new ContactCustomerEdit();
			    obj.Fetch(criteria);
                return obj;
            }
            else
            {
			    return DataPortal.Fetch<ContactCustomerEdit>(criteria);
            }
		}

        /// <summary>
        /// The Task form also always goes through DataPortal.
        /// </summary>
        public static Task<ContactCustomerEdit> GetAsync(Int32 idContact)
        {
            return DataPortal.FetchAsync<ContactCustomerEdit>(new Criteria(idContact));
        }

		#endregion

		#region Constructor

		/// <summary>
		/// The constructor is protected rather than private so derived types can build on this
		/// class, while outside callers use the factory methods.
		/// </summary>
		protected ContactCustomerEdit()
		{
		}
		#endregion
		
		#region Serialization Constructor
        protected ContactCustomerEdit(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
		#endregion

		#region CSLA Object Overrides

		#region Data Access

		/// <summary>
		/// The collections take IDContact, so they are made after base.Create. The postal address
		/// uses New here rather than NewAndClean.
		/// </summary>
		protected override void Create()
		{
			base.Create();

			LoadProperty(ContactAddressPostProperty, VELVITO.Library.Core.ContactAddressPost.New());
			LoadProperty(ContactAddressNetCollectionProperty, VELVITO.Library.Core.ContactAddressNetCollection.New(IDContact));
			LoadProperty(ContactPhoneCollectionProperty, VELVITO.Library.Core.ContactPhoneCollection.New(IDContact));
		}


		/// <summary>
		/// Children are loaded by the ID in the criteria rather than the IDContact property, so
		/// they don't depend on what the base fetch filled in.
		/// </summary>
		protected override void Fetch(Criteria criteria)
		{
			base.Fetch(criteria);

			LoadProperty(ContactAddressPostProperty, VELVITO.Library.Core.ContactAddressPost.Get(criteria.IDContact));
			LoadProperty(ContactAddressNetCollectionProperty, VELVITO.Library.Core.ContactAddressNetCollection.Get(criteria.IDContact));
			LoadProperty(ContactPhoneCollectionProperty, VELVITO.Library.Core.ContactPhoneCollection.Get(criteria.IDContact));

			MarkOld();
		}


        /// <summary>
        /// When anything is dirty, the base record is saved first. Then each child gets the
        /// contact's ID and saves, in the order postal address, net addresses, phones.
        /// </summary>
        public override void Update()
		{
			if(!IsDirty) return;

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
		/// This hides the base DeleteSelf. Only an object that is both dirty and already stored is
		/// deleted, and MarkNew then flags it as not stored.
		/// </summary>
		internal new void DeleteSelf()
		{
			if(!IsDirty || IsNew) return;

			base.DeleteSelf();
			MarkNew();
		}

		#endregion
		#region DataPortal Hooks

		protected override void DataPortalCreate(object criteria)
		{
			Create();
		}

		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		protected override void DataPortalUpdate()
		{
			// Complete runs only when Update finishes without throwing, so the base record and the
			// children are saved in one transaction.
			using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				transaction.Complete();
			}
		}

		protected override void DataPortalDeleteSelf()
		{
			using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				DeleteSelf();
				transaction.Complete();
			}
		}

		#endregion
		#endregion
	}
}
