namespace VELVITO.Library.Core
{
	using System;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Threading.Tasks;
	using AvalancheX;
	using AvalancheX.Business;
	using AvalancheX.Components;
	using AvalancheX.Data;
	using Transport = AvalancheX.Transport;

	/// <summary>Contact info class.</summary>
	[Serializable()]
	public class ContactInfo : BusinessBase<ContactInfo>
	{
		#region Properties

		/// <summary>Contact ID.</summary>
		private static readonly FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact,
			new FieldManager.PropertyMetadata.Key());
		/// <summary>Gets the value of IDContact.</summary>
		public int IDContact { get { return this.ReadProperty<int>(IDContactProperty); } }

		/// <summary>Country ID.</summary>
		private static readonly FieldManager.IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of IDCountry.</summary>
		public int IDCountry { get { return this.ReadProperty<int>(IDCountryProperty); } }

		/// <summary>Name.</summary>
		private static readonly FieldManager.IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Name.</summary>
		public string Name { get { return this.ReadProperty<string>(NameProperty); } }

		/// <summary>Alternative name.</summary>
		private static readonly FieldManager.IPropertyInfo<string> AltNameProperty = RegisterProperty<string>(p => p.AltName,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of AltName.</summary>
		public string AltName { get { return this.ReadProperty<string>(AltNameProperty); } }

		/// <summary>Street.</summary>
		private static readonly FieldManager.IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => p.Street,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Street.</summary>
		public string Street { get { return this.ReadProperty<string>(StreetProperty); } }

		/// <summary>House number.</summary>
		private static readonly FieldManager.IPropertyInfo<string> HouseNumProperty = RegisterProperty<string>(p => p.HouseNum,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of HouseNum.</summary>
		public string HouseNum { get { return this.ReadProperty<string>(HouseNumProperty); } }

		/// <summary>Gets the street together with the house number.</summary>
		public string StreetFull { get { return (this.Street + " " + this.HouseNum).Trim(); } }

		/// <summary>City.</summary>
		private static readonly FieldManager.IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => p.City,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of City.</summary>
		public string City { get { return this.ReadProperty<string>(CityProperty); } }

		/// <summary>District.</summary>
		private static readonly FieldManager.IPropertyInfo<string> DistrictProperty = RegisterProperty<string>(p => p.District,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of District.</summary>
		public string District { get { return this.ReadProperty<string>(DistrictProperty); } }

		/// <summary>Zip code.</summary>
		private static readonly FieldManager.IPropertyInfo<string> ZipProperty = RegisterProperty<string>(p => p.Zip,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Zip.</summary>
		public string Zip { get { return this.ReadProperty<string>(ZipProperty); } }

		/// <summary>Phone.</summary>
		private static readonly FieldManager.IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone, BRATEREX.Library.Properties.Resources.ContactInfo_Phone,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Phone.</summary>
		public string Phone { get { return this.ReadProperty<string>(PhoneProperty); } }

		/// <summary>Gets the phone with its label.</summary>
		public string PhoneFull
		{
			// Returns an empty string rather than a bare label when there is no phone, so callers
			// can join the lines without blank "label: " entries.
			get
			{
				// The label comes from the friendly name registered with the property, so it
				// follows the resource text.
				if (!String.IsNullOrEmpty(this.Phone))
					return String.Format("{0}: {1}", PhoneProperty.FriendlyName, this.Phone);
				else
					return String.Empty;
			}
		}

		/// <summary>E-mail.</summary>
		private static readonly FieldManager.IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email, BRATEREX.Library.Properties.Resources.ContactInfo_Email,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Email.</summary>
		public string Email { get { return this.ReadProperty<string>(EmailProperty); } }

		/// <summary>Gets the first of the semicolon separated e-mail addresses.</summary>
		public string EmailFirst
		{
			// Only the part before the first semicolon is used, so "a@x;b@y" yields "a@x".
			get
			{
				// A null or empty address gives an empty string, because Split would fail on null.
				if (String.IsNullOrEmpty(this.Email))
					return String.Empty;
				else
					return this.Email.Split(new[] { ';' }).FirstOrDefault();
			}
		}

		/// <summary>Gets the first e-mail address with its label.</summary>
		public string EmailFull
		{
			// Built on EmailFirst, so only one address is shown even when several are stored.
			get
			{
				// Empty when there is no first address, which also covers a value like ";b@y"
				// whose first part is empty.
				if (!String.IsNullOrEmpty(this.EmailFirst))
					return String.Format("{0}: {1}", EmailProperty.FriendlyName, this.EmailFirst);
				else
					return String.Empty;
			}
		}

		/// <summary>Web address.</summary>
		private static readonly FieldManager.IPropertyInfo<string> UrlProperty = RegisterProperty<string>(p => p.Url,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Url.</summary>
		public string Url { get { return this.ReadProperty<string>(UrlProperty); } }

		/// <summary>Facebook.</summary>
		private static readonly FieldManager.IPropertyInfo<string> FacebookProperty = RegisterProperty<string>(p => p.Facebook,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Facebook.</summary>
		public string Facebook { get { return this.ReadProperty<string>(FacebookProperty); } }

		/// <summary>ICQ.</summary>
		private static readonly FieldManager.IPropertyInfo<string> IcqProperty = RegisterProperty<string>(p => p.Icq, BRATEREX.Library.Properties.Resources.ContactInfo_ICQ,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Icq.</summary>
		public string Icq { get { return this.ReadProperty<string>(IcqProperty); } }

		/// <summary>Gets the ICQ with its label.</summary>
		public string IcqFull
		{
			// Returns an empty string rather than a bare label when there is no ICQ value.
			get
			{
				if (!String.IsNullOrEmpty(this.Icq))
					return String.Format("{0}: {1}", IcqProperty.FriendlyName, this.Icq);
				else
					return String.Empty;
			}
		}

		/// <summary>Skype.</summary>
		private static readonly FieldManager.IPropertyInfo<string> SkypeProperty = RegisterProperty<string>(p => p.Skype, BRATEREX.Library.Properties.Resources.ContactInfo_Skype,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of Skype.</summary>
		public string Skype { get { return this.ReadProperty<string>(SkypeProperty); } }

		/// <summary>Gets the Skype with its label.</summary>
		public string SkypeFull
		{
			// Returns an empty string rather than a bare label when there is no Skype value.
			get
			{
				if (!String.IsNullOrEmpty(this.Skype))
					return String.Format("{0}: {1}", SkypeProperty.FriendlyName, this.Skype);
				else
					return String.Empty;
			}
		}

		/// <summary>Born number.</summary>
		private static readonly FieldManager.IPropertyInfo<string> BornNumberProperty = RegisterProperty<string>(p => p.BornNumber,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of BornNumber.</summary>
		public string BornNumber { get { return this.ReadProperty<string>(BornNumberProperty); } }

		/// <summary>Identification card number.</summary>
		private static readonly FieldManager.IPropertyInfo<string> IdentificationCardNumberProperty = RegisterProperty<string>(p => p.IdentificationCardNumber,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of IdentificationCardNumber.</summary>
		public string IdentificationCardNumber { get { return this.ReadProperty<string>(IdentificationCardNumberProperty); } }

		/// <summary>Position ID.</summary>
		private static readonly FieldManager.IPropertyInfo<int> IDPositionProperty = RegisterProperty<int>(p => p.IDPosition,
			new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the value of IDPosition.</summary>
		public int IDPosition { get { return this.ReadProperty<int>(IDPositionProperty); } }

		/// <summary>Position icon.</summary>
		private static readonly FieldManager.IPropertyInfo<string> PositionIconProperty = RegisterProperty<string>(p => p.PositionIcon,
			new FieldManager.PropertyMetadata.Fetch(false), new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false));
		/// <summary>Gets the icon of the position, or the default icon.</summary>
		public string PositionIcon
		{
			// The icon is looked up on every read, not stored, so PositionIconProperty is excluded
			// from fetch, insert and update.
			get
			{
				var icon = String.Empty;
				// Int32.MinValue marks a contact with no position, so the dial lookup is skipped
				// for it.
				if (this.IDPosition != Int32.MinValue)
					icon = ((object)ToolSupport.GetDial("PositionX").GetEntry("ID", this.IDPosition).GetPropertyValue("Icon")).ToString();

				// An empty or missing icon falls back to a fixed default, so callers never receive
				// an empty icon.
				if (String.IsNullOrEmpty(icon))
					return "ID:0016";
				else
					return icon;
			}
		}

		#endregion

		#region Methods

		/// <summary>Loads address data and raises property change notifications.</summary>
		/// <param name="name">Name.</param>
		/// <param name="altName">Alternative name.</param>
		/// <param name="street">Street.</param>
		/// <param name="houseNum">House number.</param>
		/// <param name="city">City.</param>
		/// <param name="district">District.</param>
		/// <param name="zip">Zip code.</param>
		/// <param name="idCountry">Country ID.</param>
		public void LoadData(string name, string altName, string street, string houseNum, string city, string district, string zip, int idCountry)
		{
			// Each value is loaded and then announced separately, so bound views refresh every
			// field that LoadData replaces.
			this.LoadProperty<string>(NameProperty, name);
			this.OnPropertyChanged(NameProperty.Name);
			this.LoadProperty<string>(AltNameProperty, altName);
			this.OnPropertyChanged(AltNameProperty.Name);
			this.LoadProperty<string>(StreetProperty, street);
			this.OnPropertyChanged(StreetProperty.Name);
			this.LoadProperty<string>(HouseNumProperty, houseNum);
			this.OnPropertyChanged(HouseNumProperty.Name);
			// StreetFull is computed from Street and HouseNum, so it needs its own notification
			// once both are loaded.
			this.OnPropertyChanged("StreetFull");
			this.LoadProperty<string>(CityProperty, city);
			this.OnPropertyChanged(CityProperty.Name);
			this.LoadProperty<string>(DistrictProperty, district);
			this.OnPropertyChanged(DistrictProperty.Name);
			this.LoadProperty<string>(ZipProperty, zip);
			this.OnPropertyChanged(ZipProperty.Name);
			this.LoadProperty<int>(IDCountryProperty, idCountry);
			this.OnPropertyChanged(IDCountryProperty.Name);
		}

		#endregion

		#region Factory Methods

		/// <summary>Factory method. Creates contact info from given values.</summary>
		/// <param name="idContact">Contact ID.</param>
		/// <param name="name">Name.</param>
		/// <param name="idCountry">Country ID.</param>
		/// <param name="street">Street.</param>
		/// <param name="city">City.</param>
		/// <param name="zip">Zip code.</param>
		/// <param name="phone">Phone.</param>
		public static ContactInfo Get(int idContact, string name, int idCountry, string street, string city, string zip, string phone) { return new ContactInfo(idContact, name, idCountry, street, city, zip, phone); }

		/// <summary>Factory method. Creates contact info from given values.</summary>
		/// <param name="idContact">Contact ID.</param>
		/// <param name="name">Name.</param>
		/// <param name="idCountry">Country ID.</param>
		public static ContactInfo Get(int idContact, string name, int idCountry) { return new ContactInfo(idContact, name, idCountry); }

		/// <summary>Factory method. Gets contact info.</summary>
		/// <param name="idContact">Contact ID.</param>
		public static ContactInfo Get(int idContact) { return ContactInfo.Get(new Criteria(idContact)); }

		/// <summary>Factory method. Gets contact info.</summary>
		/// <param name="idContact">Contact ID.</param>
		/// <param name="validityDate">Validity date.</param>
		public static ContactInfo Get(int idContact, DateTime validityDate) { return ContactInfo.Get(new Criteria(idContact, validityDate)); }

		/// <summary>Factory method. Loads <see cref="ContactInfo" /> object from the <see cref="DataMap" />.</summary>
		/// <param name="map">A <see cref="DataMap"/> containing <see cref="ContactInfo" /> object data.</param>
		internal static ContactInfo Get(DataMap map)
		{
			// Used as the row factory when the collection reads rows, so each row becomes one
			// object marked as existing.
			return new ContactInfo(map);
		}

		/// <summary>Factory method. Loads a <see cref="ContactInfo" /> object from the database, based on given criteria.</summary>
		/// <param name="criteria">A <see cref="Criteria" /> object, specifying the criteria.</param>
		private static ContactInfo Get(Criteria criteria)
		{
			// On the server the fetch runs in process; elsewhere it goes through the data portal,
			// which calls DataPortalFetch on the server.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// The protected parameterless constructor is used so that Fetch fills in every
				// property.
				var item = new ContactInfo();
				item.Fetch(criteria);
				return item;
			}
			else
				return Transport.Client.DataPortal.Fetch<ContactInfo>(criteria);
		}

		/// <summary>Asynchronously factory method. Gets contact info.</summary>
		/// <param name="idContact">Contact ID.</param>
		public static Task<ContactInfo> GetAsync(int idContact) { return Transport.Client.DataPortal.FetchAsync<ContactInfo>(new Criteria(idContact)); }

		#endregion

		#region Constructors

		/// <summary>Constructor function for DataPortal use only.</summary>
		protected ContactInfo()
		{
		}

		/// <summary>Constructor function for DataPortal/DatabaseReader use only.</summary>
		/// <param name="map">A <see cref="DataMap" /> extracted from the server-side <see cref="IDatabaseReader" />.</param>
		protected ContactInfo(DataMap map)
		{
			// Loads the values straight from the row, with no database call.
			this.Fetch(map);
		}

		/// <summary>Constructor function for DataPortal/SerializationInfo use only.</summary>
		/// <param name="info">The <see cref="SerializationInfo" />, holding the serialized state of this SystemBO object.</param>
		/// <param name="context">The <see cref="StreamingContext" />.</param>
		protected ContactInfo(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>Creates contact info from given values.</summary>
		/// <param name="idContact">Contact ID.</param>
		/// <param name="name">Name.</param>
		/// <param name="idCountry">Country ID.</param>
		protected ContactInfo(int idContact, string name, int idCountry)
		{
			this.LoadProperty<int>(IDContactProperty, idContact);
			this.LoadProperty<string>(NameProperty, name);
			this.LoadProperty<int>(IDCountryProperty, idCountry);
			// Marked as existing, so objects built from given values are not treated as new when
			// saved.
			this.MarkOld();
		}

		/// <summary>Creates contact info from given values.</summary>
		/// <param name="idContact">Contact ID.</param>
		/// <param name="name">Name.</param>
		/// <param name="idCountry">Country ID.</param>
		/// <param name="street">Street.</param>
		/// <param name="city">City.</param>
		/// <param name="zip">Zip code.</param>
		/// <param name="phone">Phone.</param>
		protected ContactInfo(int idContact, string name, int idCountry, string street, string city, string zip, string phone) : this(idContact, name, idCountry)
		{
			// The shorter constructor runs first and sets the ID, name and country and marks the
			// object as existing; only the address and phone are added here.
			this.LoadProperty<string>(StreetProperty, street);
			this.LoadProperty<string>(CityProperty, city);
			this.LoadProperty<string>(ZipProperty, zip);
			this.LoadProperty<string>(PhoneProperty, phone);
		}

		#endregion

		#region Data Access

		/// <summary>Fetches Contact Info object from the database.</summary>
		/// <param name="criteria">Selection criteria.</param>
		protected virtual void Fetch(Criteria criteria)
		{
			// A single ID is sent as a one-element table, so one stored procedure serves both this
			// class and ContactInfoCollection.
			var map = new DataMap
			{
				{ "IDContactTable", new[] { criteria.IDContact } }
			};

			// DateTime.MinValue means no validity date, so the parameter is left out in that case.
			if (criteria.ValidityDate != DateTime.MinValue)
				map.Add("ValidityDate", criteria.ValidityDate);

			// MarkOld follows the fetch so the loaded object counts as existing, not new.
			base.Fetch("pContactInfo_S", map);
			this.MarkOld();
		}

		/// <summary>Loads the object from the <see cref="DataMap" />.</summary>
		/// <param name="map">A <see cref="DataMap"/> containing object data.</param>
		private void Fetch(DataMap map)
		{
			// MarkOld comes after the values are loaded, so the object is not treated as new.
			this.FetchValues(map);
			this.MarkOld();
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

		/// <summary>Criteria for Contact Info fetch.</summary>
		[Serializable()]
		protected sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Properties

			/// <summary>Contact ID.</summary>
			private static readonly FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
			/// <summary>Gets or sets the value of IDContact.</summary>
			public int IDContact { get { return this.ReadProperty<int>(IDContactProperty); } set { this.LoadProperty<int>(IDContactProperty, value); } }

			/// <summary>Validity date.</summary>
			private static readonly FieldManager.IPropertyInfo<DateTime> ValidityDateProperty = RegisterProperty<DateTime>(p => p.ValidityDate);
			/// <summary>Gets or sets the value of Validity date.</summary>
			public DateTime ValidityDate { get { return this.ReadProperty<DateTime>(ValidityDateProperty); } set { this.LoadProperty<DateTime>(ValidityDateProperty, value); } }

			#endregion

			#region Constructors

			/// <summary>Default constructor.</summary>
			/// <param name="idContact">Contact ID.</param>
			public Criteria(int idContact) : this(idContact, DateTime.MinValue) { }

			/// <summary>Default constructor</summary>
			/// <param name="idContact">Contact ID.</param>
			/// <param name="validityDate">Validity date.</param>
			public Criteria(int idContact, DateTime validityDate)
			{
				// The one-argument constructor passes DateTime.MinValue, which Fetch reads as no
				// validity date.
				this.IDContact = idContact;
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
