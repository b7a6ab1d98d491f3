/*
 * Loads company details from an external register by country, ID number and VAT number, then lets
 * the user push the values that differ onto the parent company record. The static Get and GetAsync
 * factories build a Criteria and either run Fetch in-process on the server or go through the
 * client data portal, which reaches Fetch via DataPortalFetch. Fetch fills this object's inherited
 * company fields from the ARES client or the Finstat client, chosen by country, and then hands a
 * VAT number to VATNumVerify. CompareARESValues sets one Overwrite flag per field that differs
 * from the parent, and OverwriteByARES copies the flagged fields to the parent and then recomputes
 * the flags.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// The instance is itself a ContactCompany holding the register's values, while its Parent is
	/// the stored company it is compared against and written into; ContactCompany returns null when
	/// the parent is not of that type.
	/// </summary>
	[Serializable()]
	public class ContactCompanyARES : ContactCompany
	{
		#region Fields

		/// <summary>
		/// The metadata turns off fetch, insert, update and status tracking, so the flag is loaded
		/// only in Fetch, from FinstatClient.Enabled, and is not persisted.
		/// </summary>
		protected static IPropertyInfo<bool> FinstatEnabledProperty = RegisterProperty<bool>(p => ((ContactCompanyARES)p).FinstatEnabled, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
		protected static IPropertyInfo<bool> SuccesfullyLoadedProperty = RegisterProperty<bool>(p => ((ContactCompanyARES)p).SuccesfullyLoaded, new PropertyMetadata.TrackStatus(false, false, false));
		protected static IPropertyInfo<ContactCompany> ContactCompanyProperty = RegisterProperty<ContactCompany>(p => ((ContactCompanyARES)p).ContactCompany);

		#endregion

		#region Properties

		public bool FinstatEnabled { get { return ReadProperty(FinstatEnabledProperty); } }

		public bool ARESType { get { return IsARESCountry(IDCountry); } }

		/// <summary>
		/// Country 53 always counts; country 185 counts only while FinstatEnabled was true at fetch
		/// time. Example: IDCountry 185 with FinstatEnabled false gives false, so that record is
		/// treated like any other country.
		/// </summary>
		private bool IsARESCountry(int idCountry) { return idCountry == 53 || (idCountry == 185 && FinstatEnabled); }

		public const string DataTemplateNameDefault = "ARESTemplate";
		/// <summary>
		/// Set to true only after a register lookup has filled the fields; it stays false on an
		/// empty fetch, for other countries and when ARES returns no data.
		/// </summary>
		public bool SuccesfullyLoaded { get { return ReadProperty(SuccesfullyLoadedProperty); } internal set { LoadProperty(SuccesfullyLoadedProperty, value); } }
		public virtual ContactCompany ContactCompany { get { return this.Parent as ContactCompany; } }
		public virtual string DataTemplateName { get { return DataTemplateNameDefault; } }
		#region Indikatory preprisania hodnoty hodnotou z registra
		public bool NameOverwrite { get; set; }
		public bool AltNameOverwrite { get; set; }
		public bool IDLegalFormOverwrite { get; set; }
		public bool CityOverwrite { get; set; }
		public bool DistrictOverwrite { get; set; }
		public bool StreetOverwrite { get; set; }
		public bool ZIPOverwrite { get; set; }
		public bool IDCountryOverwrite { get; set; }
		public bool NumIDOverwrite { get; set; }
		public bool NumTaxOverwrite { get; set; }
		public bool NumVATSKOverwrite { get; set; }
		public bool NumRegOverwrite { get; set; }
		public bool NoteOverwrite { get; set; }
		public bool LineOfBusinessOverwrite { get; set; }
		/// <summary>
		/// Compares this object against its parent; a null parent makes the first comparison throw
		/// a NullReferenceException.
		/// </summary>
		internal void CompareARESValues()
		{
			ContactCompany storedCompany = this.ContactCompany;

			// Register countries compare every field; other countries recompute only name, city,
			// street with house number and ZIP, and the other flags keep their previous values.
			if(this.ARESType)
			{
				this.NameOverwrite = storedCompany.Name != this.Name;
				this.AltNameOverwrite = storedCompany.AltName != this.AltName;
				this.IDLegalFormOverwrite = storedCompany.IDLegalForm != this.IDLegalForm;
				this.CityOverwrite = storedCompany.City != this.City;
				this.DistrictOverwrite = storedCompany.District != this.District;
				// Street and house number share one flag, so a change in either makes
				// OverwriteByARESCore copy both.
				this.StreetOverwrite = storedCompany.Street != this.Street || storedCompany.HouseNum != this.HouseNum;
				this.ZIPOverwrite = storedCompany.Zip != this.Zip;
				this.IDCountryOverwrite = storedCompany.IDCountry != this.IDCountry;
				this.NumIDOverwrite = storedCompany.NumID != this.NumID;
				this.NumRegOverwrite = storedCompany.NumReg != this.NumReg;
				this.NumVATSKOverwrite = storedCompany.NumVATSK != this.NumVATSK;
				this.NoteOverwrite = storedCompany.Note != this.Note;
				this.LineOfBusinessOverwrite = storedCompany.LineOfBusiness != this.LineOfBusiness;

				// The flags are plain auto-properties, not registered properties, so listeners
				// learn of changes only through these explicit notifications.
				this.OnPropertyChanged(nameof(this.NameOverwrite));
				this.OnPropertyChanged(nameof(this.AltNameOverwrite));
				this.OnPropertyChanged(nameof(this.IDLegalFormOverwrite));
				this.OnPropertyChanged(nameof(this.CityOverwrite));
				this.OnPropertyChanged(nameof(this.DistrictOverwrite));
				this.OnPropertyChanged(nameof(this.StreetOverwrite));
				this.OnPropertyChanged(nameof(this.ZIPOverwrite));
				this.OnPropertyChanged(nameof(this.IDCountryOverwrite));
				this.OnPropertyChanged(nameof(this.NumIDOverwrite));
				this.OnPropertyChanged(nameof(this.NumVATSKOverwrite));
				this.OnPropertyChanged(nameof(this.NumRegOverwrite));
				this.OnPropertyChanged(nameof(this.NoteOverwrite));
				this.OnPropertyChanged(nameof(this.LineOfBusinessOverwrite));
			}
			else
			{
				this.NameOverwrite = storedCompany.Name != this.Name;
				this.CityOverwrite = storedCompany.City != this.City;
				this.StreetOverwrite = storedCompany.Street != this.Street || storedCompany.HouseNum != this.HouseNum;
				this.ZIPOverwrite = storedCompany.Zip != this.Zip;

				this.OnPropertyChanged(nameof(this.NameOverwrite));
				this.OnPropertyChanged(nameof(this.CityOverwrite));
				this.OnPropertyChanged(nameof(this.StreetOverwrite));
				this.OnPropertyChanged(nameof(this.ZIPOverwrite));
			}


			// NumTax is compared in both branches; CompareNumTax is protected, so derived types
			// can also call it on its own.
			this.CompareNumTax();
		}

		protected void CompareNumTax()
		{
			ContactCompany storedCompany = this.ContactCompany;
			this.NumTaxOverwrite = storedCompany.NumTax != this.NumTax;
			this.OnPropertyChanged(nameof(this.NumTaxOverwrite));
		}
		#endregion
		#endregion

		#region Methods
		/// <summary>
		/// ZIP and country are assigned directly here, whereas the async variant passes them
		/// through SetRegionAsync; the remaining fields go through OverwriteByARESCore in both
		/// cases.
		/// </summary>
		public void OverwriteByARES(bool saveToHistory)
		{
			ContactCompany storedCompany = this.ContactCompany;
			if(this.ZIPOverwrite) storedCompany.Zip = this.Zip;
			if(this.IDCountryOverwrite) storedCompany.IDCountry = this.IDCountry;

			this.OverwriteByARESCore(saveToHistory);
		}

		public async Task OverwriteByARESAsync(bool saveToHistory)
		{
			ContactCompany storedCompany = this.ContactCompany;
			// When only one of the two differs, the parent's current value is passed for the
			// other. Example: ZIP differs and country does not, so the parent's IDCountry is sent
			// together with this object's Zip.
			if(this.ZIPOverwrite || this.IDCountryOverwrite)
				await storedCompany.SetRegionAsync(this.IDCountryOverwrite ? this.IDCountry : storedCompany.IDCountry, this.ZIPOverwrite ? this.Zip : storedCompany.Zip);

			this.OverwriteByARESCore(saveToHistory);
		}

		/// <summary>
		/// Copies each flagged field and then recomputes the flags, so copied fields now compare
		/// equal and their flags drop to false. Zip and IDCountry are not handled here; the two
		/// public OverwriteByARES methods deal with them before calling this.
		/// </summary>
		public void OverwriteByARESCore(bool saveToHistory)
		{
			ContactCompany storedCompany = this.ContactCompany;
			if(this.NameOverwrite) storedCompany.Name = this.Name;
			if(this.AltNameOverwrite) storedCompany.AltName = this.AltName;
			if(this.IDLegalFormOverwrite) storedCompany.IDLegalForm = this.IDLegalForm;
			if(this.CityOverwrite) storedCompany.City = this.City;
			if(this.DistrictOverwrite) storedCompany.District = this.District;
			if(this.StreetOverwrite)
			{
				storedCompany.Street = this.Street;
				storedCompany.HouseNum = this.HouseNum;
			}
			if(this.NumIDOverwrite) storedCompany.NumID = this.NumID;
			if(this.NumTaxOverwrite) storedCompany.NumTax = this.NumTax;
			if(this.NumVATSKOverwrite)
			{
				storedCompany.NumVATSK = this.NumVATSK;
				// The check is made on this object's field manager; Fetch always loads a new
				// ContactVATNumCountry into that field.
				if(FieldManager.FieldHasValue(ContactCompany.VATNumDataProperty))
					storedCompany.VATNumData.Copy(this.VATNumData);
			}
			if(this.NumRegOverwrite) storedCompany.NumReg = this.NumReg;
			if(this.NoteOverwrite) storedCompany.Note = this.Note;
			if(this.LineOfBusinessOverwrite) storedCompany.LineOfBusiness = this.LineOfBusiness;

			// SaveToHistory is assigned on every call, even when no flag was set.
			storedCompany.SaveToHistory = saveToHistory;

			this.CompareARESValues();
		}

		/// <summary>
		/// True when at least one Overwrite flag is set.
		/// </summary>
		public bool CanOverwriteByARES()
		{
			return this.NameOverwrite || this.AltNameOverwrite || this.IDLegalFormOverwrite || this.CityOverwrite || this.DistrictOverwrite || this.StreetOverwrite || this.ZIPOverwrite || this.IDCountryOverwrite || this.NumIDOverwrite || this.NumTaxOverwrite || this.NumRegOverwrite || this.NumVATSKOverwrite || this.NoteOverwrite || this.LineOfBusinessOverwrite;
		}
		#endregion

		#region FindARES

		/// <summary>
		/// Takes country, NumID and VATNumForVerify from the given company, and the resulting
		/// criteria always have FetchEmpty false, so a lookup is attempted.
		/// </summary>
		public static ContactCompanyARES FindARES(ContactCompany contactCompany)
		{
			return Get(contactCompany.IDCountry, contactCompany.NumID, contactCompany.VATNumForVerify);
		}

		public static Task<ContactCompanyARES> FindARESAsync(ContactCompany contactCompany)
		{
			return GetAsync(contactCompany.IDCountry, contactCompany.NumID, contactCompany.VATNumForVerify);
		}

		public bool CanFindARES()
		{
			ContactCompany contactCompany = this.ContactCompany;
			if(contactCompany == null) return false;
			// Needs an editable parent with a country set (Int32.MinValue counts as unset), plus
			// either a NumID in a register country or a VAT number to verify. IsARESCountry reads
			// this instance's FinstatEnabled. Example: country 185, NumID set, FinstatEnabled
			// false and empty VAT gives false.
			return !contactCompany.IsReadOnly && (contactCompany.IDCountry != Int32.MinValue && (!String.IsNullOrEmpty(contactCompany.NumID) && IsARESCountry(contactCompany.IDCountry) || !String.IsNullOrEmpty(contactCompany.VATNumForVerify)));
		}
		#endregion

		#region AddBusinessRules
		/// <summary>
		/// No business rules are added for this type.
		/// </summary>
		protected override void AddBusinessRules()
		{
		}
		#endregion

		#region Factory Methods

		/// <summary>
		/// FetchEmpty is true, so Fetch loads only the country, FinstatEnabled, the loaded flag and
		/// a new VATNumData, and calls no external service.
		/// </summary>
		public static ContactCompanyARES Empty(int idCountry)
		{
			return Get(new Criteria(idCountry, true));
		}

		/// <summary>
		/// Callback variant; the result or error arrives through the data portal's BeginFetch
		/// callback.
		/// </summary>
		public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<ContactCompanyARES>> callback, int idCountry, string numID, string numVAT)
		{
			AvalancheX.Transport.Client.DataPortal.BeginFetch<ContactCompanyARES>(new Criteria(idCountry, numID, numVAT), callback);
		}

		public static ContactCompanyARES Get(int idCountry, string numID, string numVAT)
		{
			return Get(new Criteria(idCountry, numID, numVAT));
		}

		/// <summary>
		/// On the server the fetch runs in-process on a new instance; anywhere else the criteria go
		/// through the client data portal.
		/// </summary>
		static ContactCompanyARES Get(Criteria criteria)
		{
			if(ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				ContactCompanyARES obj = new ContactCompanyARES();
				obj.Fetch(criteria);
				return obj;
			}
			else
				return AvalancheX.Transport.Client.DataPortal.Fetch<ContactCompanyARES>(criteria);
		}

		public static Task<ContactCompanyARES> GetAsync(int idCountry, string numID, string numVAT)
		{
			return GetAsync(new Criteria(idCountry, numID, numVAT));
		}

		static Task<ContactCompanyARES> GetAsync(Criteria criteria)
		{
			if(ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// The server path runs the blocking Fetch on a thread-pool thread so that the
				// caller still gets a Task.
				return Task.Run<ContactCompanyARES>(() =>
				{
					ContactCompanyARES obj = new ContactCompanyARES();
					obj.Fetch(criteria);
					return obj;
				});
			}
			else
				return AvalancheX.Transport.Client.DataPortal.FetchAsync<ContactCompanyARES>(criteria);
		}
		#endregion

		#region Constructors
		protected ContactCompanyARES() : base()
		{
			// Prevent direct creation
		}

		protected ContactCompanyARES(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		#endregion

		#region Fetch

		/// <summary>
		/// The order matters: IDCountry and FinstatEnabled must be loaded before ARESType is read,
		/// because IsARESCountry depends on both.
		/// </summary>
		protected void Fetch(Criteria criteria)
		{
			this.LoadProperty(IDCountryProperty, criteria.IDCountry);

			this.LoadProperty(FinstatEnabledProperty, VELVITO.Library.B2B.Finstat.FinstatClient.Enabled);

			this.LoadProperty(SuccesfullyLoadedProperty, false);
			this.LoadProperty(VATNumDataProperty, ContactVATNumCountry.New(this.IDCountry));

			if(!criteria.FetchEmpty)
			{
				string numVAT = criteria.NumVAT;
				// A register lookup needs a NumID and a register country; otherwise only VAT
				// verification runs, with the VAT number from the criteria.
				if(!String.IsNullOrEmpty(criteria.NumID) && this.ARESType)
				{
					if(this.IDCountry == 53) // Fetch from ARES
					{
						Avalanche.B2B.ARES.ARESClient ares = new Avalanche.B2B.ARES.ARESClient();
						Avalanche.B2B.ARES.CompanyInfo companyInfo = null;
						try
						{
							companyInfo = ares.GetCompanyInfo(criteria.NumID);
						}
						catch
						{
							// Any failure of the ARES call is replaced by a reported
							// AvalancheException carrying a resource message; the original
							// exception is not attached.
							throw new AvalancheException(BRATEREX.Library.Properties.Resources.ContactCompanyARES_ConnectionError, ExceptionReportMode.Report);
						}
						// With no data the method returns before VATNumVerify and MarkOld run, and
						// SuccesfullyLoaded stays false.
						if(companyInfo == null)
							return;

						this.Name = companyInfo.Name;
						this.NumID = companyInfo.NumID;
						this.NumTax = companyInfo.NumTax;
						// For ARES the VAT number passed to verification becomes the register's
						// tax number instead of the criteria value.
						numVAT = this.NumTax;
						this.City = companyInfo.City;
						this.HouseNum = companyInfo.HouseNum;
						this.Street = companyInfo.Street;
						this.District = companyInfo.District;
						this.Zip = companyInfo.ZIP;
						this.NumReg = companyInfo.NumReg;
						// The legal form code is looked up by Code in the LegalFormX dial; an
						// empty code or no matching entry gives Int32.MinValue.
						this.IDLegalForm = String.IsNullOrEmpty(companyInfo.LegalFormCode) ? Int32.MinValue : AvalancheX.Components.ToolSupport.GetDial("LegalFormX").GetEntry("Code", companyInfo.LegalFormCode)?.ID ?? Int32.MinValue;
						this.LineOfBusiness = companyInfo.LineOfBusiness;
						this.SuccesfullyLoaded = true;
					}
					else // pomocou Finstat.sk
					{
						B2B.Finstat.FinstatClient finstat = new B2B.Finstat.FinstatClient();
						B2B.Finstat.DetailResult finstatDetail = finstat.RequestDetail(criteria.NumID);

						this.Name = finstatDetail.Name;
						this.NumID = finstatDetail.Ico;
						this.NumTax = finstatDetail.Dic;
						this.City = finstatDetail.City;
						this.HouseNum = finstatDetail.StreetNumber;
						this.Street = finstatDetail.Street;
						this.District = finstatDetail.District;
						this.Zip = finstatDetail.ZipCode;
						// Finstat supplies a separate IcDPH value, and that value, not the tax
						// number, is passed to verification.
						numVAT = finstatDetail.IcDPH;
						this.NumReg = finstatDetail.RegisterNumberText;
						this.IDLegalForm = Int32.MinValue;
						if(!String.IsNullOrEmpty(finstatDetail.LegalFormCode))
						{
							AvalancheX.Tools.IDialEntry legalForm = AvalancheX.Components.ToolSupport.GetDial("LegalFormX").GetEntry("Code", finstatDetail.LegalFormCode);
							if(legalForm != null)
								this.IDLegalForm = (Int32)legalForm.GetPropertyValue("ID");
						}
						// Joins four parts with single spaces, so empty parts still leave their
						// separators in the text.
						this.LineOfBusiness = String.Concat(finstatDetail.SkNaceCode, " ", finstatDetail.SkNaceText, " ", finstatDetail.SkNaceDivision, " ", finstatDetail.SkNaceGroup);

						this.SuccesfullyLoaded = true;
					}
				}

				// Runs on every non-empty fetch, whether or not a register lookup happened, using
				// either the criteria VAT number or the one replaced above.
				VELVITO.Library.Core.VATNumVerify.Execute(this, numVAT, criteria.NumID);
			}

			// Marks the loaded state as unchanged, so the fetched values do not count as edits.
			this.MarkOld();
		}
		#endregion

		#region Update
		/// <summary>
		/// Nothing is written anywhere; a dirty instance is only marked old so that it no longer
		/// reports changes.
		/// </summary>
		public override void Update()
		{
			if(this.IsDirty)
				this.MarkOld();
		}
		#endregion

		#region DataPortal
		protected override void DataPortalFetch(object criteria)
		{
			this.Fetch((Criteria)criteria);
		}

		#region Criteria

		/// <summary>
		/// Lookup parameters whose setters are private, so the values are fixed once the
		/// constructor has run.
		/// </summary>
		[Serializable()]
		public sealed class Criteria : CriteriaBase<Criteria>
		{
			private static IPropertyInfo<Int32> IDCountryProperty = RegisterProperty<Int32>(p => p.IDCountry);
			public Int32 IDCountry
			{
				get { return ReadProperty(IDCountryProperty); }
				private set { LoadProperty(IDCountryProperty, value); }
			}

			private static IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID);
			public string NumID
			{
				get { return ReadProperty(NumIDProperty); }
				private set { LoadProperty(NumIDProperty, value); }
			}

			private static IPropertyInfo<string> NumVATProperty = RegisterProperty<string>(p => p.NumVAT);
			public string NumVAT
			{
				get { return ReadProperty(NumVATProperty); }
				private set { LoadProperty(NumVATProperty, value); }
			}

			private static IPropertyInfo<bool> FetchEmptyProperty = RegisterProperty<bool>(p => p.FetchEmpty);
			public bool FetchEmpty
			{
				get { return ReadProperty(FetchEmptyProperty); }
				private set { LoadProperty(FetchEmptyProperty, value); }
			}


			public Criteria(Int32 idCountry, string numID, string numVAT, bool fetchEmpty)
			{
				this.IDCountry = idCountry;
				this.NumID = numID;
				this.NumVAT = numVAT;
				this.FetchEmpty = fetchEmpty;
			}
			public Criteria(Int32 idCountry, string numID, string numVAT) : this(idCountry, numID, numVAT, false) { }

			/// <summary>
			/// Uses empty NumID and NumVAT; Empty pairs this constructor with fetchEmpty true, so
			/// those values are never looked up.
			/// </summary>
			public Criteria(Int32 idCountry, bool fetchEmpty) : this(idCountry, String.Empty, String.Empty, fetchEmpty) { }

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		}
		#endregion
		#endregion
	}
}
