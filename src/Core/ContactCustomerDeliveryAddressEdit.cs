/*
 * Editable delivery-address contact for a customer: a Contact subtype that holds first, last and
 * company names plus three children, a postal address, a collection of net addresses and a phone
 * collection. Objects come only from New or Get. These run Create or Fetch in place when already
 * on the server and otherwise go through DataPortal, whose hooks call the same methods. FillData
 * copies an incoming ContactCustomerDeliveryAddressData into the properties and children, and
 * setting either name part rebuilds Name. Saving runs Update inside a transaction scope: the
 * contact row is written first, then each child is given the contact's ID and saves itself.
 */
using AvalancheX;
using AvalancheX.Validation;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Security;
using AvalancheX.Transport.Client;
using System;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Extensions;
namespace VELVITO.Library.Core
{
    [AvalancheX.Transport.RunLocal]
	[Serializable]
	public sealed class ContactCustomerDeliveryAddressEdit : Contact
    {
        #region Model
        
		/// <summary>
		/// Selected is registered with false for the Fetch, Insert, Update and TrackStatus
		/// metadata, while the other properties here keep the defaults.
		/// </summary>
		private static IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => ((ContactCustomerDeliveryAddressEdit)p).Selected, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
		public bool Selected
        {
            
			get 
			{ 
				return ReadProperty(SelectedProperty); 
			}
            set 
			{ 
				SetProperty(SelectedProperty, value); 
			}
        }

		private static IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => ((ContactCustomerDeliveryAddressEdit)p).FirstName);
		public string FirstName
        {
            get 
			{ 
				return ReadProperty(FirstNameProperty); 
			}
            set 
			{ 
				SetProperty(FirstNameProperty, value);
				// Name follows the name parts. When both are set in a row, as FillData does, Name
				// is rebuilt twice and ends on the full value.
				RebuildName();
			}
        }

