/*
 * Models debt and debt-cancellation flow lines of a document, built on FlowForDebtPayment.
 * FlowForDebt adds a debt type, an origin flow, a stored remainder and a storno flag. It derives
 * its settled and outstanding amounts from the parent document's payment flows. On save, it writes
 * its own row through a stored procedure after the base save, then tells the parent collection
 * when a new row was saved. FlowForDebtCancel follows the same Criteria-to-Create path and saves
 * through its own procedure. Both load existing rows through Get(DataMap).
 */
using System;
using System.Linq;
using VELVITO.Library;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using AvalancheX;
using AvalancheX.Services;
using AvalancheX.Validation;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Doc
{
	/// <summary>
	/// Debt flow whose Create expects a FlowForDebt.Criteria and whose Update adds a procedure call
	/// after the base save.
	/// </summary>
	[Serializable]
	public class FlowForDebt : FlowForDebtPayment
	{
		#region Static

#pragma warning disable CA1810

		/// <summary>
		/// IDFlowOrigin and PriceRest are registered with insert and update disallowed, and Storno
		/// with fetch, insert and update disallowed. Storno reaches storage only through the map
		/// built in Update.
		/// </summary>
		static FlowForDebt()
		{
			IDDebtTypeProperty = RegisterProperty<int>(p => ((FlowForDebt)p).IDDebtType);
			IDFlowOriginProperty = RegisterProperty<int>(p => ((FlowForDebt)p).IDFlowOrigin, new PropertyMetadata.Insert { Allow = false }, new PropertyMetadata.Update { Allow = false });
			PriceRestProperty = RegisterProperty<decimal>(p => ((FlowForDebt)p).PriceRest, new PropertyMetadata.Insert { Allow = false }, new PropertyMetadata.Update { Allow = false });
			StornoProperty = RegisterProperty<bool>(p => ((FlowForDebt)p).Storno, new PropertyMetadata.Fetch { Allow = false }, new PropertyMetadata.Insert { Allow = false }, new PropertyMetadata.Update { Allow = false });
		}

		private static IPropertyInfo<int> IDDebtTypeProperty;
		private static IPropertyInfo<int> IDFlowOriginProperty;
		private static IPropertyInfo<decimal> PriceRestProperty;
		private static IPropertyInfo<bool> StornoProperty;

#pragma warning restore CA1810

		#endregion

		#region Property

		/// <summary>
		/// Starts at int.MinValue and is set only by Update for a new flow, before base.Update
		/// runs, so IDOld keeps the ID the flow had before that save. It is not carried across
		/// serialization.
		/// </summary>
		[System.NonSerialized]
		private int _idOld = int.MinValue;

		/// <summary>
		/// Debt flows never compute VAT; New passes int.MinValue for the tax and DecimalEmpty for
		/// the rate.
		/// </summary>
		public override bool CalcVAT { get { return false; } }

		internal int IDOld
		{
			get { return _idOld; }
		}

		public int IDDebtType
		{
			get { return ReadProperty(IDDebtTypeProperty); }
			set { SetProperty(IDDebtTypeProperty, value); }
		}

		public int IDFlowOrigin
		{
			get { return ReadProperty(IDFlowOriginProperty); }
		}

		/// <summary>
		/// The stored remainder counts only while it differs from DecimalEmpty; otherwise Price is
		/// returned. OnPriceChanged clears it, so after a price change this reports the new Price.
		/// </summary>
		public decimal PriceRest
		{
			get
			{
				decimal price = ReadProperty(PriceRestProperty);
				if (price != DecimalEmpty)
					return price;
				return Price;
			}
		}

		/// <summary>
		/// Looks only at parent-document payment flows with IDObjectType 20060. It gathers every
		/// FlowDebtList entry of their payment collections, keeps the entries whose IDFlow equals
		/// this ID, sums their Price and adds doc.FlowForPaymentAddPriceTotal. Example: matching
		/// entries 30 and 20 with an add total of 5 give 55. With a null collection only the add
		/// total is returned, and with no parent document the result is DecimalEmpty.
		/// </summary>
		public decimal SettledPrice
		{
			get
			{
				decimal result = DecimalEmpty;
				IDocBiz doc;
				if (TryGetParent(out doc))
				{
					var fPayment = doc.PaymentFlowForDebtPaymentCollection;
					if (fPayment != null)
					{
						result = fPayment.Where(f => f.IDObjectType == 20060).SelectMany(f => f.FlowPaymentCollection.SelectMany(fp => fp.FlowDebtList)).Where(fd => fd.IDFlow == ID).Sum(fd => fd.Price);
						return result + doc.FlowForPaymentAddPriceTotal;
					}
					else
						return doc.FlowForPaymentAddPriceTotal;
				}
				return result;
			}
		}

		/// <summary>
		/// Outstanding amount, Price minus SettledPrice, computed only when neither equals
		/// DecimalEmpty. Example: Price 100 and settled 55 give 45. If either is empty, the result
		/// is DecimalEmpty, not Price.
		/// </summary>
		internal decimal DebtPrice
		{
			get
			{
				decimal result = DecimalEmpty;
				if (Price != DecimalEmpty && SettledPrice != DecimalEmpty)
					result = Price - SettledPrice;
				return result;
			}
		}

		/// <summary>
		/// Označava da li obaveza ima i storno dokument
		/// </summary>
		public bool Storno
		{
			get { return ReadProperty(StornoProperty); }
			set { SetProperty(StornoProperty, value); }
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Resets the stored remainder to DecimalEmpty so PriceRest falls back to Price.
		/// </summary>
		public override void OnPriceChanged()
		{
			LoadProperty(PriceRestProperty, DecimalEmpty);
		}

		/// <summary>
		/// Adds a required-value rule for IDDebtType on top of the base rule requiring Price.
		/// </summary>
		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDDebtTypeProperty));
		}

		/// <summary>
		/// Fills the gaps with int.MinValue for the tax and object type and DecimalEmpty for the
		/// VAT rate. Because the object type is int.MinValue, Criteria selects
		/// FlowObjectType.FlowForDebt.
		/// </summary>
		static internal FlowForDebt New(int idDoc, int rowNumber, int idDebtType = 30, decimal price = 0, int idFlowOrigin = int.MinValue, int idCurrency = int.MinValue)
		{
			return New(new FlowForDebt.Criteria(idDoc, rowNumber, idDebtType, int.MinValue, DecimalEmpty, price, int.MinValue, idFlowOrigin, idCurrency));
		}

		/// <summary>
		/// On the server it constructs the object and runs Create directly; elsewhere
		/// DataPortal.Create receives the same criteria.
		/// </summary>
		new static private FlowForDebt New(FlowForDebt.Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				FlowForDebt debtFlow = new FlowForDebt();
				debtFlow.Create(criteria);
				return debtFlow;
			}
			return DataPortal.Create<FlowForDebt>(criteria);
		}

		/// <summary>
		/// Wraps an already fetched row; no Create or rule check runs here.
		/// </summary>
		static internal FlowForDebt Get(DataMap map)
		{
			return new FlowForDebt(map);
		}
		#endregion

		#region Data Access

		protected FlowForDebt(DataMap map) : base(map) { }

		protected FlowForDebt()
		{
		}

		protected FlowForDebt(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
			base(info, context)
		{ }

		/// <summary>
		/// criteriaBase must be a FlowForDebt.Criteria, because `as` gives null for any other type
		/// and the next line then throws. CheckRules runs last, so a new flow reports a missing
		/// debt type or price at once.
		/// </summary>
		protected override void Create(Flow<FlowForDebtPayment>.Criteria criteriaBase)
		{
			base.Create(criteriaBase);
			FlowForDebt.Criteria criteria = criteriaBase as FlowForDebt.Criteria;
			LoadProperty(IDDebtTypeProperty, criteria.IDDebtType);
			LoadProperty(IDFlowOriginProperty, criteria.IDFlowOrigin);
			ValidationRules.CheckRules();
		}

		/// <summary>
		/// An idObjectType of int.MinValue means FlowObjectType.FlowForDebt is sent to the base
		/// criteria; any other value is passed through unchanged.
		/// </summary>
		[System.Serializable]
		new protected class Criteria : FlowForDebtPayment.Criteria
		{

			#region Static
			public Criteria(int idDoc, int rowNumber, int idDebtType, int idTaxVAT = int.MinValue, decimal taxVATRate = DecimalEmpty, decimal price = 0, int idObjectType = int.MinValue, int idFlowOrigin = int.MinValue, int idCurrency = int.MinValue)
				: base(idObjectType != int.MinValue ? idObjectType : (int)BRATEREX.Library.Properties.FlowObjectType.FlowForDebt, idDoc, rowNumber, idTaxVAT, taxVATRate, price, idCurrency)
			{
				IDDebtType = idDebtType;
				IDFlowOrigin = idFlowOrigin;
			}

#pragma warning disable CA1810

			static Criteria()
			{
				IDDebtTypeProperty = RegisterProperty<int>(p => ((FlowForDebt.Criteria)p).IDDebtType);
				IDFlowOriginProperty = RegisterProperty<int>(p => ((FlowForDebt.Criteria)p).IDFlowOrigin);
			}

			private static IPropertyInfo<int> IDFlowOriginProperty;
			private static IPropertyInfo<int> IDDebtTypeProperty;

#pragma warning restore CA1810

			#endregion

			#region Property

			public int IDFlowOrigin
			{
				get { return ReadProperty(IDFlowOriginProperty); }
				private set { LoadProperty(IDFlowOriginProperty, value); }
			}

			public int IDDebtType
			{
				get { return ReadProperty(IDDebtTypeProperty); }
				private set { LoadProperty(IDDebtTypeProperty, value); }
			}

			#endregion

			#region Serialization

			protected Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
				base(info, context)
			{ }

			#endregion
		}

		#endregion

		#region Implementation

		/// <summary>
		/// ID is copied into _idOld before base.Update. The later IsNew check relies on MarkOld not
		/// having run yet, which is why MarkOld comes last.
		/// </summary>
		internal override void Update()
		{
			if (!IsDirty)
				return;
			if (IsNew)
				_idOld = ID;
			base.Update();
			// The procedure runs only when this object's own fields changed and the object type is
			// FlowForAdvance or FlowForDebt. A change confined to child collections skips it.
			if (IsSelfDirty)
				if (IDObjectType == (int)BRATEREX.Library.Properties.FlowObjectType.FlowForAdvance || IDObjectType == (int)BRATEREX.Library.Properties.FlowObjectType.FlowForDebt)
				{
					DataMap map = new DataMap();
					map.Add("IDFlow", ID);
					map.Add("Price", ReadProperty(PriceProperty));
					map.Add("IDCurrency", IDCurrency);
					// The origin is sent only when set; int.MinValue stands for none.
					if (ReadProperty(IDFlowOriginProperty) != int.MinValue)
						map.Add("IDFlowOrigin", ReadProperty(IDFlowOriginProperty));
					// The procedure takes the flag as 1 or 0.
					map.Add("Storno", ReadProperty(StornoProperty) ? 1 : 0);
					Update("pFlowForDebt_IU", map, -1, true);
				}
			// The parent collection is notified only for new FlowForDebt or FlowForAdvance flows.
			if (IsNew)
				if (IDObjectType == (int)BRATEREX.Library.Properties.FlowObjectType.FlowForDebt || IDObjectType == (int)BRATEREX.Library.Properties.FlowObjectType.FlowForAdvance)
					Parent.OnFlowForDebtNewSaved(this);
			// Only the FlowForDebt type is marked old here; a FlowForAdvance flow keeps whatever
			// state the base save left.
			if (IDObjectType == (int)BRATEREX.Library.Properties.FlowObjectType.FlowForDebt)
				MarkOld();
		}
		#endregion
	}

	/// <summary>
	/// Cancellation flow with read-only debt type and origin, filled only from its Criteria or a
	/// fetched row.
	/// </summary>
	[Serializable]
	public class FlowForDebtCancel : FlowForDebtPayment
	{
		#region Static

#pragma warning disable CA1810

		/// <summary>
		/// Unlike FlowForDebt, these properties carry no insert or update restrictions.
		/// </summary>
		static FlowForDebtCancel()
		{
			IDDebtTypeProperty = RegisterProperty<int>(p => ((FlowForDebtCancel)p).IDDebtType);
			IDFlowOriginProperty = RegisterProperty<int>(p => ((FlowForDebtCancel)p).IDFlowOrigin);
		}

		private static IPropertyInfo<int> IDDebtTypeProperty;
		private static IPropertyInfo<int> IDFlowOriginProperty;

#pragma warning restore CA1810

		#endregion

		#region Property

		public override bool CalcVAT { get { return false; } }

		public int IDDebtType
		{
			get { return ReadProperty(IDDebtTypeProperty); }
		}

		public int IDFlowOrigin
		{
			get { return ReadProperty(IDFlowOriginProperty); }
		}

		#endregion

		#region Implementation

		static internal FlowForDebtCancel Get(DataMap map)
		{
			return new FlowForDebtCancel(map);
		}

		#endregion

		#region Data Access
		protected FlowForDebtCancel(DataMap map) : base(map) { }

		protected FlowForDebtCancel()
		{
		}

		protected FlowForDebtCancel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
			base(info, context)
		{ }

		/// <summary>
		/// criteriaBase must be a FlowForDebtCancel.Criteria; any other type leaves criteria null
		/// and the next line throws.
		/// </summary>
		protected override void Create(Flow<FlowForDebtPayment>.Criteria criteriaBase)
		{
			base.Create(criteriaBase);
			FlowForDebtCancel.Criteria criteria = criteriaBase as FlowForDebtCancel.Criteria;
			LoadProperty(IDDebtTypeProperty, criteria.IDDebtType);
			LoadProperty(IDFlowOriginProperty, criteria.IDFlowOrigin);
			ValidationRules.CheckRules();
		}

		[System.Serializable]
		new protected class Criteria : FlowForDebtPayment.Criteria
		{
			#region Static
			/// <summary>
			/// The caller supplies the object type. The tax is int.MinValue and the rate
			/// decimal.Zero, and the currency is left at its int.MinValue default, so IDCurrency
			/// falls back to the document.
			/// </summary>
			public Criteria(int idObjectType, int idDoc, int rowNumber, int idDebtType, decimal price, int idFlowOrigin)
				: base(idObjectType, idDoc, rowNumber, int.MinValue, decimal.Zero, price)
			{
				IDFlowOrigin = idFlowOrigin;
				IDDebtType = idDebtType;
			}
			#endregion

			#region Static

#pragma warning disable CA1810

			static Criteria()
			{
				IDFlowOriginProperty = RegisterProperty<int>(p => ((FlowForDebtCancel.Criteria)p).IDFlowOrigin);
				IDDebtTypeProperty = RegisterProperty<int>(p => ((FlowForDebtCancel.Criteria)p).IDDebtType);
			}

			private static IPropertyInfo<int> IDFlowOriginProperty;
			private static IPropertyInfo<int> IDDebtTypeProperty;

#pragma warning restore CA1810

			#endregion

			#region Property

			public int IDDebtType
			{
				get { return ReadProperty(IDDebtTypeProperty); }
				private set { LoadProperty(IDDebtTypeProperty, value); }
			}

			public int IDFlowOrigin
			{
				get { return ReadProperty(IDFlowOriginProperty); }
				private set { LoadProperty(IDFlowOriginProperty, value); }
			}

			#endregion

			#region Serialization

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
				base(info, context)
			{ }

			#endregion
		}

		/// <summary>
		/// After the base save, a self-dirty flow writes through pFlowForDebtCancel_IU.
		/// IDFlowOrigin is sent even when it is int.MinValue. The parent is not notified and
		/// MarkOld is not called here.
		/// </summary>
		internal override void Update()
		{
			if (!this.IsDirty)
				return;

			base.Update();
			if (this.IsSelfDirty)
			{
				DataMap map = new DataMap();
				map.Add("IDFlow", this.ID);
				map.Add("Price", this.ReadProperty(PriceProperty));
				map.Add("IDCurrency", this.IDCurrency);
				map.Add("IDFlowOrigin", this.ReadProperty(IDFlowOriginProperty));
				Update("pFlowForDebtCancel_IU", map, -1, true);
			}
		}
		#endregion
	}
}
