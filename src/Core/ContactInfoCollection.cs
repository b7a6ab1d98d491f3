namespace VELVITO.Library.Core
{
	using System;
	using System.Runtime.Serialization;
	using AvalancheX;
	using AvalancheX.Business;
	using AvalancheX.Security;
	using AvalancheX.Data;
	using Transport = AvalancheX.Transport;

	/// <summary>ContactInfo collection class.</summary>
	[Serializable()]
	public sealed class ContactInfoCollection : BusinessListBase<ContactInfoCollection, ContactInfo>
	{
		#region Factory Methods

		/// <summary>Asynchronously factory method. Gets contact info.</summary>
		/// <param name="callback">Callback.</param>
		/// <param name="idContactList">List of Contact ID's.</param>
		public static void Get(EventHandler<Transport.Client.DataPortalResult<ContactInfoCollection>> callback, int[] idContactList) { Transport.Client.DataPortal.BeginFetch<ContactInfoCollection>(new Criteria(idContactList), callback); }

		/// <summary>Asynchronously factory method. Gets contact info.</summary>
		/// <param name="callback">Callback.</param>
		/// <param name="idContactList">List of Contact ID's.</param>
		/// <param name="validityDate">Validity date.</param>
		public static void Get(EventHandler<Transport.Client.DataPortalResult<ContactInfoCollection>> callback, int[] idContactList, DateTime validityDate) { Transport.Client.DataPortal.BeginFetch<ContactInfoCollection>(new Criteria(idContactList, validityDate), callback); }

		/// <summary>Factory method. Gets contact info.</summary>
		/// <param name="idContactList">List of Contact ID's.</param>
		public static ContactInfoCollection Get(int[] idContactList) { return ContactInfoCollection.Get(new Criteria(idContactList)); }

		/// <summary>Factory method. Gets contact info.</summary>
		/// <param name="idContactList">List of Contact ID's.</param>
		/// <param name="validityDate">Validity date.</param>
		public static ContactInfoCollection Get(int[] idContactList, DateTime validityDate) { return ContactInfoCollection.Get(new Criteria(idContactList, validityDate)); }

		/// <summary>Factory method. Loads a <see cref="ContactInfoCollection" /> object from the database, based on given criteria.</summary>
		/// <param name="criteria">A <see cref="Criteria" /> object, specifying the criteria.</param>
		private static ContactInfoCollection Get(Criteria criteria)
		{
			// On the server the fetch runs in process; elsewhere it is sent through the data
			// portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// The private constructor can be reached here because this factory is inside the
				// class.
				var item = new ContactInfoCollection();
				item.Fetch(criteria);
				return item;
			}
			else
				return Transport.Client.DataPortal.Fetch<ContactInfoCollection>(criteria);
		}

		#endregion

		#region Constructors

		/// <summary>Constructor function for DataPortal/DatabaseReader use only.</summary>
		private ContactInfoCollection()
		{
		}

		/// <summary>Constructor function for DataPortal/SerializationInfo use only.</summary>
		/// <param name="info">The <see cref="SerializationInfo" />, holding the serialized state of this SystemBO object.</param>
		/// <param name="context">The <see cref="StreamingContext" />.</param>
		private ContactInfoCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Data Access

		/// <summary>Fetches Contact Info Collection object from the database.</summary>
		/// <param name="criteria">Selection criteria.</param>
		private void Fetch(Criteria criteria)
		{
			// The whole ID array goes as one table parameter, so all contacts are read with a
			// single call.
			var map = new DataMap
			{
				{ "IDContactTable", criteria.IDContactList } 
			};
			
			// DateTime.MinValue means no validity date, so the parameter is left out.
			if (criteria.ValidityDate != DateTime.MinValue)
				map.Add(new DataMapping("ValidityDate", typeof(DateTime)), criteria.ValidityDate);

			// The same procedure as a single ContactInfo fetch; each returned row is built by
			// ContactInfo.Get(DataMap).
			this.Fetch("pContactInfo_S", map, ContactInfo.Get);
		}

		/// <summary>The data portal invokes this method when someone calls <see cref="Transport.Client.DataPortal.Fetch(Type,object)"/>.</summary>
		/// <param name="criteria">A <see cref="Criteria" /> object, specifying the criteria.</param>
		protected override void DataPortalFetch(object criteria)
		{
			// The cast assumes the portal passes this class's own Criteria; any other type throws
			// InvalidCastException.
			this.Fetch((Criteria)criteria);
		}

		#endregion

		#region Nested Structures

		/// <summary>Criteria for Contact Info Collection fetch.</summary>
		[Serializable()]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Properties

			/// <summary>Contact ID list.</summary>
			private static readonly FieldManager.IPropertyInfo<int[]> IDContactListProperty = RegisterProperty<int[]>(p => p.IDContactList);
			/// <summary>Gets or sets the value of IDContact list.</summary>
			public int[] IDContactList { get { return this.ReadProperty<int[]>(IDContactListProperty); } set { this.LoadProperty<int[]>(IDContactListProperty, value); } }

			/// <summary>Validity date.</summary>
			private static readonly FieldManager.IPropertyInfo<DateTime> ValidityDateProperty = RegisterProperty<DateTime>(p => p.ValidityDate);
			/// <summary>Gets or sets the value of Validity date.</summary>
			public DateTime ValidityDate { get { return this.ReadProperty<DateTime>(ValidityDateProperty); } set { this.LoadProperty<DateTime>(ValidityDateProperty, value); } }

			#endregion

			#region Constructors

			/// <summary>Default constructor.</summary>
			/// <param name="idContactList">List of Contact ID's.</param>
			public Criteria(int[] idContactList) : this(idContactList, DateTime.MinValue) { }

			/// <summary>Default constructor</summary>
			/// <param name="idContactList">List of Contact ID's.</param>
			/// <param name="validityDate">Validity date.</param>
			public Criteria(int[] idContactList, DateTime validityDate)
			{
				// The array is kept as given, so later changes by the caller to its elements show
				// up in the criteria.
				this.IDContactList = idContactList;
				this.ValidityDate = validityDate;
			}

			/// <summary>Constructor function for DataPortal/SerializationInfo use only.</summary>
			/// <param name="info">The <see cref="SerializationInfo" />, holding the serialized state of this SystemBO object.</param>
			/// <param name="context">The <see cref="StreamingContext" />.</param>
			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }

			#endregion
		}

		#endregion
	}
}