		private static IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => ((ContactCustomerDeliveryAddressEdit)p).LastName);
		public string LastName
        {
            get 
			{ 
				return ReadProperty(LastNameProperty); 
			}
            set 
			{ 
				SetProperty(LastNameProperty, value);
				RebuildName();
			}
        }

		private static IPropertyInfo<string> CompanyNameProperty = RegisterProperty<string>(p => ((ContactCustomerDeliveryAddressEdit)p).CompanyName);
		public string CompanyName
        {
            get 
			{ 
				return ReadProperty(CompanyNameProperty); 
			}
            set 
			{ 
				SetProperty(CompanyNameProperty, value);
			}
        }
		
		/// <summary>
		/// The children are exposed read-only and are put in place only by LoadProperty in Create
		/// and Fetch.
		/// </summary>
		private static IPropertyInfo<ContactAddressPost> ContactAddressPostProperty = RegisterProperty<ContactAddressPost>(p => ((ContactCustomerDeliveryAddressEdit)p).ContactAddressPost);
        public ContactAddressPost ContactAddressPost
        {
            get { return ReadProperty(ContactAddressPostProperty); }
        }
		
		private static IPropertyInfo<ContactAddressNetCollection> ContactAddressNetCollectionProperty = RegisterProperty<ContactAddressNetCollection>(p => ((ContactCustomerDeliveryAddressEdit)p).ContactAddressNetCollection);
        public ContactAddressNetCollection ContactAddressNetCollection
        {
            get { return ReadProperty(ContactAddressNetCollectionProperty); }
        }
		
		private static IPropertyInfo<ContactPhoneCollection> ContactPhoneCollectionProperty = RegisterProperty<ContactPhoneCollection>(p => ((ContactCustomerDeliveryAddressEdit)p).ContactPhoneCollection);
        public ContactPhoneCollection ContactPhoneCollection
        {
            get { return ReadProperty(ContactPhoneCollectionProperty); }
        }
		#endregion

		/// <summary>
		/// Name is built as the last name, then a space and the first name when one is given. For
		/// example, LastName "Doe" with FirstName "Jane" gives "Doe Jane", and an empty FirstName
		/// gives just "Doe". A null LastName concatenates as empty.
		/// </summary>
		private void RebuildName()
        {
            var name = LastName + (String.IsNullOrEmpty(FirstName) ? String.Empty : " " + FirstName);
            // On a read-only object, Name is set inside BypassPropertyChecks so the derived value
            // still follows the name parts.
            if (IsReadOnly)
            {
                using (BypassPropertyChecks)
                {
                    Name = name;
                }
            }
            else
            {
                Name = name;
            }
        }
		
		/// <summary>
		/// Null strings in the incoming data become empty values. The exception is a null or empty
		/// last name, which keeps the current LastName instead.
		/// </summary>
		public void FillData(ContactCustomerDeliveryAddressData data)
		{
			var address = data.Address;
			// The country ID is looked up once and reused for both the phone prefix and the postal
			// address. With no address or no country code it is Int32.MinValue, and that value is
			// still passed to AddPhoneNumberPrefix.
			var idCountry = String.IsNullOrEmpty(address?.CountryCode) ? Int32.MinValue : ToolSupport.GetDial("CountryX").GetEntry("Code", address.CountryCode).ID;
			FirstName = data.FirstName ?? String.Empty;
			LastName = String.IsNullOrEmpty(data.LastName) ? LastName : data.LastName;
			CompanyName = data.CompanyName ?? String.Empty;
			// Whitespace is removed from the phone before the country prefix is added. An empty
			// phone sets the MOBIL entry to an empty string instead of leaving the old number.
			ContactPhoneCollection["MOBIL"] = String.IsNullOrEmpty(data.Phone) ? String.Empty : ContactPhone.AddPhoneNumberPrefix(data.Phone.RemoveWhitespace(), idCountry);
			ContactAddressNetCollection["EMAIL"] = data.Email ?? String.Empty;
			// Without an address, the postal child keeps its current values and its validation is
			// not suppressed.
			if (address != null)
			{
				ContactAddressPost.SuppressValidation(true);
				ContactAddressPost.Street = address.Street ?? String.Empty;
				ContactAddressPost.City = address.City ?? String.Empty;
				ContactAddressPost.ZIP = address.ZIP ?? String.Empty;
				ContactAddressPost.IDCountry = idCountry;
			}
			// Rules run once after every field is set, so the required-value rule and the length
			// limits see the final values.
			CheckRules();
		}

		#region Validation Rules
		/// <summary>
		/// LastName is required, and each of the three name parts is limited to 255 characters, in
		/// addition to the base rules.
		/// </summary>
		protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

			ValidationRules.AddRule(CommonRules.ValueRequired<String>, new RuleArgs(LastNameProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(FirstNameProperty, 255));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(LastNameProperty, 255));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CompanyNameProperty, 255));
		}
		#endregion

		#region Factory Methods
		/// <summary>
		/// On the server the object is built and created in place. Elsewhere, DataPortal.Create
		/// with null criteria ends in DataPortalCreate, which calls the same Create.
		/// </summary>
		public static ContactCustomerDeliveryAddressEdit New()
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				ContactCustomerDeliveryAddressEdit obj = new ContactCustomerDeliveryAddressEdit();
				obj.Create();
				return obj;
			}
			else
			{
                return DataPortal.Create<ContactCustomerDeliveryAddressEdit>(null);
			}
		}
		public static ContactCustomerDeliveryAddressEdit Get(int idContact)
        {
            return Get(new Criteria(idContact));
        }
        /// <summary>
        /// This follows the same split as New: Fetch runs directly on the server, and elsewhere
        /// DataPortal.Fetch is used, whose hook casts the criteria back to Criteria.
        /// </summary>
        private static ContactCustomerDeliveryAddressEdit Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				ContactCustomerDeliveryAddressEdit obj = new ContactCustomerDeliveryAddressEdit();
				obj.Fetch(criteria);
				return obj;
			}
			else 
			{
				return DataPortal.Fetch<ContactCustomerDeliveryAddressEdit>(criteria);
			}
        }
		#endregion

		#region Constructors
		private ContactCustomerDeliveryAddressEdit() { /* Require use of factory methods */ }
		#endregion
		
		#region Serialization Constructor
        private ContactCustomerDeliveryAddressEdit(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
		#endregion

		#region CSLA Object Overrides
		#region Data Access
		/// <summary>
		/// Creates a new ContactCustomerDeliveryAddressEdit object.
		/// </summary>
		private void Create()
        {
			// Each new object takes the pre-decremented value of _lastNewIDContact. The ID is
			// loaded first because the two collections below are created with it.
			LoadProperty(IDContactProperty, --_lastNewIDContact);
			LoadProperty(IDObjectTypeProperty, 1103);
			LoadProperty(IDStateProperty, (int)ContactStates.Registered);
			LoadProperty(ContactAddressPostProperty, VELVITO.Library.Core.ContactAddressPost.NewAndClean());
			LoadProperty(ContactAddressNetCollectionProperty, VELVITO.Library.Core.ContactAddressNetCollection.New(IDContact));
			LoadProperty(ContactPhoneCollectionProperty, VELVITO.Library.Core.ContactPhoneCollection.New(IDContact));
			// Rules are checked right away, so a new object without a last name already reports
			// the required-value rule as broken.
			CheckRules();
		}

        private void Fetch(Criteria criteria)
        {
			// The child loads below use the IDContact property, not the criteria, so they depend
			// on this call having filled the contact's own fields first.
			Fetch("pContactCustomerDeliveryAddress_S", criteria);
			LoadProperty(ContactAddressPostProperty, VELVITO.Library.Core.ContactAddressPost.Get(IDContact));
			LoadProperty(ContactAddressNetCollectionProperty, VELVITO.Library.Core.ContactAddressNetCollection.Get(IDContact));
			LoadProperty(ContactPhoneCollectionProperty, VELVITO.Library.Core.ContactPhoneCollection.Get(IDContact));
			// MarkOld flags the fetched object as stored and unchanged, so a later save goes
			// through Update as an existing record.
			MarkOld();
		}

        public override void Update()
		{
			// A clean object returns at once, and nothing is written, children included.
			if(!IsDirty) return;
			
			// Version is passed together with its type so the procedure can hand back a new value.
			// It is read back and loaded afterwards, so the next save sends the current version.
			var dataMap = new DataMap()
			{
				{ "IDUser", ApplicationContext.User.Identity.IDUser },
				{ ("Version", typeof(int)), this.Version }
			};
			Update("pContactCustomerDeliveryAddress_IU", dataMap);
			LoadProperty(VersionProperty, (int)dataMap["Version"]);
			// The children receive the contact's ID before saving, so a contact saved for the
			// first time has its children tied to it. They save in the order postal address, net
			// addresses, phones.
			ContactAddressPost.IDContact = IDContact;
			ContactAddressNetCollection.IDContact = IDContact;
			ContactPhoneCollection.IDContact = IDContact;
			ContactAddressPost.Update();
			ContactAddressNetCollection.Update();
			ContactPhoneCollection.Update();
			MarkOld();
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
			// Complete is reached only when Update, child saves included, returns without
			// throwing.
			using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				transaction.Complete();
			}
		}

		protected override void DataPortalDeleteSelf()
		{
			// As with saving, Complete runs only after DeleteSelf returns without throwing.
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
