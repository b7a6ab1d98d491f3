using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library;
using VELVITO.Library.Contact;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
	/// <summary>
	/// Informations about Partners
	/// Customer, Supplier, Carrier, Competitors, Mateong Partners
	/// </summary>
	[Serializable]
	public sealed class PartnerInfoCollection : BusinessListBase<PartnerInfoCollection, PartnerInfo>
	{
		/// <summary>
		/// Unselect all currently selected Partners
		/// </summary>
		public void UnselectAll()
		{
			// Only entries that are currently selected are written. An empty collection does
			// nothing.
			foreach (PartnerInfo partnerInfo in this)
			{
				if (partnerInfo.IsSelected == true)
				{
					partnerInfo.IsSelected = false;
				}
			}
		}

		/// <summary>
		/// Find or Create new item in Collection
		/// </summary>
		/// <param name="idContact">IDContact</param>
		/// <param name="contactName">Name of Contact</param>
		/// <param name="isSelected">Selected or not</param>
		/// <returns>New or Existing Item</returns>
		public PartnerInfo AddNew(int idContact, string contactName, bool isSelected)
		{
			// int.MinValue is the marker for an unset ID, so it is rejected before any lookup.
			// Zero and negative IDs pass this check.
			if (idContact == int.MinValue)
			{
				throw new ArgumentNullException(nameof(idContact));
			}

			// If already exist in a Collection, return it
			PartnerInfo partnerInfo = this.FirstOrDefault(i => i.IDContact == idContact);

			// An existing entry is returned as it is. The contactName and isSelected arguments are
			// ignored in that case, so one IDContact never appears twice.
			if (partnerInfo != null)
			{
				return partnerInfo;
			}

			partnerInfo = PartnerInfo.New(idContact, contactName, isSelected);

			Add(partnerInfo);

			return partnerInfo;
		}

		/// <summary>
		/// Empty Connetion Class
		/// </summary>
		/// <returns></returns>
		public static PartnerInfoCollection Empty()
		{
			// Returns a fresh collection with no items, the same as New.
			return new PartnerInfoCollection();
		}

		/// <summary>
		/// Create new Connection With out Parents
		/// </summary>
		/// <returns></returns>
		public static PartnerInfoCollection New()
		{
			return new PartnerInfoCollection();
		}

		/// <summary>
		/// Get List of PartnerInfo
		/// </summary>
		/// <param name="contactIDs">List of IDContacts</param>
		/// <returns>PartnerInfo List</returns>
		public static PartnerInfoCollection Get(string contactIDs)
		{
			return Get(new Criteria(contactIDs));
		}

		/// <summary>
		/// Get List of PartnerInfo
		/// </summary>
		/// <param name="criteria">Criteria</param>
		/// <returns>Partner collection</returns>
		private static PartnerInfoCollection Get(Criteria criteria)
		{
			// On the client the fetch runs in-process. Everywhere else the data portal is used,
			// and it reaches Fetch through DataPortalFetch.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				// Local execuction in client
				PartnerInfoCollection response = new PartnerInfoCollection();
				response.Fetch(criteria);
				return response;
			}

			// Execute remotly
			return DataPortal.Fetch<PartnerInfoCollection>(criteria);
		}

		/// <summary>
		/// Get Partners Async
		/// </summary>
		/// <param name="contactIDs"></param>
		/// <returns></returns>
		public static Task<PartnerInfoCollection> GetAsync(string contactIDs)
		{
			// Unlike Get, this always goes through the data portal, whatever the execution
			// location.
			return DataPortal.FetchAsync<PartnerInfoCollection>(new Criteria(contactIDs));
		}

		/// <summary>
		/// Private
		/// </summary>
		private PartnerInfoCollection()
		{
			/* Require use of factory method */
		}

		/// <summary>
		/// Private
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		private PartnerInfoCollection(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			/* Used during serialization, don't remove */
		}

		/// <summary>
		/// Fetch data from persister
		/// </summary>
		/// <param name="criteria">Criteria</param>
		private void Fetch(Criteria criteria)
		{
			// The owner always comes from the current user's identity, so callers only ever get
			// partners of their own owner.
			DataMap dataMap = new DataMap
			{
				{ "IDOwner", ApplicationContext.User.Identity.IDOwner },
				{ "ContactIDs", criteria.ContactIDs },
			};

			// ContactIDs is passed as one string, and the stored procedure decides how it is
			// split. Each result row becomes an item through PartnerInfo.Get.
			Fetch("pPartnerInfo_S", dataMap, PartnerInfo.Get);
		}

		/// <summary>
		/// This is Only for Serialization
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			/// <summary>
			/// List of Contact Identities
			/// </summary>
			private static readonly IPropertyInfo<string> ContactIDsProperty
				= RegisterProperty<string>(p => p.ContactIDs);

			/// <summary>
			/// List of Contact Identities
			/// </summary>
			public string ContactIDs { get => ReadProperty(ContactIDsProperty); private set => LoadProperty(ContactIDsProperty, value); }

			/// <summary>
			/// Create new instance of Criteria
			/// </summary>
			/// <param name="contactIDs">List of Contact Identities</param>
			public Criteria(string contactIDs)
			{
				ContactIDs = contactIDs;
			}

			/// <summary>
			/// Constructor for serialization purposes only
			/// </summary>
			/// <param name="info">Serialization info parameter</param>
			/// <param name="context">Serialization context parameter</param>
			private Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				/* Used during serialization, don't remove */
			}
		}

		/// <summary>
		/// Overrides fetch
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			// The data portal hands criteria over as object. Anything other than this nested
			// Criteria type fails the cast.
			Fetch((Criteria)criteria);
		}
	}
}
