/*
 * Holds the optional GPWebPay credentials of one payment service: merchant number, acquirer and
 * certificate thumbprint, keyed by the parent's ID. The parent creates, fetches and saves it
 * through the internal New, Get and Update methods, and may reassign its ID after the parent's
 * first save. Validation treats the three fields as a group: all empty is valid, but once any one
 * is filled, every one is required.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Validation;
using AvalancheX.Data;

namespace VELVITO.Library.Payment
{
	[Serializable]
	public sealed class PaymentServiceAuthGPWebPay : BusinessBase<PaymentServiceAuthGPWebPay>
	{
		#region Properties

		private static readonly IPropertyInfo<int> IDPaymentServiceProperty = RegisterProperty<int>(p => p.IDPaymentService, new PropertyMetadata.Fetch(false));
		public int IDPaymentService
		{
			get { return ReadProperty(IDPaymentServiceProperty); }
			// Internal so PaymentService.Update can pass down the ID it holds after saving itself
			// for the first time.
			internal set { LoadProperty(IDPaymentServiceProperty, value); }
		}

		private static readonly IPropertyInfo<String> MerchantNumberProperty = RegisterProperty<String>(p => p.MerchantNumber, BRATEREX.Library.Properties.Resources.PaymentServiceAuthGPWebPay_MerchantNumber);
		public String MerchantNumber
		{
			get { return ReadProperty(MerchantNumberProperty); }
			set { SetProperty(MerchantNumberProperty, value); }
		}

		private static readonly IPropertyInfo<String> AcquirerProperty = RegisterProperty<String>(p => p.Acquirer, BRATEREX.Library.Properties.Resources.PaymentServiceAuthGPWebPay_Acquirer);
		public String Acquirer
		{
			get { return ReadProperty(AcquirerProperty); }
			set { SetProperty(AcquirerProperty, value); }
		}

		private static readonly IPropertyInfo<String> CertificateThumbprintProperty = RegisterProperty<String>(p => p.CertificateThumbprint, BRATEREX.Library.Properties.Resources.PaymentServiceAuthGPWebPay_CertificateThumbprint);
		public String CertificateThumbprint
		{
			get { return ReadProperty(CertificateThumbprintProperty); }
			set { SetProperty(CertificateThumbprintProperty, value); }
		}

		/// <summary>
		/// True when at least one credential field is non-empty; ValueRequiredIfApplied reads it to
		/// decide whether the required check applies.
		/// </summary>
		private bool IsApplied
		{
			get { return !String.IsNullOrEmpty(MerchantNumber) || !String.IsNullOrEmpty(Acquirer) || !String.IsNullOrEmpty(CertificateThumbprint); }
		}

		#endregion

		#region Business Rules

		/// <summary>
		/// Each field gets the conditional required rule and a 50-character limit. The dependency
		/// pairs cover every combination of the three fields, so editing one field can re-run the
		/// rules on the others, whose result depends on it.
		/// </summary>
		protected override void AddBusinessRules()
		{
			ValidationRules.AddRule(ValueRequiredIfApplied<String>, new RuleArgs(MerchantNumberProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(MerchantNumberProperty, 50), 1);

			ValidationRules.AddRule(ValueRequiredIfApplied<String>, new RuleArgs(AcquirerProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(AcquirerProperty, 50), 1);

			ValidationRules.AddRule(ValueRequiredIfApplied<String>, new RuleArgs(CertificateThumbprintProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CertificateThumbprintProperty, 50), 1);

			ValidationRules.AddDependentProperty(MerchantNumberProperty, AcquirerProperty, true);
			ValidationRules.AddDependentProperty(MerchantNumberProperty, CertificateThumbprintProperty, true);
			ValidationRules.AddDependentProperty(AcquirerProperty, CertificateThumbprintProperty, true);
		}

		/// <summary>
		/// Example: with MerchantNumber set and the other two empty, IsApplied is true, so Acquirer
		/// and CertificateThumbprint fail the required check. Clearing MerchantNumber again makes
		/// all three pass.
		/// </summary>
		private static RuleResult ValueRequiredIfApplied<T>(object target, RuleArgs e) where T : IComparable
		{
			if (!((PaymentServiceAuthGPWebPay) target).IsApplied)
				return RuleResult.Success;

			return CommonRules.ValueRequired<T>(target, e);
		}

		#endregion

		#region Factory Methods

		internal static PaymentServiceAuthGPWebPay New(int idPaymentService)
		{
			var paymentServiceAuthGPWebPay = new PaymentServiceAuthGPWebPay();
			paymentServiceAuthGPWebPay.Create(new Criteria(idPaymentService));
			return paymentServiceAuthGPWebPay;
		}

		internal static PaymentServiceAuthGPWebPay Get(int idPaymentService)
		{
			var paymentServiceAuthGPWebPay = new PaymentServiceAuthGPWebPay();
			paymentServiceAuthGPWebPay.Fetch(new Criteria(idPaymentService));
			return paymentServiceAuthGPWebPay;
		}

        #endregion

        #region Construction

        private PaymentServiceAuthGPWebPay() { }

		#endregion

		#region Serialization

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

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

			#endregion
		}

		private PaymentServiceAuthGPWebPay(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        /// <summary>
        /// MarkClean leaves a freshly created object not dirty, so Update returns early until a
        /// field is edited, and an untouched credential set is never written.
        /// </summary>
        private void Create(Criteria criteria)
		{
			LoadProperty(IDPaymentServiceProperty, criteria.IDPaymentService);

			MarkClean();
		}

		/// <summary>
		/// The ID is loaded before the lookup, so it is set even when TryFetch finds no row. In
		/// that case MarkOld is skipped and the object keeps the state it was constructed with.
		/// </summary>
		private void Fetch(Criteria criteria)
		{
			LoadProperty(IDPaymentServiceProperty, criteria.IDPaymentService);
			if (TryFetch("pPaymentServiceAuthGPWebPay_S", criteria))
				MarkOld();
		}

		/// <summary>
		/// The procedure is called only when this object's own fields changed; MarkOld then records
		/// the saved state.
		/// </summary>
		internal void Update()
		{
			if (!IsDirty)
				return;

			if (IsSelfDirty)
				Update("pPaymentServiceAuthGPWebPay_IUD", forceUpdate: true);

			MarkOld();
		}

		#endregion
	}
}
