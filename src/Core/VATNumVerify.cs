/*
 * Checks a VAT number against an external VAT service and copies the outcome into contact objects.
 * The public Execute overloads build a command for a country ID and a number, then run DoExecute
 * either in place on the client or through the data portal. DoExecute reads the country code from
 * the CountryX dial and calls the service. It fills IsVerified, IsUnreliable and Result, plus Name
 * and Address outside country 53. The ContactVATNumCountry overload copies these results onto the
 * contact, and the ContactCompanyARES overload also parses the name and address into company
 * fields.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Resources;
using AvalancheX.Transport.Client;
using System.Linq;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using System.Runtime.Serialization;
using VECTON.Library.Properties;
using System.ComponentModel.DataAnnotations;
using AvalancheX.Tools;

namespace VELVITO.Library.Core
{
	/// <summary>CommandBase VATNumVerify</summary>
	[Serializable]
	public sealed class VATNumVerify : CommandBase<VATNumVerify>

	{
		#region [Results]
		/// <summary>
		/// These values are compared with the Result string returned by the VAT service. The two
		/// country branches interpret them differently.
		/// </summary>
		private static string CONST_NENALEZEN = "NENALEZEN";
		private static string CONST_NE = "NE";
		private static string CONST_ANO = "ANO";

		#endregion

		#region [Properties]
		private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
		public int IDCountry
		{
			get { return ReadProperty(IDCountryProperty); }
			private set { LoadProperty(IDCountryProperty, value); }
		}

		private static readonly IPropertyInfo<string> NumVATProperty = RegisterProperty<string>(p => p.NumVAT);
		public string NumVAT
		{
			get { return ReadProperty(NumVATProperty); }
			private set { LoadProperty(NumVATProperty, value); }
		}

		/// <summary>
		/// IsVerified stays null when the service call throws, because DoExecute swallows the
		/// exception. The contact-level Execute uses that null to raise an error.
		/// </summary>
		private static readonly IPropertyInfo<bool?> IsVerifiedProperty = RegisterProperty<bool?>(p => p.IsVerified);
		public bool? IsVerified
		{
			get { return ReadProperty(IsVerifiedProperty); }
			private set { LoadProperty(IsVerifiedProperty, value); }
		}

		private static readonly IPropertyInfo<bool?> IsUnreliableProperty = RegisterProperty<bool?>(p => p.IsUnreliable);
		public bool? IsUnreliable
		{
			get { return ReadProperty(IsUnreliableProperty); }
			private set { LoadProperty(IsUnreliableProperty, value); }
		}

		private static readonly IPropertyInfo<string> ResultProperty = RegisterProperty<string>(p => p.Result);
		public string Result
		{
			get { return ReadProperty(ResultProperty); }
			private set { LoadProperty(ResultProperty, value); }
		}

		private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
		public string Name
		{
			get { return ReadProperty(NameProperty); }
			private set { LoadProperty(NameProperty, value); }
		}

		private static readonly IPropertyInfo<string> AddressProperty = RegisterProperty<string>(p => p.Address);
		public string Address
		{
			get { return ReadProperty(AddressProperty); }
			private set { LoadProperty(AddressProperty, value); }
		}

		#endregion

		#region [Actions]

		/// <summary>
		/// An empty number returns at once and leaves vatNumData untouched. The reset of IDUser and
		/// Note and the SaveToHistory flag happen only after a check that did not throw.
		/// </summary>
		public static void Execute(ContactVATNumCountry vatNumData, bool saveToHistory)
		{
			var vatNum = vatNumData.VATNum;
			if (string.IsNullOrEmpty(vatNum)) return;

			Execute(vatNumData, vatNum);

			vatNumData.IDUser = int.MinValue;
			vatNumData.Note = string.Empty;
			vatNumData.SaveToHistory = saveToHistory;
		}

		private static VATNumVerify Execute(ContactVATNumCountry vatNumData, string numVAT)
		{
			var vatData = Execute(vatNumData.IDCountry, numVAT);
			if (vatData.IsVerified.HasValue)
			{
				// NumVAT already carries the country prefix at this point, so the stored VATNum is
				// the prefixed form. VATNumVerified gets that number only when the check passed,
				// and is empty otherwise.
				vatNumData.VATNum = vatData.NumVAT;
				vatNumData.IsVerified = vatData.IsVerified.Value;
				vatNumData.VATNumVerified = vatNumData.IsVerified ? vatNumData.VATNum : string.Empty;
				vatNumData.Result = vatData.Result;
				if (vatData.IsUnreliable.HasValue)
				{
					vatNumData.IsUnreliable = vatData.IsUnreliable.Value;
				}

				vatNumData.LastCheckTime = DateTimeSupport.CESTNow;
			}
			else
			{
				throw new AvalancheException(VECTON.Library.Properties.Resources.VATNumVerify_Error, ExceptionReportMode.DisplayToUser);
			}

			return vatData;
		}

		public static void Execute(ContactCompanyARES contactCompany, string numVAT, string numID)
		{
			if (string.IsNullOrEmpty(numVAT)) return;

			var vatNumData = contactCompany.VATNumData;
			var vatData = Execute(vatNumData, numVAT);
			contactCompany.NumVATSK = vatNumData.VATNumVerified;
			// IsVerified.Value cannot be null here, because the call above throws in that case.
			// Company fields are filled only when the number is verified and the company is not
			// already marked as loaded.
			if (vatData.IsVerified.Value && !contactCompany.SuccesfullyLoaded)
			{
				contactCompany.Name = vatData.Name;
				contactCompany.NumID = numID;
				if (!string.IsNullOrEmpty(vatData.Address))
				{
					// The address is split on each CR and each LF separately. Only an address that
					// yields exactly three pieces is parsed: the first piece is the street line,
					// the second the ZIP and city.
					var addrEntry = vatData.Address.Split('\r', '\n');
					if (addrEntry.Length == 3)
					{
						// A street line such as "Main 5" splits into Street "Main" and HouseNum
						// "5". A line with more words is kept whole as Street.
						var streetNum = addrEntry[0].Split(' ');
						if (streetNum.Length == 2)
						{
							contactCompany.Street = streetNum[0].Trim();
							contactCompany.HouseNum = streetNum[1].Trim();
						}
						else
						{
							contactCompany.Street = addrEntry[0].Trim();
						}
						// The first five characters become Zip and the text from the seventh
						// character becomes City, so "12345 Town" gives Zip "12345" and City
						// "Town".
						contactCompany.Zip = addrEntry[1].Substring(0, 5).Trim();
						contactCompany.City = addrEntry[1].Substring(6).Trim();
					}
				}

				contactCompany.SuccesfullyLoaded = true;
			}
		}

		/// <summary>
		/// The data portal returns the executed command, and that returned instance is the one
		/// whose properties hold the results.
		/// </summary>
		public static VATNumVerify Execute(int idCountry, string numVAT)
		{
			var cmd = new VATNumVerify(idCountry, numVAT);
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				cmd.DoExecute();
			}
			else
			{
				cmd = DataPortal.Execute<VATNumVerify>(cmd);
			}
			return cmd;
		}

		#endregion

		#region [Constructor]

		private VATNumVerify(int idCountry, string numVAT)
		{
			this.IDCountry = idCountry;
			this.NumVAT = numVAT;
		}

		#endregion

		#region [Serialization]

		/// <summary>
		/// Initializes a new instance of the <see cref="VATNumVerify"/> class, initializing it from serialized data.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> object that contains the data.</param>
		/// <param name="context">The source for this deserialization.</param>
		private VATNumVerify(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			/* Prevence proti primemu vytvareni instanci tridy 'VATNumVerify' */
		}

		#endregion

		#region [Data portal methods]

		private void DoExecute()
		{
			var pickEntry = ToolSupport.GetDial("CountryX").GetEntry("ID", this.IDCountry);
			var countryCode = pickEntry.Code;
			var vatClient = new VECTON.Library.B2B.VATNum.VATNumClient();
			if (this.IDCountry == 53/*Česka repubica*/)
			{
				try
				{
					var vatData = vatClient.Get(NumVAT, countryCode);
					// For country 53, any Result other than CONST_NENALEZEN counts as verified,
					// and a Result equal to CONST_ANO marks the number as unreliable.
					this.IsVerified = vatData.Result != CONST_NENALEZEN;
					this.Result = vatData.Result;
					this.IsUnreliable = vatData.Result == CONST_ANO;
				}
				catch (Exception)
				{
					//Ignore
				}
			}
			else
			{
				// The number is sent without its country prefix: with code "SK", "SK1234" becomes
				// "1234".
				if (this.NumVAT.StartsWith(countryCode))
				{
					this.NumVAT = this.NumVAT.Replace(countryCode, "");
				}

				try
				{
					var vatData = vatClient.Get(this.NumVAT, countryCode);
					// In this branch a number is verified only when Result equals CONST_NE. Only
					// then are Name and Address kept, and otherwise Result is forced to
					// CONST_NENALEZEN.
					var retVatVerified = vatData.Result == CONST_NE;
					this.IsVerified = retVatVerified;
					this.IsUnreliable = false;
					if (retVatVerified)
					{
						this.Result = vatData.Result;
						this.Address = vatData.Address;
						this.Name = vatData.Name;
					}
					else
					{
						this.Result = CONST_NENALEZEN;
					}
				}
				catch (Exception)
				{
					//Ignore
				}
			}

			// Both branches end here, so NumVAT always leaves DoExecute with the country prefix,
			// for example "1234" becomes "SK1234".
			if (!this.NumVAT.StartsWith(countryCode))
			{
				this.NumVAT = countryCode + this.NumVAT;
			}
		}

		protected override void DataPortalExecute()
		{
			this.DoExecute();
		}
		#endregion
	}

}
