/*
 * Card payment details are carried on top of a general flow payment record. The card properties
 * are read-only and, in this class, get their values only through SetCardDetails, which also turns
 * a currency code into a currency ID. If no variable symbol is given, SetCardDetails uses the
 * authorisation code in its place. Instances come from two factories: New builds a fresh payment
 * from a FlowPayment.Criteria, and Get wraps an existing DataMap row. Update saves the base
 * payment first and then writes a card record through "pFlowPaymentCard_IU".
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
	[Serializable]
	public sealed class FlowPaymentCard : FlowPayment
	{
		#region Business Properties Declaration

		/// <summary>
		/// Each registered property info backs one getter below; the getters only read, so a value
		/// appears only after SetCardDetails has loaded it.
		/// </summary>
		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> IDTerminalProperty = RegisterProperty<string>(p => ((FlowPaymentCard)p).IDTerminal);
		/// <summary>
		/// ID_TERMINAL
		/// </summary>
		public string IDTerminal
		{
			get { return ReadProperty<string>(IDTerminalProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> IDBatchProperty = RegisterProperty<string>(p => ((FlowPaymentCard)p).IDBatch);
		/// <summary>
		/// CD_BATCH
		/// </summary>
		public string IDBatch
		{
			get { return ReadProperty<string>(IDBatchProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> TransactionTypeProperty = RegisterProperty<string>(p => ((FlowPaymentCard)p).TransactionType);
		/// <summary>
		/// CD_TRANSACTION_TYPE
		/// </summary>
		public string TransactionType
		{
			get { return ReadProperty<string>(TransactionTypeProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> CardTypeProperty = RegisterProperty<string>(p => ((FlowPaymentCard)p).CardType);
		/// <summary>
		/// CD_CARD_TYPE
		/// </summary>
		public string CardType
		{
			get { return ReadProperty<string>(CardTypeProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> AuthCodeProperty = RegisterProperty<string>(p => ((FlowPaymentCard)p).AuthCode);
		/// <summary>
		/// CD_AUTH
		/// </summary>
		public string AuthCode
		{
			get { return ReadProperty<string>(AuthCodeProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> TransactionDateTimeProperty = RegisterProperty<DateTime>(p => ((FlowPaymentCard)p).TransactionDateTime);
		/// <summary>
		/// DT_TRANSACTION
		/// </summary>
		public DateTime TransactionDateTime
		{
			get { return ReadProperty<DateTime>(TransactionDateTimeProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> TransactionPriceProperty = RegisterProperty<decimal>(p => ((FlowPaymentCard)p).TransactionPrice);
		/// <summary>
		/// PRICE_TRANS
		/// </summary>
		public decimal TransactionPrice
		{
			get { return ReadProperty<decimal>(TransactionPriceProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<decimal> CashbackPriceProperty = RegisterProperty<decimal>(p => ((FlowPaymentCard)p).CashbackPrice);
		/// <summary>
		/// PRICE_CASHBACK
		/// </summary>
		public decimal CashbackPrice
		{
			get { return ReadProperty<decimal>(CashbackPriceProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCurrencyTransactionProperty = RegisterProperty<int>(p => ((FlowPaymentCard)p).IDCurrencyTransaction);
		/// <summary>
		/// ID_CURRENCY_TRANSACTION
		/// </summary>
		public int IDCurrencyTransaction
		{
			get { return ReadProperty<int>(IDCurrencyTransactionProperty); }
		}

		private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> CardNumberProperty = RegisterProperty<string>(p => ((FlowPaymentCard)p).CardNumber);
		/// <summary>
		/// CARD_NUMBER
		/// </summary>
		public string CardNumber
		{
			get { return ReadProperty<string>(CardNumberProperty); }
		}

		#endregion Business Property Declaration

		#region Business Property Support Methods

		/// <summary>
		/// Nastavi informace o platbe
		/// </summary>
		public void SetCardDetails(	string idTerminal, string idBatch, string transactionType
			, string cardType
			, string idTrans, string authCode, DateTime transactionDateTime
			, decimal transactionPrice, decimal cashbackPrice
			, string currencyCode, string cardNumber
			, string varSymb
			)
		{
			// The card fields are written with LoadProperty, whereas the variable symbol at the
			// end goes through SetProperty.
			LoadProperty(IDTerminalProperty, idTerminal);
			LoadProperty(IDBatchProperty, idBatch);

			LoadProperty(TransactionTypeProperty, transactionType);
			LoadProperty(CardTypeProperty, cardType);
			LoadProperty(AuthCodeProperty, authCode);
			LoadProperty(TransactionDateTimeProperty, transactionDateTime);

			LoadProperty(TransactionPriceProperty, transactionPrice);
			LoadProperty(CashbackPriceProperty, cashbackPrice);

			// The currency code is looked up in the "CurrencyX" container by its "Code" entry, and
			// that entry's "ID" value is cast to int. For example, a currencyCode of "EUR"
			// resolves to the ID stored on the entry whose Code is "EUR".
			int idCurrency = (int)GetContainerDial("CurrencyX")
				.GetEntry("Code", currencyCode).GetPropertyValue("ID");
			LoadProperty(IDCurrencyTransactionProperty, idCurrency);
			LoadProperty(CardNumberProperty, cardNumber);

			// The authorisation code is the fallback for the variable symbol: a varSymb of null or
			// "" stores authCode, while a varSymb of "2024001" is stored as given.
			SetProperty(FlowPayment.VarSymbProperty, !string.IsNullOrEmpty(varSymb) ? varSymb : authCode);
		}

		#endregion Business Property Support Methods

		#region Factory Methods

		/// <summary>
		/// If the caller omits them, flowDebtList stays null and indivisiblePrice defaults to
		/// Decimal.MinValue; both are passed unchanged into the base Criteria along with the
		/// account and exchange-rate values.
		/// </summary>
		internal static FlowPaymentCard New(
			int idFlow, int idAccountType, int idAccountRole, int idAccount, string accountName,
			int idCurrency, decimal price, bool noDisclose, int idCurrencyRateExchange, decimal currencyRateExchangeRate, int currencyRateExchangeQuantity,
			FlowDebtInfo[] flowDebtList = null, decimal indivisiblePrice = Decimal.MinValue)
		{
			FlowPaymentCard ret = new FlowPaymentCard();
			ret.Create(new FlowPayment.Criteria(idFlow, idAccountType, idAccountRole, idAccount, accountName,
				idCurrency, price, noDisclose, idCurrencyRateExchange, currencyRateExchangeRate, currencyRateExchangeQuantity,
				flowDebtList, false, indivisiblePrice));
			return ret;
		}

		internal static FlowPaymentCard Get(DataMap map)
		{
			// Rebuilds a payment from a row already read into a DataMap; the base constructor
			// takes the values from the map.
			return new FlowPaymentCard(map);
		}

		#endregion Factory Methods

		#region Constructors

		private FlowPaymentCard(DataMap map) // from factory
			: base(map)
		{
		}

		/// <summary>
		/// Being private, this constructor forces callers to go through New or Get.
		/// </summary>
		private FlowPaymentCard()
		{ /* Require use of factory methods */
		}

		/// <summary>
		/// Called by the server-side DataPortal prior to deserializing an object.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context"> Streaming context.</param>
		private FlowPaymentCard(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Constructors

		#region Server-side Code

		internal override void Update()
		{
			// When nothing has changed, the method returns before any save, including the base
			// one.
			if (!IsDirty)
				return;

			// The base payment is saved first, so its data is stored before the card-specific
			// record is written below.
			base.Update();

			// data from this type
			DataMap data = new DataMap();
			// Only three values go to the card procedure: the flow ID, the account ID and the
			// variable symbol. The card detail properties are not part of this map.
			data.Add(IDFlowProperty.DataMapping, ReadProperty(IDFlowProperty));
			data.Add(IDAccountProperty.DataMapping, ReadProperty(IDAccountProperty));
			data.Add(FlowPayment.VarSymbProperty.DataMapping, ReadProperty(VarSymbProperty));

			Update("pFlowPaymentCard_IU", data);
			// MarkOld is called only after the procedure call has returned.
			MarkOld();
		}

		#endregion Server-side Code
	}
}
