/*
 * Read-only record of one project customer's name, state, identification and tax numbers, address
 * and contact details, keyed by project and customer IDs. The public Get and GetAsync wrap the IDs
 * in a private Criteria and load the record. When already on the server, Get creates the instance
 * and calls the private Fetch directly; otherwise it goes through DataPortal. The private Fetch
 * runs the pProjectCustomerInfo_S procedure with the criteria and then calls MarkOld.
 * DataPortalFetch routes the framework's fetch hook to that same private Fetch, so both paths load
 * the same way.
 */
using System;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common {
	[Serializable]
	public sealed class ProjectCustomerInfo : BusinessBase<ProjectCustomerInfo>
	{
		#region Business Methods

		/// <summary>
		/// Each public property has a getter only. Callers cannot assign values; the properties are
		/// populated through the fetch path.
		/// </summary>
		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty<int>(IDCustomerProperty); }
		}

		private static readonly IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
		public string Name
		{
			get { return ReadProperty<string>(NameProperty); }
		}

		private static readonly IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
		public int IDState
		{
			get { return ReadProperty<int>(IDStateProperty); }
		}

		private static readonly IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => p.FirstName);
		public string FirstName
		{
			get { return ReadProperty<string>(FirstNameProperty); }
		}

		private static readonly IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => p.LastName);
		public string LastName
		{
			get { return ReadProperty<string>(LastNameProperty); }
		}

		private static readonly IPropertyInfo<string> CompanyNameProperty = RegisterProperty<string>(p => p.CompanyName);
		public string CompanyName
		{
			get { return ReadProperty<string>(CompanyNameProperty); }
		}

		private static readonly IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID);
		public string NumID
		{
			get { return ReadProperty<string>(NumIDProperty); }
		}

		private static readonly IPropertyInfo<string> NumTaxProperty = RegisterProperty<string>(p => p.NumTax);
		public string NumTax
		{
			get { return ReadProperty<string>(NumTaxProperty); }
		}

		private static readonly IPropertyInfo<string> NumVATProperty = RegisterProperty<string>(p => p.NumVAT);
		public string NumVAT
		{
			get { return ReadProperty<string>(NumVATProperty); }
		}

		private static readonly IPropertyInfo<string> StreetProperty = RegisterProperty<string>(p => p.Street);
		public string Street
		{
			get { return ReadProperty<string>(StreetProperty); }
		}

		private static readonly IPropertyInfo<string> CityProperty = RegisterProperty<string>(p => p.City);
		public string City
		{
			get { return ReadProperty<string>(CityProperty); }
		}

		private static readonly IPropertyInfo<string> ZIPProperty = RegisterProperty<string>(p => p.ZIP);
		public string ZIP
		{
			get { return ReadProperty<string>(ZIPProperty); }
		}

		private static readonly IPropertyInfo<string> CountryCodeProperty = RegisterProperty<string>(p => p.CountryCode);
		public string CountryCode
		{
			get { return ReadProperty<string>(CountryCodeProperty); }
		}

		private static readonly IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email);
		public string Email
		{
			get { return ReadProperty<string>(EmailProperty); }
		}

		private static readonly IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone);
		public string Phone
		{
			get { return ReadProperty<string>(PhoneProperty); }
		}

		#endregion // Business Methods

		#region Factory Methods

		/// <summary>
		/// Public entry point for synchronous loads; it hides the Criteria type from callers.
		/// </summary>
		public static ProjectCustomerInfo Get(int idProject, int idCustomer)
        {
			return Get(new Criteria(idProject, idCustomer));
        }

		private static ProjectCustomerInfo Get(Criteria criteria)
		{
			// On the server, no portal round trip is made; the new instance is loaded in place and
			// returned.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var instance = new ProjectCustomerInfo();
				instance.Fetch(criteria);
				return instance;
			}

			return DataPortal.Fetch<ProjectCustomerInfo>(criteria);
		}

		/// <summary>
		/// Always goes through DataPortal.FetchAsync, with no server check like the synchronous Get
		/// has.
		/// </summary>
		public static Task<ProjectCustomerInfo> GetAsync(int idProject, int idCustomer)
		{
			return DataPortal.FetchAsync<ProjectCustomerInfo>(new Criteria(idProject, idCustomer));
		}

		/// <summary>
		/// The private constructor forces creation through Get, GetAsync or the data portal.
		/// </summary>
		private ProjectCustomerInfo() {}

		#endregion // Factory Methods

		#region Data Access Methods

		/// <summary>
		/// Lets the serializable object be rebuilt from serialized data by passing info and context
		/// to the base class.
		/// </summary>
		private ProjectCustomerInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		private void Fetch(Criteria criteria)
		{
			Fetch("pProjectCustomerInfo_S", criteria);
			// MarkOld runs after the load, so it is skipped if the procedure call throws.
			MarkOld();
		}

		/// <summary>
		/// The cast expects a Criteria instance; any other criteria type throws
		/// InvalidCastException.
		/// </summary>
		protected override void DataPortalFetch(object criteria) => Fetch((Criteria)criteria);

		#endregion // Data Access Methods

		#region "Criteria"

		/// <summary>
		/// Nested serializable key holding the project and customer IDs. Its properties are set
		/// once in the constructor through private setters.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
			public int IDProject
			{
				get { return ReadProperty<int>(IDProjectProperty); }
				private set { LoadProperty<int>(IDProjectProperty, value); }
			}

			private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
			public int IDCustomer
			{
				get { return ReadProperty<int>(IDCustomerProperty); }
				private set { LoadProperty<int>(IDCustomerProperty, value); }
			}

			/// <summary>
			/// Both IDs are required; no other constructor accepts partial keys.
			/// </summary>
			public Criteria(int idProject, int idCustomer)
			{
				IDProject = idProject;
				IDCustomer = idCustomer;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		}

		#endregion // "Criteria"
	}
}
