/*
 * Represents one payment service record (code, name, country, notify URL) and owns three children:
 * PayU credentials, GPWebPay credentials and the method collection for its country. Factory
 * methods build the object in place when already on the server, or go through DataPortal, which
 * calls back into DataPortalCreate or DataPortalFetch. A new object and its children share a
 * temporary negative ID until the first save. Saving writes the parent first, passes its ID down,
 * then saves the children inside one transaction, and afterwards evicts two cached dials.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using AvalancheX.Services;
using AvalancheX.Caching;
using AvalancheX.Data;

namespace VELVITO.Library.Payment
{
	[Serializable]
	public sealed class PaymentService : BusinessBase<PaymentService>
	{
		#region Properties

		/// <summary>
		/// Shared by every instance in the process and only decremented, so successive Create calls
		/// hand out -1, -2, -3 and so on.
		/// </summary>
		private static int _lastNewIDPaymentService;

		private static readonly IPropertyInfo<int> IDPaymentServiceProperty = RegisterProperty<int>(p => p.IDPaymentService, new PropertyMetadata.Key());
		/// <summary>
		/// Has no setter, so callers cannot change it; Create gives it its temporary negative
		/// value.
		/// </summary>
		public int IDPaymentService
		{
			get { return ReadProperty(IDPaymentServiceProperty); }
		}

		private static readonly IPropertyInfo<String> CodeProperty = RegisterProperty<String>(p => p.Code, BRATEREX.Library.Properties.Resources.PaymentService_Code);
		public String Code
		{
			get { return ReadProperty(CodeProperty); }
			set { SetProperty(CodeProperty, value); }
		}

		private static readonly IPropertyInfo<String> NameProperty = RegisterProperty<String>(p => p.Name, BRATEREX.Library.Properties.Resources.PaymentService_Name);
		public String Name
		{
			get { return ReadProperty(NameProperty); }
			set { SetProperty(NameProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry, BRATEREX.Library.Properties.Resources.PaymentService_IDCountry);
		public int IDCountry
		{
			get { return ReadProperty(IDCountryProperty); }
			// Routing the change through OnIDCountryChanged keeps the method collection, which is
			// fetched per country, matched to the new country.
			set { SetProperty(IDCountryProperty, value, OnIDCountryChanged); }
		}

		private static readonly IPropertyInfo<String> NotifyUrlProperty = RegisterProperty<String>(p => p.NotifyUrl, BRATEREX.Library.Properties.Resources.PaymentService_NotifyUrl);
		public String NotifyUrl
		{
			get { return ReadProperty(NotifyUrlProperty); }
			set { SetProperty(NotifyUrlProperty, value); }
		}

		private static readonly IPropertyInfo<PaymentServiceAuthPayU> PaymentServiceAuthPayUProperty = RegisterProperty<PaymentServiceAuthPayU>(p => p.PaymentServiceAuthPayU);
		public PaymentServiceAuthPayU PaymentServiceAuthPayU
		{
			get { return ReadProperty(PaymentServiceAuthPayUProperty); }
		}

		private static readonly IPropertyInfo<PaymentServiceAuthGPWebPay> PaymentServiceAuthGPWebPayProperty = RegisterProperty<PaymentServiceAuthGPWebPay>(p => p.PaymentServiceAuthGPWebPay);
		public PaymentServiceAuthGPWebPay PaymentServiceAuthGPWebPay
		{
			get { return ReadProperty(PaymentServiceAuthGPWebPayProperty); }
		}

		private static readonly IPropertyInfo<PaymentServiceMethodCollection> PaymentServiceMethodCollectionProperty = RegisterProperty<PaymentServiceMethodCollection>(p => p.PaymentServiceMethodCollection);
		public PaymentServiceMethodCollection PaymentServiceMethodCollection
		{
			get { return ReadProperty(PaymentServiceMethodCollectionProperty); }
		}

		/// <summary>
		/// Int32.MinValue gets an empty collection at once, plus a manual change notification. Any
		/// other value hands an asynchronous fetch, keyed by the new country and this service's ID,
		/// to LoadPropertyAsync, so the setter does not wait for it.
		/// </summary>
		private void OnIDCountryChanged(int oldValue, int newValue)
		{
			if (newValue == Int32.MinValue)
			{
				LoadProperty(PaymentServiceMethodCollectionProperty, Payment.PaymentServiceMethodCollection.Empty());
				OnPropertyChanged(PaymentServiceMethodCollectionProperty);
			}
			else
			{
				LoadPropertyAsync(PaymentServiceMethodCollectionProperty, () => Payment.PaymentServiceMethodCollection.GetAsync(newValue, IDPaymentService));
			}
		}

		#endregion

		#region Business Rules

		/// <summary>
		/// Code (max 50) and Name (max 255) are required, as is IDCountry; NotifyUrl may be empty
		/// but is capped at 2000 characters.
		/// </summary>
		protected override void AddBusinessRules()
		{
			ValidationRules.AddRule(CommonRules.ValueRequired<String>, new RuleArgs(CodeProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CodeProperty, 50), 1);

			ValidationRules.AddRule(CommonRules.ValueRequired<String>, new RuleArgs(NameProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NameProperty, 255), 1);

			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDCountryProperty));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NotifyUrlProperty, 2000), 0);


		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// On the server the object is built and initialised here; elsewhere DataPortal.Create ends
		/// in DataPortalCreate and so in the same Create.
		/// </summary>
		public static PaymentService New()
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				PaymentService paymentService = new PaymentService();
				paymentService.Create();
				return paymentService;
			}

			return DataPortal.Create<PaymentService>();
		}

		public static Task<PaymentService> NewAsync()
		{
			return DataPortal.CreateAsync<PaymentService>();
		}

		public static void Get(EventHandler<DataPortalResult<PaymentService>> callback, int idPaymentService)
		{
			DataPortal.BeginFetch<PaymentService>(new Criteria(idPaymentService), callback);
		}

		public static PaymentService Get(int idPaymentService)
		{
			return Get(new Criteria(idPaymentService));
		}

		/// <summary>
		/// Same server shortcut as New: on the server Fetch runs in place; otherwise
		/// DataPortal.Fetch carries the criteria to DataPortalFetch.
		/// </summary>
		private static PaymentService Get(Criteria key)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				PaymentService paymentService = new PaymentService();
				paymentService.Fetch(key);
				return paymentService;
			}

			return DataPortal.Fetch<PaymentService>(key);
		}

		public static Task<PaymentService> GetAsync(int idPaymentService)
		{
			return DataPortal.FetchAsync<PaymentService>(new Criteria(idPaymentService));
		}

        #endregion

        #region Construction

        private PaymentService() { }

		#endregion

		#region Serialization

		/// <summary>
		/// Carries only the payment service ID into the fetch.
		/// </summary>
		[Serializable]
		public sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Properties

			private static readonly IPropertyInfo<int> IDPaymentServiceProperty = RegisterProperty<int>(p => p.IDPaymentService);
			public int IDPaymentService
			{
				get { return ReadProperty(IDPaymentServiceProperty); }
				private set { LoadProperty(IDPaymentServiceProperty, value); }
			}

			#endregion

			#region Factory Methods

			public Criteria(int idPaymentService)
			{
				IDPaymentService = idPaymentService;
			}

			#endregion

			#region Serialization

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }

			#endregion
		}

		private PaymentService(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        /// <summary>
        /// With the counter at 0, the first call gives ID -1, and both credential children are
        /// created with -1 so they are tied to this object before it is saved. The method
        /// collection starts empty because no country has been set yet. CheckRules runs last, so
        /// the required-field errors show immediately.
        /// </summary>
        private void Create()
		{
			LoadProperty(IDPaymentServiceProperty, --_lastNewIDPaymentService);
			LoadProperty(PaymentServiceAuthPayUProperty, Payment.PaymentServiceAuthPayU.New(IDPaymentService));
			LoadProperty(PaymentServiceAuthGPWebPayProperty, Payment.PaymentServiceAuthGPWebPay.New(IDPaymentService));
			LoadProperty(PaymentServiceMethodCollectionProperty, Payment.PaymentServiceMethodCollection.Empty());

			CheckRules();
		}

		/// <summary>
		/// Reads the row by ID together with the current user's IDOwner. The child loads must
		/// follow that call because they use IDPaymentService and IDCountry from the loaded row.
		/// </summary>
		private void Fetch(Criteria criteria)
		{
			Fetch("pPaymentService_S", new DataMap(2) {
				{ "IDPaymentService", criteria.IDPaymentService },
				{ "IDOwner", ApplicationContext.User.Identity.IDOwner },
			});
			LoadProperty(PaymentServiceAuthPayUProperty, Payment.PaymentServiceAuthPayU.Get(IDPaymentService));
			LoadProperty(PaymentServiceAuthGPWebPayProperty, Payment.PaymentServiceAuthGPWebPay.Get(IDPaymentService));
			LoadProperty(PaymentServiceMethodCollectionProperty, Payment.PaymentServiceMethodCollection.Get(IDCountry, IDPaymentService));

			MarkOld();
		}

		/// <summary>
		/// Returns at once when neither this object nor its children changed. Own fields are
		/// written first so that a new object can copy the ID it holds after that call to all three
		/// children. Otherwise the children would save with the negative temporary ID from Create.
		/// Children are saved even when only they changed.
		/// </summary>
		internal void Update()
		{
			if (!IsDirty)
				return;

			if (IsSelfDirty)
			{
				Update("pPaymentService_IU", new DataMap(1) {
					{ "IDOwner", ApplicationContext.User.Identity.IDOwner },
				}, forceUpdate: true);

				if (IsNew)
				{
					PaymentServiceAuthPayU.IDPaymentService =
					PaymentServiceAuthGPWebPay.IDPaymentService =
					PaymentServiceMethodCollection.IDPaymentService = IDPaymentService;
				}
			}

			PaymentServiceAuthPayU.Update();
			PaymentServiceAuthGPWebPay.Update();
			PaymentServiceMethodCollection.Update();
			MarkOld();
		}

		protected override void DataPortalCreate(object criteria)
		{
			Create();
		}

		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria) criteria);
		}

		/// <summary>
		/// Complete is reached only if Update returns without throwing, so a failure in any child
		/// leaves the whole save uncommitted. The dials are dropped after the transaction block, so
		/// a failed save leaves them cached.
		/// </summary>
		protected override void DataPortalUpdate()
		{
			using (var transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				transactionScope.Complete();
			}

			DialCache.RemoveDial("PaymentServiceDialX");
			DialCache.RemoveDial("PaymentServiceAuthPayUDialX");
		}

		#endregion
	}
}
