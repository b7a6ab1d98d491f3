/*
 * Holds one price line of a flow: its price type, VAT-inclusive and VAT-exclusive values, list
 * price, and the discount or tax details that go with the price type's role. Value setters round
 * through the price type's rounding rule, and the public setters also tell IDocBizService when a
 * value changed, while the "Internal" setters only store. The parent IFlowBiz supplies the amount
 * used for per-unit values, and the parent IDocBiz decides whether a manual discount needs a note
 * and a reason. Objects come from New, which builds a fresh line with a negative temporary key, or
 * from Get, which loads a DataMap. Update and DeleteSelf write them back through stored
 * procedures.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using BRATEREX.Library.Properties;
using AvalancheX.Services;
using AvalancheX.Validation;
using AvalancheX.Tools;
using VELVITO.Library.Common;
using AvalancheX.Business.ObjectLogging;

namespace VELVITO.Library.Doc
{
	[System.Serializable]
	public sealed class FlowPrice : BusinessBase<FlowPrice>, ILogChange
	{
		#region Static Fields

		/// <summary>
		/// Shared by every instance and only ever decremented in Create, so new lines get temporary
		/// keys -1, -2, -3 and so on that cannot collide with stored positive keys.
		/// </summary>
		private static int _lastNewIDFlowPrice;

		private static IPropertyInfo<int> IDFlowPriceProperty = RegisterProperty<int>(p => p.IDFlowPrice, new PropertyMetadata.Key());
		private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
		private static IPropertyInfo<int> IDFlowPriceTypeProperty = RegisterProperty<int>(p => p.IDFlowPriceType, Resources.FlowPrice_IDFlowPriceType);
		private static IPropertyInfo<int> IDPriceListValueDetailProperty = RegisterProperty<int>(p => p.IDPriceListValueDetail, Resources.FlowPrice_IDPriceListValueDetailProperty);
		/// <summary>
		/// These five are declared without initializers and are registered in the static
		/// constructor below.
		/// </summary>
		private static IPropertyInfo<decimal> ValueInclVATProperty;
		private static IPropertyInfo<decimal> ValueInclVATPerMUProperty;
		private static IPropertyInfo<decimal> ValueExclVATProperty;
		private static IPropertyInfo<decimal> ValueExclVATPerMUProperty;
		private static IPropertyInfo<decimal> ListPriceProperty;
		private static IPropertyInfo<int> IDFlowDiscountTypeProperty = RegisterProperty<int>(p => p.IDFlowDiscountType, Resources.FlowPrice_IDFlowDiscountType);
		private static IPropertyInfo<int> IDDiscountReasonTypeProperty = RegisterProperty<int>(p => p.IDDiscountReasonType, Resources.FlowPrice_IDDiscountReasonType);
		/// <summary>
		/// Marked to take no part in fetch, insert or update; the getter computes the value from
		/// the discount-type dial instead of reading a stored field.
		/// </summary>
		private static IPropertyInfo<string> DiscountTypeNameProperty = RegisterProperty<string>(p => p.DiscountTypeName, Resources.FlowPrice_DiscountTypeName, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		private static IPropertyInfo<decimal> DiscountRateProperty = RegisterProperty<decimal>(p => p.DiscountRate, Resources.FlowPrice_DiscountRate);
		private static IPropertyInfo<string> DiscountNoteProperty = RegisterProperty<string>(p => p.DiscountNote, Resources.FlowPrice_DiscountNote);
		private static IPropertyInfo<int> IDTaxProperty = RegisterProperty<int>(p => p.IDTax, Resources.FlowPrice_IDTax);
		private static IPropertyInfo<int> IDTaxTypeProperty = RegisterProperty<int>(p => p.IDTaxType, Resources.FlowPrice_IDTaxType, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		private static IPropertyInfo<string> TaxNameProperty = RegisterProperty<string>(p => p.TaxName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));

		static FlowPrice()
		{
			ValueInclVATProperty = RegisterProperty<decimal>(p => p.ValueInclVAT, Resources.FlowPrice_ValueInclVAT);
			ValueExclVATProperty = RegisterProperty<decimal>(p => p.ValueExclVAT, Resources.FlowPrice_ValueExclVAT);
			// The per-unit values are registered but never fetched or stored; their getters and
			// setters derive them from the totals and the parent's Amount.
			ValueInclVATPerMUProperty = RegisterProperty<decimal>(p => p.ValueInclVATPerMU, Resources.FlowPrice_ValueInclVATPerMU, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
			ValueExclVATPerMUProperty = RegisterProperty<decimal>(p => p.ValueExclVATPerMU, Resources.FlowPrice_ValueExclVATPerMU, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
			ListPriceProperty = RegisterProperty<decimal>(p => p.ListPrice);
		}

		#endregion

		#region State Fields

		/// <summary>
		/// Cache for FlowPriceCode, rebuilt from the dials whenever it is empty. It is not
		/// serialized, so a deserialized copy rebuilds it on first read.
		/// </summary>
		[NonSerialized] private string _flowPriceCode = string.Empty;

		#endregion

		#region Factory methods

		/// <summary>
		/// Used by Get; Fetch loads the map and marks the object as old, so it starts clean and not
		/// new.
		/// </summary>
		private FlowPrice(DataMap map)
		{
			this.Fetch(map);
		}

		private FlowPrice()
		{ }

		private FlowPrice(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base (info, context)
		{ }

		#endregion
		
		#region Properties

		public int IDFlowPrice
		{
			get { return this.ReadProperty(IDFlowPriceProperty); }
		}

		public int IDFlow
		{
			get { return this.ReadProperty(IDFlowProperty); }
			internal set { this.SetProperty(IDFlowProperty, value); }
		}

		public int IDFlowPriceType
		{
			get { return this.ReadProperty(IDFlowPriceTypeProperty); }
		}

        public int IDPriceListValueDetail
        {
            get { return this.ReadProperty(IDPriceListValueDetailProperty); }
            internal set { this.SetProperty(IDPriceListValueDetailProperty, value); }
        }

		/// <summary>
		/// Stores the rounded value, then notifies the document service only if it differs from the
		/// previous value. The comparison uses the argument before rounding, so setting 10.004 over
		/// a stored 10.00 still notifies even if rounding leaves 10.00.
		/// </summary>
		public decimal ValueInclVAT
		{
			get { return ValueInclVATInternal; }
			set
			{
				decimal oldVal = ValueInclVATInternal;
				ValueInclVATInternal = value;
				
				if(oldVal != value)
					ServiceProvider.GetService<IDocBizService>().FlowPriceValueInclVATChanged(this);
			}
		}

		/// <summary>
		/// Same storage and rounding as ValueInclVAT but with no service notification.
		/// </summary>
		public decimal ValueInclVATInternal
		{
			get { return this.ReadProperty(ValueInclVATProperty); }
			set { this.SetProperty(ValueInclVATProperty, Round(value)); }
		}

		/// <summary>
		/// Per-unit value from the parent's Amount: a total of 30 with Amount 4 reads as 7.5. With
		/// no parent, or an Amount of zero, it reads 0 instead of dividing by zero. The setter
		/// multiplies back, 7.5 * 4 = 30, and goes through ValueInclVAT, so the result is rounded
		/// and can notify.
		/// </summary>
		public decimal ValueInclVATPerMU
		{
			get { return this.Amount == 0M ? 0M : (this.ValueInclVAT / this.Amount); }
			set { this.ValueInclVAT = value * this.Amount; }
		}

		public decimal ValueExclVAT
		{
			get { return ValueExclVATInternal; }
			set
			{
				decimal oldVal = ValueExclVATInternal;
				ValueExclVATInternal = value;
				
				if(oldVal != value)
					ServiceProvider.GetService<IDocBizService>().FlowPriceValueExclVATChanged(this);
			}
		}
		
		public decimal ValueExclVATInternal
		{
			get { return this.ReadProperty(ValueExclVATProperty); }
			set { this.SetProperty(ValueExclVATProperty, Round(value)); }
		}

		/// <summary>
		/// Mirrors ValueInclVATPerMU for the VAT-exclusive total.
		/// </summary>
		public decimal ValueExclVATPerMU
		{
			get { return this.Amount == 0M ? 0M : (this.ValueExclVAT / this.Amount); }
			set { this.ValueExclVAT = value * this.Amount; }
		}

		/// <summary>
		/// The internal setter goes through LoadProperty, while SetListPrice below goes through
		/// SetProperty, so the two paths store the same value by different framework calls.
		/// </summary>
		public decimal ListPrice
		{
			get { return this.ReadProperty(ListPriceProperty); }
			internal set { this.LoadProperty(ListPriceProperty, value); }
		}

		public void SetListPrice(decimal value)
		{
			 this.SetProperty(ListPriceProperty, value);
		}

		public int IDFlowDiscountType
		{
			get { return this.ReadProperty(IDFlowDiscountTypeProperty); }
		}

		public int IDDiscountReasonType
		{
			get { return this.ReadProperty(IDDiscountReasonTypeProperty); }
			set { this.SetProperty(IDDiscountReasonTypeProperty, value); }
		}

		public string DiscountTypeName
		{
			// Empty for non-discount lines; otherwise it looks up the entry for IDFlowDiscountType
			// in the "FlowDiscountTypeX" dial and returns its name.
			get	{ return this.IsDiscount ? ((DialEntry) base.GetContainerDial("FlowDiscountTypeX").GetEntry("ID",this.IDFlowDiscountType)).Name : string.Empty;	}
		}

		/// <summary>
		/// Same notify-on-change pattern as ValueInclVAT, calling FlowPriceDiscountRateChanged, but
		/// no rounding is applied to a rate.
		/// </summary>
		public decimal DiscountRate
		{
			get { return DiscountRateInternal; }
			set
			{
				decimal oldValue = DiscountRateInternal;
				DiscountRateInternal = value;
				
				if(oldValue != value)
					ServiceProvider.GetService<IDocBizService>().FlowPriceDiscountRateChanged(this);
			}
		}

		public decimal DiscountRateInternal
		{
			get { return this.ReadProperty(DiscountRateProperty); }
			set { this.SetProperty(DiscountRateProperty, value); }
		}

		public string DiscountNote
		{
			get { return this.ReadProperty(DiscountNoteProperty); }
			set { this.SetProperty(DiscountNoteProperty, value); }
		}
		
		/// <summary>
		/// int.MinValue is this class's marker for an unset id; the same test appears in IsTax, the
		/// rules and Round.
		/// </summary>
		public bool IsDiscount
		{
			get { return this.IDFlowDiscountType != int.MinValue; }
		}

		/// <summary>
		/// True for every discount type other than Manual, including lines with no discount at all.
		/// </summary>
		public bool IsDiscountReadOnly
		{
			get { return !(this.IDFlowDiscountType == (int) FlowDiscountType.Manual); }
		}

		public int IDTax
		{
			get { return this.ReadProperty(IDTaxProperty); }
			set { this.SetProperty(IDTaxProperty, value); }
		}
		
		public int IDTaxType
		{
			get { return this.ReadProperty(IDTaxTypeProperty); }
			set { this.SetProperty(IDTaxTypeProperty, value); }
		}
		
		public string TaxName
		{
			get { return this.ReadProperty(TaxNameProperty); }
			internal set { this.SetProperty(TaxNameProperty, value); }
		}

		public bool IsTax
		{
			get { return this.IDTax != int.MinValue; }
		}
		
		/// <summary>
		/// Quantity of the owning flow, read from the IFlowBiz parent. It is zero when the object
		/// has no such parent, which makes both per-unit getters return 0.
		/// </summary>
		private decimal Amount
		{
			get 
			{
				IFlowBiz flow;
				if (this.TryGetParent(out flow))
					return flow.Amount;

				return decimal.Zero; 
			}
		}

		/// <summary>
		/// VAT rate of the owning flow, or zero when there is no IFlowBiz parent.
		/// </summary>
		private decimal TaxVATRate
		{
			get
			{
				IFlowBiz flow;
				if (this.TryGetParent(out flow))
					return flow.TaxVATRate;

				return decimal.Zero;
			}
		}

		/// <summary>
		/// The code is the price type's code, followed by the discount-type code for the Discount
		/// role or the tax-type code for the Tax role. For example, type code "D" with discount
		/// code "M" gives "DM".
		/// </summary>
		public string FlowPriceCode
		{
			get
			{
				if (string.IsNullOrEmpty(_flowPriceCode))
				{
					FlowPriceType flowPriceType = (FlowPriceType) base.GetContainerDial("FlowPriceTypeX").GetEntry("ID", this.IDFlowPriceType);
					this._flowPriceCode = flowPriceType.Code;
					if (flowPriceType.IDPriceRole == (int) PriceRole.Discount)
						this._flowPriceCode += base.GetContainerDial("FlowDiscountTypeX").GetEntry("ID", this.IDFlowDiscountType).Code;
					else if(flowPriceType.IDPriceRole == (int) PriceRole.Tax)
						this._flowPriceCode += base.GetContainerDial("TaxTypeX").GetEntry("ID", this.IDTaxType).Code;
				}

				return this._flowPriceCode;
			}
			// Walks the price types in dial order and takes the first whose code equals the value,
			// or, for Discount and Tax roles, is a prefix of it. If nothing matches, nothing is
			// loaded. A null value throws on value.Equals.
			set
			{
				foreach (FlowPriceType flowPriceType in (FlowPriceTypeCollection) base.GetContainerDial("FlowPriceTypeX"))
				{
					if (value.Equals(flowPriceType.Code) ||
						(flowPriceType.IDPriceRole == (int) PriceRole.Discount && value.StartsWith(flowPriceType.Code)) ||
						(flowPriceType.IDPriceRole == (int) PriceRole.Tax && value.StartsWith(flowPriceType.Code)))
					{
						// Uses LoadProperty, so the type ids change without service notification.
						// The remaining code is the value with the type code removed by Replace,
						// so "DM" with type "D" looks up discount code "M".
						this.LoadProperty(IDFlowPriceTypeProperty, flowPriceType.ID);
						if (flowPriceType.IDPriceRole == (int) PriceRole.Discount)
							this.LoadProperty(IDFlowDiscountTypeProperty, ((DialEntry)base.GetContainerDial("FlowDiscountTypeX").GetEntry("Code", value.Replace(flowPriceType.Code, string.Empty))).ID);
						else if (flowPriceType.IDPriceRole == (int) PriceRole.Tax)
							this.LoadProperty(IDTaxTypeProperty, ((DialEntry)base.GetContainerDial("TaxTypeX").GetEntry("Code", value.Replace(flowPriceType.Code, string.Empty))).ID);
						break;
					}
				}
			}
		}

		public LogType LogType
		{
			get { return LogType.FlowPrice; }
		}

		#endregion

		#region Functions


		/// <summary>
		/// Looks up the price type's inclusive-VAT rounding role and leaves the price untouched
		/// when that role is unset. With a currency, it rounds through PriceRoundDial.Round for
		/// that currency and role. Without one, it rounds to 0.01 only when GetRule finds a rule
		/// for the price, and otherwise returns it as given. It reads IDFlowPriceType, so the type
		/// must already be loaded.
		/// </summary>
		private decimal Round(decimal price, int idCurrency = int.MinValue)
		{
			FlowPriceType entry = (FlowPriceType)base.GetContainerDial("FlowPriceTypeX").GetEntry("ID", this.IDFlowPriceType);
			if (entry.IDPriceRoundRoleInclVAT != int.MinValue)
			{
				if (idCurrency != int.MinValue)
				{
					price = PriceRoundDial.Round(idCurrency, entry.IDPriceRoundRoleInclVAT, price);
				}
				else
				{
					price = (PriceRoundDial.GetRule(PriceRoundRoleID.InclVAT, entry.IDPriceRoundRoleInclVAT, price) == null) ? price : PriceRoundDial.Round(price, 0.01M);
				}
			}

			return price;
		}

		/// <summary>
		/// Makes the base MarkNew callable from within the assembly, for example by the owning
		/// collection.
		/// </summary>
		internal void MarkNew()
		{
			base.MarkNew();
		}

		#endregion
		
		#region Rules

		/// <summary>
		/// Each required check on the two values is registered with priority 0, and each
		/// negative-value check with priority 1. The AddDependentProperty calls link discount note,
		/// rate, reason type and the two values, so a change to one of them rechecks the rules on
		/// the linked properties.
		/// </summary>
		protected override void AddBusinessRules()
		{
			this.ValidationRules.AddRule(CommonRules.ValueRequired<Int32>, new RuleArgs(IDFlowPriceTypeProperty));
			this.ValidationRules.AddRule(CommonRules.ValueRequired<Decimal>, new RuleArgs(ValueInclVATProperty), 0);
			this.ValidationRules.AddRule(CommonRules.ValueRequired<Decimal>, new RuleArgs(ValueExclVATProperty), 0);
			this.ValidationRules.AddRule(ValidateDiscountNegativeValue, new RuleArgs(ValueInclVATProperty), 1);
			this.ValidationRules.AddRule(ValidateDiscountNegativeValue, new RuleArgs(ValueExclVATProperty), 1);
			this.ValidationRules.AddRule(ValidateDiscountObligatoryProperties, new RuleArgs(IDFlowPriceTypeProperty));
			this.ValidationRules.AddRule(ValidateDiscountObligatoryProperties, new RuleArgs(IDFlowDiscountTypeProperty));
			this.ValidationRules.AddRule(ValidateDiscountObligatoryProperties, new RuleArgs(DiscountRateProperty));
			this.ValidationRules.AddRule(ValidateDiscountObligatoryProperties, new RuleArgs(DiscountNoteProperty));
			this.ValidationRules.AddRule(ValidateTaxObligatoryProperties, new RuleArgs(IDFlowPriceTypeProperty));
			this.ValidationRules.AddRule(ValidateTaxObligatoryProperties, new RuleArgs(IDTaxProperty));
			this.ValidationRules.AddRule(ValidateTaxObligatoryProperties, new RuleArgs(IDTaxTypeProperty));
			this.ValidationRules.AddRule(DiscountStaffReasonTypeRequiredValidation, new RuleArgs(IDDiscountReasonTypeProperty));
			this.ValidationRules.AddDependentProperty(ValueInclVATProperty, DiscountNoteProperty);
			this.ValidationRules.AddDependentProperty(ValueInclVATProperty, DiscountRateProperty);
			this.ValidationRules.AddDependentProperty(ValueExclVATProperty, DiscountNoteProperty);
			this.ValidationRules.AddDependentProperty(ValueExclVATProperty, DiscountRateProperty);
			this.ValidationRules.AddDependentProperty(DiscountNoteProperty, DiscountRateProperty);
			this.ValidationRules.AddDependentProperty(IDDiscountReasonTypeProperty, DiscountNoteProperty);
			this.ValidationRules.AddDependentProperty(IDDiscountReasonTypeProperty, DiscountRateProperty);
			this.ValidationRules.AddDependentProperty(IDDiscountReasonTypeProperty, ValueInclVATProperty);
			this.ValidationRules.AddDependentProperty(IDDiscountReasonTypeProperty, ValueExclVATProperty);
		}

		/// <summary>
		/// Applies only to manual discounts. It reads whichever value property triggered the rule
		/// and fails only on a real negative: -5 fails, while 0 and decimal.MinValue, the unset
		/// marker, pass. A true result converts to success.
		/// </summary>
		private static RuleResult ValidateDiscountNegativeValue(object target, RuleArgs e)
		{
			bool valid = true;
			FlowPrice flowPrice = target as FlowPrice;
			if (flowPrice.IsDiscount && flowPrice.IDFlowDiscountType == (int) FlowDiscountType.Manual)
			{
				decimal propertyVal = (decimal) flowPrice.GetInstanceValue(e.PropertyName);
				valid = !((propertyVal != decimal.MinValue && propertyVal != 0) && propertyVal < 0);
			}

			if (!valid)
				return RuleResult.Failure(Resources.DocPriceDiscountNegativeValue_ErrorText);

			return valid;
		}

		/// <summary>
		/// The rule checks the whole object whichever property triggered it. A manual discount with
		/// a nonzero inclusive value fails without a DiscountNote, but only when the parent IDocBiz
		/// requires a staff reason. With no such parent, the rule passes.
		/// </summary>
		private static RuleResult ValidateDiscountObligatoryProperties(object target, RuleArgs e)
		{
			bool valid = true;
			FlowPrice flowPrice = target as FlowPrice;

			if (flowPrice.IDFlowDiscountType == (int) FlowDiscountType.Manual &&
				flowPrice.ValueInclVAT != decimal.MinValue &&
				flowPrice.ValueInclVAT != 0M &&
				!flowPrice.IsDiscountReadOnly)
			{
				IDocBiz docBiz;
				if (flowPrice.TryGetParent(out docBiz) && docBiz.DiscountStaffReasonTypeRequired)
					valid = !string.IsNullOrEmpty(flowPrice.DiscountNote);
			}

			if (!valid)
				return RuleResult.Failure(Resources.DocPriceDiscountObligatoryProperties_ErrorText);

			return valid;
		}

		/// <summary>
		/// IsTax already means IDTax is set, so in practice this fails only when a tax line has no
		/// IDTaxType.
		/// </summary>
		private static RuleResult ValidateTaxObligatoryProperties(object target, RuleArgs e)
		{
			bool valid = true;
			FlowPrice flowPrice = target as FlowPrice;

			if (flowPrice.IsTax)
				valid = flowPrice.IDTax != int.MinValue &&
						flowPrice.IDTaxType != int.MinValue;

			if (!valid)
				return RuleResult.Failure(Resources.DocPriceTaxObligatoryProperties_ErrorText);

			return valid;
		}

		/// <summary>
		/// Same conditions as ValidateDiscountObligatoryProperties, except that it requires
		/// IDDiscountReasonType to be set instead of a note.
		/// </summary>
		private static RuleResult DiscountStaffReasonTypeRequiredValidation(object target, RuleArgs e)
		{
			bool valid = true;
			FlowPrice flowPrice = target as FlowPrice;
			if(flowPrice.IDFlowDiscountType == (int) FlowDiscountType.Manual && flowPrice.ValueInclVAT != decimal.MinValue && flowPrice.ValueInclVAT != 0M)
			{
				IDocBiz docBiz;
				if(flowPrice.TryGetParent(out docBiz) && docBiz.DiscountStaffReasonTypeRequired)
					valid = flowPrice.IDDiscountReasonType != int.MinValue;
			}

			if(!valid)
				return RuleResult.Failure(Resources.DocPrice_FlowPrice_DiscountStaffReasonTypeRequiredValidation_ErrorText);

			return valid;
		}

		#endregion

		#region Factory methods

		/// <summary>
		/// Creates a new FlowPrice object, which doesn't exist in database, but
		/// which already might have a key value.
		/// </summary>
		internal static FlowPrice New(int idFlow, string code, int idPriceListValueDetail, decimal valueInclVAT, decimal valueExclVAT,
		                              int idCurrency, decimal listPrice)
		{
			// Builds through Create, so the line gets a negative temporary key and its values are
			// rounded for the given currency.
			FlowPrice flowPrice = new FlowPrice();
			flowPrice.Create(new Criteria(idFlow, code, idPriceListValueDetail, valueInclVAT, valueExclVAT, idCurrency, listPrice));
			return flowPrice;
		}

		internal static FlowPrice Get(DataMap map)
		{
			return new FlowPrice(map);
		}

		#endregion

		#region Criteria

		/// <summary>
		/// Carries the arguments of New into Create. Its private setters only load values, so a
		/// criteria object cannot be changed after construction.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static IPropertyInfo<Int32> IDFlowProperty = RegisterProperty<Int32>(p => p.IDFlow);
			private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
			private static IPropertyInfo<Int32> IDPriceListValueDetailProperty = RegisterProperty<Int32>(p => p.IDPriceListValueDetail);
			private static IPropertyInfo<Decimal> ValueInclVATProperty = RegisterProperty<Decimal>(p => p.ValueInclVAT);
			private static IPropertyInfo<Decimal> ValueExclVATProperty = RegisterProperty<Decimal>(p => p.ValueExclVAT);
			private static IPropertyInfo<Int32> IDCurrencyProperty = RegisterProperty<Int32>(p => p.IDCurrency);
			private static IPropertyInfo<Decimal> ListPriceProperty = RegisterProperty<Decimal>(p => p.ListPrice);

			public int IDCurrency
			{
				get { return this.ReadProperty(IDCurrencyProperty); }
				private set { this.LoadProperty(IDCurrencyProperty, value); }
			}

			public decimal ValueExclVAT
			{
				get { return this.ReadProperty(ValueExclVATProperty); }
				private set { this.LoadProperty(ValueExclVATProperty, value); }
			}

			public decimal ValueInclVAT
			{
				get { return this.ReadProperty(ValueInclVATProperty); }
				private set { this.LoadProperty(ValueInclVATProperty, value); }
			}

			public int IDPriceListValueDetail
			{
				get { return this.ReadProperty(IDPriceListValueDetailProperty); }
				private set { this.LoadProperty(IDPriceListValueDetailProperty, value); }
			}

			public string Code
			{
				get { return this.ReadProperty(CodeProperty); }
				private set { this.LoadProperty(CodeProperty, value); }
			}

			public int IDFlow
			{
				get { return this.ReadProperty(IDFlowProperty); }
				private set { this.LoadProperty(IDFlowProperty, value); }
			}

			public decimal ListPrice
			{
				get { return this.ReadProperty(ListPriceProperty); }
				private set { this.LoadProperty(ListPriceProperty, value); }
			}

			public Criteria(int idFlow, string code, int idPriceListValueDetail, decimal valueInclVAT, decimal valueExclVAT, int idCurrency, decimal listPrice)
				: base()
			{
				this.IDFlow = idFlow;
				this.Code = code;
				this.IDPriceListValueDetail = idPriceListValueDetail;
				this.ValueInclVAT = valueInclVAT;
				this.ValueExclVAT = valueExclVAT;
				this.IDCurrency = idCurrency;
				this.ListPrice = listPrice;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
			{ }
		}

		#endregion

		#region DatabaseInterface

		private void Create(Criteria criteria)
		{
			// Pre-decrement, so the first new line in the process gets -1.
			this.LoadProperty(IDFlowPriceProperty, --FlowPrice._lastNewIDFlowPrice);
			this.LoadProperty(IDFlowProperty, criteria.IDFlow);
			this.LoadProperty(IDPriceListValueDetailProperty, criteria.IDPriceListValueDetail);	
			// Must come before the value loads: the code setter loads IDFlowPriceType, which Round
			// reads to find the rounding rule.
			this.FlowPriceCode = criteria.Code;
			// LoadProperty with the currency-aware Round, so creating the line never triggers the
			// change notifications of the public setters.
			this.LoadProperty(ValueInclVATProperty, Round(criteria.ValueInclVAT, criteria.IDCurrency));
			this.LoadProperty(ValueExclVATProperty, Round(criteria.ValueExclVAT, criteria.IDCurrency));
			this.LoadProperty(ListPriceProperty, criteria.ListPrice);
			// Discount lines start with a rate of 0. Other lines keep the default rate.
			if (this.IsDiscount)
				this.LoadProperty(DiscountRateProperty, 0M);
		}

		private void Fetch(DataMap map)
		{
			this.FetchValues(map);
			this.MarkOld();
		}

		/// <summary>
		/// Returns at once when nothing is dirty. The stored procedure runs only when this object's
		/// own fields changed, and the object is marked old either way.
		/// </summary>
		internal void Update()
		{
			if (!this.IsDirty)
				return;

			if (this.IsSelfDirty)
				this.Update("pFlowPrice_IU");

			this.MarkOld();
		}
		
		/// <summary>
		/// Does nothing for a clean object or a new one, since a new line has no stored row. After
		/// deleting, it marks the object new so a later Update would insert it again.
		/// </summary>
		internal void DeleteSelf()
		{
			if (!IsDirty || this.IsNew)
				return;

			IPersister persister = ServiceProvider.GetService<IPersister>();
			DataMap map = new DataMap { { "IDFlowPrice", IDFlowPrice } };
			persister.Execute("pFlowPrice_D", map);
			this.MarkNew();
		}

		#endregion
	}
}
