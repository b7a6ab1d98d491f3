/*
 * Holds a document's commercial conditions (currency, payment and pay type, ordering type,
 * discounts, credit and related ids) as a business object tied to an IDocBiz parent. Instances
 * come from the static Get methods, which load one record through the "pDocBizCond_S" procedure
 * and mark the object new or old from the loaded MarkAsNew value. Saving goes through
 * DataPortalUpdate, which writes with "pDocBizCond_IU" inside a transaction scope. A currency
 * change clears the per-source-currency rate cache, asks the parent to reset its tax currency rate
 * and then runs the overridable FillStats hook.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using AvalancheX.Data;
using AvalancheX.Services;
using static AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Doc
{
	using BRATEREX.Library.Properties;
	using FieldManager = AvalancheX.Business.FieldManager;
	using VELVITO.Library.Tax;
	using AvalancheX.Business;
    using AvalancheX.Components;

	[Serializable]
	public class DocBizCond : BusinessBase<DocBizCond>
	{

		#region Business Properties
		protected static FieldManager.IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
		/// <summary>
		/// Typed view of the base parent; it is null when the parent is not an IDocBiz, and the
		/// currency and payment-type setters dereference it.
		/// </summary>
		public IDocBiz Parent => base.Parent as IDocBiz;
		public int IDDoc
		{
			get { return ReadProperty(IDDocProperty); }
			// Uses LoadProperty rather than SetProperty, unlike the public setters below.
			internal set { LoadProperty(IDDocProperty, value); }
		}

		protected static readonly FieldManager.IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, Resources.DocBizCond_IDCurrency);
		public int IDCurrency
		{
			get { return ReadProperty(IDCurrencyProperty); }
			// The order matters: the rate cache is cleared before the parent reset and FillStats,
			// so later conversions are computed against the new target currency rather than
			// reusing rates built for the old one. Unlike SetIDCurrencyAsync, this setter runs the
			// whole chain even when the value is unchanged.
			set 
			{
				SetProperty(IDCurrencyProperty, value);
				_currencyRateCalcCache?.Clear();
				Parent.ResetIDCurrencyRateTax();
                FillStats();
            }
		}

		/// <summary>
		/// Does nothing when the currency is unchanged; otherwise it follows the same steps as the
		/// IDCurrency setter but awaits the parent's reset.
		/// </summary>
		public async Task SetIDCurrencyAsync(int idCurrency)
		{
			if (idCurrency != IDCurrency)
			{
				SetProperty(IDCurrencyProperty, idCurrency);
				_currencyRateCalcCache?.Clear();
				await Parent.ResetIDCurrencyRateTaxAsync();
                FillStats();
            }
		}

		protected static readonly FieldManager.IPropertyInfo<int> IDPaymentTypeProperty = RegisterProperty<int>(p => p.IDPaymentType, Resources.DocBizCond_IDPaymentType);
		public int IDPaymentType
		{
			get { return ReadProperty(IDPaymentTypeProperty); }
			// Every assignment also notifies the parent through OnIDPaymentTypeChanged.
			set 
			{
				SetProperty(IDPaymentTypeProperty, value);
				Parent.OnIDPaymentTypeChanged();
			}
		}
		/// <summary>
		/// Sets the payment type without the parent notification that the public setter sends.
		/// </summary>
		internal void SetIDPaymentType(int value)
		{
			SetProperty(IDPaymentTypeProperty, value);
		}

		protected static readonly FieldManager.IPropertyInfo<bool> IDPaymentTypeIsReadOnlyProperty = RegisterProperty<bool>(p => p.IDPaymentTypeIsReadOnly, new Insert(false), new Update(false), new TrackStatus(false, false, false));
		public bool IDPaymentTypeIsReadOnly
		{
			get { return ReadProperty(IDPaymentTypeIsReadOnlyProperty); }
			// Raises change notices for IDPaymentType and IDPayType because CanWriteProperty bases
			// the writability of both on this flag.
			set 
			{ 
				SetProperty(IDPaymentTypeIsReadOnlyProperty, value);
				OnPropertyChanged(nameof(IDPaymentType));
				OnPropertyChanged(nameof(IDPayType));
			}
		}

		protected static readonly FieldManager.IPropertyInfo<bool> IDOrderingTypeIsReadOnlyProperty = RegisterProperty<bool>(p => p.IDOrderingTypeIsReadOnly, new Insert(false), new Update(false), new TrackStatus(false, false, true));
		public virtual bool IDOrderingTypeIsReadOnly
		{
			get { return ReadProperty(IDOrderingTypeIsReadOnlyProperty); }
			set 
			{ 
				SetProperty(IDOrderingTypeIsReadOnlyProperty, value);
				OnPropertyChanged(nameof(IDOrderingType));
			}
		}

		public int PaymentDays
		{
			// Finds the entry in the "PaymentTypeX" container whose ID equals IDPaymentType and
			// casts its "Days" value to int.
			get { return (int)GetContainerDial("PaymentTypeX").GetEntry("ID", IDPaymentType).GetPropertyValue("Days"); }
		}

		protected static readonly FieldManager.IPropertyInfo<bool> OneTimeDeliveryProperty = RegisterProperty<bool>(p => p.OneTimeDelivery, Resources.DocBizCond_OneTimeDelivery);
		public bool OneTimeDelivery
		{
			get { return ReadProperty(OneTimeDeliveryProperty); }
			set 
			{ 
				SetProperty(OneTimeDeliveryProperty, value);
			}
		}

		protected static readonly FieldManager.IPropertyInfo<decimal> CreditProperty = RegisterProperty<decimal>(p => p.Credit, Resources.DocBizCond_Credit, new Insert(false), new Update(false));
		public decimal Credit
		{
			get 
			{
				// A stored value of -1 is reported as 0; for example -1 gives 0, while 250.5 gives
				// 250.5.
				var value = ReadProperty(CreditProperty);
				return value == -1 ? 0 : value;
			}
		}

		/// <summary>
		/// Returns 1 in this class; derived classes can override it, and CreditStateRefresh raises
		/// a change notice for it.
		/// </summary>
		public virtual int CreditState => 1;
		public void CreditStateRefresh()
		{
			OnPropertyChanged(nameof(CreditState));
		}

		/// <summary>
		/// Loaded on fetch only, with the same Insert(false) and Update(false) options as Credit
		/// and IDCountry; Fetch and Get read it to choose between MarkNew and MarkOld.
		/// </summary>
		private static readonly FieldManager.IPropertyInfo<bool> MarkAsNewProperty = RegisterProperty<bool>(p => p.MarkAsNew, new Insert(false), new Update(false));

		protected static readonly FieldManager.IPropertyInfo<int> IDPayTypeProperty = RegisterProperty<int>(p => p.IDPayType, Resources.DocBizCond_IDPayType);
		public int IDPayType
		{
			get { return ReadProperty(IDPayTypeProperty); }
			set 
			{ 
				SetProperty(IDPayTypeProperty, value);
			}
		}

		protected static readonly FieldManager.IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry, new Insert(false), new Update(false));
		public int IDCountry
		{
			get { return ReadProperty(IDCountryProperty); }
		}

		protected static readonly FieldManager.IPropertyInfo<int> IDOrderingTypeProperty = RegisterProperty<int>(p => p.IDOrderingType, Resources.DocBizCond_IDOrderingType);
		public int IDOrderingType
		{
			get { return ReadProperty(IDOrderingTypeProperty); }
			set 
			{ 
				SetProperty(IDOrderingTypeProperty, value);
			}
		}

		protected static readonly FieldManager.IPropertyInfo<decimal> DiscountProperty = RegisterProperty<decimal>(p => p.Discount, Resources.PartnerBizCond_Discount, new Insert(false), new Update(false));
		public decimal Discount
		{
			get { return ReadProperty(DiscountProperty); }
			set 
			{ 
				SetProperty(DiscountProperty, value);
			}
		}

		protected static readonly FieldManager.IPropertyInfo<decimal> DiscountPaymentProperty = RegisterProperty<decimal>(p => p.DiscountPayment, Resources.PartnerBizCond_DiscountPayment, new Insert(false), new Update(false));
		public decimal DiscountPayment
		{
			get { return ReadProperty(DiscountPaymentProperty); }
			set 
			{ 
				SetProperty(DiscountPaymentProperty, value);
			}
		}

		protected static readonly FieldManager.IPropertyInfo<int> FlagProperty = RegisterProperty<int>(p => p.Flag, new Insert(false), new Update(false));
		public int Flag
		{
			get { return ReadProperty(FlagProperty); }
			set 
			{
				SetProperty(FlagProperty, value);
			}
		}

		protected static readonly FieldManager.IPropertyInfo<int> IDContactBankAccountProperty = RegisterProperty<int>(p => p.IDContactBankAccount);
		public int IDContactBankAccount
		{
			get { return ReadProperty(IDContactBankAccountProperty); }
			set 
			{
				SetProperty(IDContactBankAccountProperty, value);
			}
		}
		#endregion

		#region Administrative Properties
		protected int _idContact = int.MinValue;
		#endregion

		#region Properties
        public bool MarkAsNew => ReadProperty(MarkAsNewProperty);
        #endregion

        #region Construction (static) + Factory

        public static DocBizCond New()
        {
            return new DocBizCond();
        }

        /// <summary>
        /// Starts an asynchronous fetch and reports the result to the callback. An idDocPredecessor
        /// of int.MinValue is passed on unchanged when no predecessor is given.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<DocBizCond>> callback, int idDoc, int idContact, int idOwner, int idDocPredecessor = int.MinValue)
        {
            DataPortal.BeginFetch<DocBizCond>(new Criteria(idDoc, idContact, idOwner, idDocPredecessor: idDocPredecessor), callback);
        }

        protected DocBizCond()
        { /* Prevent direct creation */ }

        public static DocBizCond Get(int idDoc, int idContact, int idOwner, int idDocPredecessor = int.MinValue)
        {
            return Get(new Criteria(idDoc, idContact, idOwner, idDocPredecessor: idDocPredecessor));
        }

        static DocBizCond Get(Criteria criteria)
        {
            // On the server the object is built and fetched directly; elsewhere the fetch goes
            // through the data portal. Both branches then call MarkNew when the loaded MarkAsNew
            // flag is set.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var domainInstance = new DocBizCond();
                domainInstance.Fetch(criteria);
				if (domainInstance.MarkAsNew)
                { domainInstance.MarkNew(); }
				return domainInstance;
            }
            else
            {
                var result = DataPortal.Fetch<DocBizCond>(criteria);
				if (result.MarkAsNew)
				{ result.MarkNew(); }
                return result;
            }
        }
        #endregion

		protected override void OnPropertyChanged(string propertyName)
		{
		}

		#region Business Rules
		protected override void AddBusinessRules()
		{
			// These rules are evaluated by the CheckRules call in Fetch, right after the values
			// are loaded.
			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDDocProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDCurrencyProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDPaymentTypeProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDPayTypeProperty));
		}

        /// <summary>
        /// The two read-only flags are always writable. IDPaymentType and IDPayType share a single
        /// flag, so setting IDPaymentTypeIsReadOnly to true makes both report false. Any other name
        /// falls through to the base rule.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
			if (propertyName.Equals(nameof(IDPaymentTypeIsReadOnly)))
				return true;
			if (propertyName.Equals(nameof(IDOrderingTypeIsReadOnly)))
				return true;
            if (propertyName.Equals(nameof(IDPaymentType)) || propertyName.Equals(nameof(IDPayType)))
                return !IDPaymentTypeIsReadOnly;
			if (propertyName.Equals(nameof(IDOrderingType)))
                return !IDOrderingTypeIsReadOnly;

            return base.CanWriteProperty(propertyName);
        }
        #endregion

		#region Currency (De)nominator

		/// <summary>
		/// The cache is not serialized, so after deserialization the field is null; this is why the
		/// setters use ?.Clear() and the lazy property below rebuilds the dictionary.
		/// </summary>
		[NonSerialized]
		private Dictionary<int, VELVITO.Library.Tax.CurrencyRateCalc> _currencyRateCalcCache;
		private Dictionary<int, VELVITO.Library.Tax.CurrencyRateCalc> CurrencyRateCalcCache
		{
			get
			{
				if (_currencyRateCalcCache == null)
				{ _currencyRateCalcCache = new Dictionary<int, VELVITO.Library.Tax.CurrencyRateCalc>(); }
				return _currencyRateCalcCache;
			}
		}
		/// <summary>
		/// Converts a value into the document currency. A value already in IDCurrency is returned
		/// as is; for example, with IDCurrency 5 and source 5, 100 stays 100. When the rate lookup
		/// reports any issue, the value is also returned unconverted.
		/// </summary>
		protected decimal CurrencyRateCalc(int idCurrencyFrom, decimal value)
		{
			if (idCurrencyFrom == IDCurrency)
			{ return value; }
			// Rates are cached per source currency and fixed at the time of the first lookup. The
			// cache is cleared when IDCurrency changes through its setters, so entries computed
			// against the old target currency are dropped.
			if (!CurrencyRateCalcCache.TryGetValue(idCurrencyFrom, out var rateCalc))
			{ CurrencyRateCalcCache.Add(idCurrencyFrom, rateCalc = VELVITO.Library.Tax.CurrencyRateCalc.Execute(Parent.IDCurrencyComputeRole, idCurrencyFrom, IDCurrency, DateTimeSupport.CESTNow)); }
			return rateCalc.Issues == VELVITO.Library.Common.Issues.None ? rateCalc.Calculate(value) : value;
		}
		protected async Task<decimal> CurrencyRateCalcAsync(int idCurrencyFrom, decimal value)
		{
			if (idCurrencyFrom == IDCurrency)
			{ return value; }
			if (!CurrencyRateCalcCache.TryGetValue(idCurrencyFrom, out var rateCalc))
			{ CurrencyRateCalcCache[idCurrencyFrom] = rateCalc = await VELVITO.Library.Tax.CurrencyRateCalc.ExecuteAsync(Parent.IDCurrencyComputeRole, idCurrencyFrom, IDCurrency, DateTimeSupport.CESTNow); }
			return rateCalc.Issues == VELVITO.Library.Common.Issues.None ? rateCalc.Calculate(value) : value;
		}
        #endregion

        #region Data Access

		/// <summary>
		/// Empty hook that runs after each currency change; derived classes override it to
		/// recompute their figures.
		/// </summary>
		public virtual void FillStats()
		{ }
		public virtual Task FillStatsAsync()
		{
			return Task.CompletedTask;
		}

        /// <summary>
        /// Carries the document, contact, owner and predecessor ids into the fetch; the setters are
        /// private, so a criteria object is fixed once it has been constructed.
        /// </summary>
        [Serializable]
		protected sealed class Criteria : CriteriaBase<Criteria>
		{
			private static FieldManager.IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
			private static FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
			private static FieldManager.IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
			private static FieldManager.IPropertyInfo<int> IDDocPredecessorProperty = RegisterProperty<int>(p => p.IDDocPredecessor);
			public int IDDocPredecessor
			{
				get { return ReadProperty(IDDocPredecessorProperty); }
				private set { LoadProperty(IDDocPredecessorProperty, value); }
			}
			public int IDOwner
			{
				get { return ReadProperty(IDOwnerProperty); }
				private set { LoadProperty(IDOwnerProperty, value); }
			}
			public int IDContact
			{
				get { return ReadProperty(IDContactProperty); }
				private set { LoadProperty(IDContactProperty, value); }
			}
			public int IDDoc
			{
				get { return ReadProperty(IDDocProperty); }
				private set { LoadProperty(IDDocProperty, value); }
			}
			public Criteria(int idDoc, int idContact, int idOwner, int idDocPredecessor)
			{
				IDDoc = idDoc;
				IDContact = idContact;
				IDOwner = idOwner;
				IDDocPredecessor = idDocPredecessor;

			}
			#region Serialization
            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{ /* used when serializing */ }
            #endregion
		}

        /// <summary>
        /// Lets derived classes build an instance from values already in hand, loading them without
        /// calling the public setters.
        /// </summary>
        protected DocBizCond(int idDoc, int idCurrency, int idPaymentType, bool oneTimeDelivery, decimal credit, int idPayType, int idCountry)
			: this()
		{
			LoadProperty(IDDocProperty, idDoc);
			LoadProperty(IDCurrencyProperty, idCurrency);
			LoadProperty(IDPaymentTypeProperty, idPaymentType);
			LoadProperty(OneTimeDeliveryProperty, oneTimeDelivery);
			LoadProperty(CreditProperty, credit);
			LoadProperty(IDPayTypeProperty, idPayType);
			LoadProperty(IDCountryProperty, idCountry);
		}

        #region Serialization
        protected DocBizCond(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base (info, context)
		{ /* used when serializing */ }
		#endregion

		protected virtual void Fetch(Criteria criteria)
		{
			// Rules are checked only after the load, so any broken rules reflect the fetched
			// values. The new-or-old state is then taken from the loaded MarkAsNew flag.
			base.Fetch("pDocBizCond_S", criteria);
			ValidationRules.CheckRules();
			if (MarkAsNew)
			{ MarkNew(); }
			else
			{ MarkOld(); }
		}

		protected internal virtual void Update()
		{
			// When the object is dirty only through children, the procedure is skipped but the
			// object is still marked old.
			if (!IsDirty)
				return;
			if (IsSelfDirty)
			{ base.Update("pDocBizCond_IU"); }
			MarkOld();
		}

		/// <summary>
		/// Called by DataPortal_Fetch
		/// </summary>
		/// <param name="criteria">Method criteria.</param>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		/// <summary>
		/// Called by DataPortal.Update.
		/// </summary>
		protected override void DataPortalUpdate()
		{
			// Update runs inside the scope; if it throws, Complete is never reached and the scope
			// is disposed without being completed.
			using (var tx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				tx.Complete();
			}
		}
        #endregion
    }
}
