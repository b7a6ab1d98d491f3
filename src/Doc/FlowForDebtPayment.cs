/*
 * Abstract base for debt and payment flows, holding a currency, a price and two lazily loaded link
 * collections. Create copies currency and price from Criteria. The Price setter notifies
 * IDocBizService only on a real change. Update saves the base flow first, then only the
 * collections that were loaded, stamping them with the flow ID when the flow is new.
 */
using System;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Validation;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using VELVITO.Library;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Doc
{
	[Serializable]
	public abstract class FlowForDebtPayment : FlowBiz<FlowForDebtPayment>, IFlowForDebtPayment
	{
		#region Static
#pragma warning disable CA1810
		/// <summary>
		/// Currency and price are registered with resource display names; the collections are
		/// registered without them.
		/// </summary>
		static FlowForDebtPayment()
		{
			IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, Resources.FlowBiz_IDCurrency);

			PriceProperty = RegisterProperty<decimal>(p => p.Price, Resources.FlowForDebtPayment_Price);

			FlowDebtCollectionProperty = RegisterProperty<FlowDebtCollection>(p => p.FlowDebtCollection);

			FlowPaymentCollectionProperty = RegisterProperty<FlowPaymentCollection>(p => p.FlowPaymentCollection);
		}

		protected static IPropertyInfo<int> IDCurrencyProperty;
		protected static IPropertyInfo<decimal> PriceProperty;
		protected static IPropertyInfo<FlowDebtCollection> FlowDebtCollectionProperty;
		protected static IPropertyInfo<FlowPaymentCollection> FlowPaymentCollectionProperty;
#pragma warning restore CA1810
		#endregion

		#region Properties

		/// <summary>
		/// Hides the base Parent and gives null when the parent is not a
		/// FlowForDebtPaymentCollection.
		/// </summary>
		new public FlowForDebtPaymentCollection Parent
		{
			get { return base.Parent as VELVITO.Library.Doc.FlowForDebtPaymentCollection; }
		}

		/// <summary>
		/// Valuta u kojoj je potrebno platiti obavezu
		/// </summary>
		public int IDCurrency
		{
			// Fallback order is own value, then parent document currency, then 1. Example:
			// criteria with the default int.MinValue inside a document whose currency is 3 give 3,
			// and with no document they give 1.
			get 
			{
				if (this.ReadProperty(IDCurrencyProperty) != int.MinValue)
					return this.ReadProperty(IDCurrencyProperty);
				else
				{
					IDocBiz doc;
					if (this.TryGetParent(out doc))
						return doc.IDCurrency;
				}
				return 1;
			}
		}

		/// <summary>
		/// Iznos dugovanja
		/// </summary>
		virtual public decimal Price
		{
			get
			{
				return this.ReadProperty(PriceProperty);
			}
			// The value is read before and after SetProperty, so the service is called only when
			// the stored price actually changed.
			set
			{
				decimal price = this.ReadProperty(PriceProperty);
				this.SetProperty(PriceProperty, value);
				if (price != this.ReadProperty(PriceProperty))
					ServiceProvider.GetService<IDocBizService>().FlowForDebtPaymentPriceChanged(this);
			}
		}

		virtual public void OnPriceChanged()
		{
		}

		/// <summary>
		/// Fixed at 1; assignments are discarded.
		/// </summary>
		public override decimal Amount
		{
			get
			{
				return 1;
			}
			set
			{
			}
		}
		
		/// <summary>
		/// Kolekcija poveznica sa izvorima obaveza
		/// </summary>
		public VELVITO.Library.Doc.FlowDebtCollection FlowDebtCollection
		{
			// Fetched by ID on first access even for a new flow, then cached in the field manager.
			get
			{
				if (!this.FieldManager.FieldHasValue(FlowDebtCollectionProperty))
				{
					this.LoadProperty(FlowDebtCollectionProperty, VELVITO.Library.Doc.FlowDebtCollection.Get(this.ID));
				}
				return this.ReadProperty(FlowDebtCollectionProperty);
			}
		}

		public VELVITO.Library.Doc.FlowPaymentCollection FlowPaymentCollection
		{
			// A new flow gets an empty collection through New(ID) instead of a fetch.
			get
			{
				if (!this.FieldManager.FieldHasValue(FlowPaymentCollectionProperty))
				{
					if (!this.IsNew)
						this.LoadProperty(FlowPaymentCollectionProperty, VELVITO.Library.Doc.FlowPaymentCollection.Get(ID));
					else
						this.LoadProperty(FlowPaymentCollectionProperty, VELVITO.Library.Doc.FlowPaymentCollection.New(ID));
				}
				return this.ReadProperty(FlowPaymentCollectionProperty);
			}
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Price is required for every derived flow.
		/// </summary>
		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();
			ValidationRules.AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(PriceProperty));
		}
		#endregion

		#region Data Access

		protected FlowForDebtPayment(DataMap map) : base(map) {	}

		protected FlowForDebtPayment()
		{
		}

		protected FlowForDebtPayment(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
			base(info, context)
		{ }

		/// <summary>
		/// Uses a direct cast, so a criteria object of another type throws InvalidCastException.
		/// </summary>
		protected override void Create(Flow<FlowForDebtPayment>.Criteria criteria)
		{
			base.Create(criteria);

			this.LoadProperty(IDCurrencyProperty, ((FlowForDebtPayment.Criteria)criteria).IDCurrency);
			this.LoadProperty(PriceProperty, ((FlowForDebtPayment.Criteria)criteria).Price);
		}

		[Serializable]
		protected new class Criteria : FlowBiz<FlowForDebtPayment>.Criteria
		{
			#region Static

#pragma warning disable CA1810
			/// <summary>
			/// The first base argument is always int.MinValue. A price of 0 and a currency of
			/// int.MinValue are the defaults, and that currency leaves IDCurrency to the document.
			/// </summary>
			public Criteria(int idObjectType, int idDoc, int rowNumber, int idTaxVAT, decimal taxVATRate, decimal price = 0, int idCurrency = int.MinValue) : base(int.MinValue, idObjectType, idDoc, rowNumber, idTaxVAT, taxVATRate) 
			{
				this.IDCurrency = idCurrency;
				this.Price = price;
			}

			static Criteria()
			{
				IDCurrencyProperty = RegisterProperty<int>(p => ((FlowForDebtPayment.Criteria)p).IDCurrency);
				PriceProperty = RegisterProperty<decimal>(p => ((FlowForDebtPayment.Criteria)p).Price);

			} 

			private static IPropertyInfo<int> IDCurrencyProperty;
			private static IPropertyInfo<decimal> PriceProperty;
#pragma warning restore CA1810
			#endregion

			#region Property

			public decimal Price
			{
				get { return ReadProperty(PriceProperty); }
				private set { LoadProperty(PriceProperty, value); }
			}

			public int IDCurrency
			{
				get { return ReadProperty(IDCurrencyProperty); }
				private set { LoadProperty(IDCurrencyProperty, value); }
			}

			#endregion

			#region Serialization

			protected Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
				base(info, context)
			{ }
			#endregion
		}

		/// <summary>
		/// FieldHasValue keeps unloaded collections from being fetched just to save them. IDFlow is
		/// set from ID after base.Update, so children take the ID present after the base save.
		/// </summary>
		internal override void Update()
		{
			if (!this.IsDirty)
				return;
			base.Update();
			if (FieldManager.FieldHasValue(FlowDebtCollectionProperty))
			{
				if (IsNew)
					this.FlowDebtCollection.IDFlow = ID;
				FlowDebtCollection.Update();
			}
			if (FieldManager.FieldHasValue(FlowPaymentCollectionProperty))
			{
				if (this.IsNew)
					this.FlowPaymentCollection.IDFlow = ID;
				this.FlowPaymentCollection.Update();
			}
		}
		#endregion
	}
}
