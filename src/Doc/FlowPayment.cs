/*
 * Models one payment line of a document as a business object whose values are registered with the
 * AvalancheX property system. The factory methods pack their arguments into a Criteria object, and
 * Create loads it and checks all rules once; Get instead builds an existing payment from a DataMap
 * row through Fetch, and Update and DeleteSelf write it back through a stored procedure. Each
 * payment carries an array of FlowDebtInfo entries, exchanged with the data source as XML. The
 * validation rules on Price climb from the payment to its FlowPaymentCollection and then to an
 * IDocBiz parent. That parent's flags and country decide which checks run, and the checks sum
 * converted prices across all sibling payments rather than this one alone.
 */
namespace VELVITO.Library.Doc
{
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Validation;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using BRATEREX.Library.Properties;
    using VELVITO.Library.Common;
    using VELVITO.Library.Tax;

    [Serializable]
    public class FlowPayment : BusinessBase<FlowPayment>
    {
        #region Business Properties

        /// <summary>
        /// Shared by every instance: Create pre-decrements it, so successive new payments get
        /// IDFlowDebt values -1, -2, -3 and so on, which stay distinct from keys read from the data
        /// source until the payment is saved.
        /// </summary>
        private static int _lastNewIDFlowPayment;

        /// <summary>
        /// Excluded from insert and update metadata; new objects get a negative value from
        /// _lastNewIDFlowPayment, and IDFlowDebtExact falls back to the debt list while this is
        /// zero or negative.
        /// </summary>
        protected static IPropertyInfo<int> IDFlowDebtProperty = RegisterProperty<int>(p => p.IDFlowDebt, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDFlowDebt
        {
            get { return ReadProperty(IDFlowDebtProperty); }
        }

        /// <summary>
        /// The setter is internal, so only code in this assembly can move the payment to another
        /// flow after creation.
        /// </summary>
        protected static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        public int IDFlow
        {
            get { return ReadProperty(IDFlowProperty); }
            internal set { SetProperty(IDFlowProperty, value); }
        }

        protected static IPropertyInfo<int> IDAccountProperty = RegisterProperty<int>(p => p.IDAccount, Resources.FlowPayment_IDAccount);
        public int IDAccount
        {
            get { return ReadProperty(IDAccountProperty); }
        }

        protected static IPropertyInfo<int> IDAccountTypeProperty = RegisterProperty<int>(p => p.IDAccountType, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDAccountType
        {
            get { return ReadProperty(IDAccountTypeProperty); }
        }

        protected static IPropertyInfo<int> IDAccountRoleProperty = RegisterProperty<int>(p => p.IDAccountRole, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDAccountRole
        {
            get { return ReadProperty(IDAccountRoleProperty); }
        }

        protected static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, Resources.FlowPayment_IDCurrency, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDCurrency
        {
            get { return ReadProperty(IDCurrencyProperty); }
        }

        /// <summary>
        /// Smallest cash unit the price must be a multiple of, checked by ValidateIndivisiblePrice;
        /// decimal.MinValue means not set.
        /// </summary>
        protected static IPropertyInfo<decimal> IndivisiblePriceProperty = RegisterProperty<decimal>(p => p.IndivisiblePrice, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public decimal IndivisiblePrice
        {
            get { return ReadProperty(IndivisiblePriceProperty); }
        }

        protected static IPropertyInfo<decimal> PriceProperty = RegisterProperty<decimal>(p => p.Price, Resources.FlowPayment_Price);
        /// <summary>
        /// Virtual, so a derived payment type can override it. CanWriteProperty blocks writes while
        /// ForcedBanknote is true.
        /// </summary>
        public virtual decimal Price
        {
            get { return ReadProperty(PriceProperty); }
            set { SetProperty(PriceProperty, value); }
        }

        /// <summary>
        /// Computed on each read as the sum of the debt entries' prices; a null FlowDebtList gives
        /// zero rather than throwing.
        /// </summary>
        public decimal PriceTotal
        {
            get
            {
                return FlowDebtList != null ? FlowDebtList.Sum(p => p.Price) : decimal.Zero;
            }
        }

        /// <summary>
        /// Registered only so its name can be raised in change notifications; fetch, insert and
        /// update all skip it, and the getter below never reads the stored value.
        /// </summary>
        protected static IPropertyInfo<decimal> PaymentLeftPriceProperty = RegisterProperty<decimal>(p => p.PaymentLeftPrice, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public decimal PaymentLeftPrice
        {
            get
            {
                // decimal.MinValue is the result for saved payments and for payments with no
                // IDocBiz parent, so callers must treat it as "not available", not as a number.
                decimal paymentLeftPrice = decimal.MinValue;
                IDocBiz docBiz = null;
                if (IsNew && TryGetParent(out docBiz))
                {
                    // Converts the document's remaining total with this payment's exchange rate
                    // and quantity, then subtracts this payment. For example, a converted
                    // remainder of 100 with Price 120 gives -20, which the next line clamps to 0.
                    paymentLeftPrice = CurrencyRateCalc.Calculate(docBiz.PaymentLeftPriceTotal, CurrencyRateExchangeRate, CurrencyRateExchangeQuantity) - Price;
                    if (paymentLeftPrice < decimal.Zero)
                        paymentLeftPrice = decimal.Zero;
                }
                return paymentLeftPrice;
            }
        }

        protected static IPropertyInfo<string> AccountNameProperty = RegisterProperty<string>(p => p.AccountName, Resources.FlowPayment_IDAccount, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string AccountName
        {
            get { return ReadProperty(AccountNameProperty); }
        }

        /// <summary>
        /// New payments always show the same fixed icon value; saved payments look the icon up by
        /// account type, and an unset type (int.MinValue) yields an empty string.
        /// </summary>
        public string InfoIcon
        {
            get
            {
                string value = String.Empty;
                if (IsNew)
                {
                    value = "ID:1700";
                }
                else if (this.IDAccountType != int.MinValue)
                {
                    // GetEntry and GetPropertyValue are chained with no null checks, so an account
                    // type missing from the AccountTypeX dial fails here rather than returning
                    // empty.
                    value = GetContainerDial("AccountTypeX").GetEntry("ID", IDAccountType).GetPropertyValue("Icon").ToString();
                }
                return value;
            }
        }

        /// <summary>
        /// Mirrors InfoIcon's branches: a confirmation text for new payments, the account type's
        /// display text for saved ones, empty otherwise.
        /// </summary>
        public string InfoToolTip
        {
            get
            {
                string value = String.Empty;
                if (IsNew)
                {
                    value = Resources.FlowPayment_InfoIconConfirmationNeeded;
                }
                else if (this.IDAccountType != int.MinValue)
                {
                    value = GetContainerDial("AccountTypeX").GetEntry("ID", IDAccountType).DisplayText;
                }
                return value;
            }
        }

        /// <summary>
        /// Looked up from the CurrencyX dial on every read, with no caching and no guard for an
        /// unset IDCurrency.
        /// </summary>
        public string CurrencyCode
        {
            get { return GetContainerDial("CurrencyX").GetEntry("ID", IDCurrency).Code; }
        }

        protected static IPropertyInfo<string> NoteProperty = RegisterProperty<string>(p => p.Note, Resources.FlowPayment_Note);
        public string Note
        {
            get { return ReadProperty(NoteProperty); }
            set { SetProperty(NoteProperty, value); }
        }

        protected static IPropertyInfo<string> VarSymbProperty = RegisterProperty<string>(p => p.VarSymb, Resources.FlowPayment_VarSymb);
        public string VarSymb
        {
            get { return ReadProperty(VarSymbProperty); }
            set { SetProperty(VarSymbProperty, value); }
        }

        protected static IPropertyInfo<int> CurrencyRateExchangeQuantityProperty = RegisterProperty<int>(p => p.CurrencyRateExchangeQuantity, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int CurrencyRateExchangeQuantity
        {
            get { return ReadProperty(CurrencyRateExchangeQuantityProperty); }
        }

        protected static IPropertyInfo<decimal> CurrencyRateExchangeRateProperty = RegisterProperty<decimal>(p => p.CurrencyRateExchangeRate, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public decimal CurrencyRateExchangeRate
        {
            get { return ReadProperty(CurrencyRateExchangeRateProperty); }
        }

        protected static IPropertyInfo<int> IDCurrencyRateExchangeProperty = RegisterProperty<int>(p => p.IDCurrencyRateExchange);
        public int IDCurrencyRateExchange
        {
            get { return ReadProperty(IDCurrencyRateExchangeProperty); }
        }

        private static IPropertyInfo<bool> NoDiscloseProperty = RegisterProperty<bool>(p => p.NoDisclose, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public bool NoDisclose
        {
            get { return ReadProperty(NoDiscloseProperty); }
        }

        /// <summary>
        /// Set only through Criteria: the banknote-list constructor sets it true and the price
        /// constructor sets it false.
        /// </summary>
        protected static IPropertyInfo<bool> ForcedBanknoteProperty = RegisterProperty<bool>(p => p.ForcedBanknote, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public bool ForcedBanknote
        {
            get { return ReadProperty(ForcedBanknoteProperty); }
        }

        /// <summary>
        /// Limits used by ValidatePriceMoneyMax, converted into the document currency there before
        /// comparison; the SI variant applies only to one document type.
        /// </summary>
        public const decimal Money_CZK_Max = 270000;
        public const decimal Money_EUR_Max = 5000;
        public const decimal Money_EUR_Max_SI = 1000;

        /// <summary>
        /// Skipped by the generic fetch, insert and update; Fetch and Update carry it separately as
        /// XML under the FlowAffectedList key.
        /// </summary>
        protected static IPropertyInfo<FlowDebtInfo[]> FlowDebtListProperty = RegisterProperty<FlowDebtInfo[]>(p => p.FlowDebtList, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public FlowDebtInfo[] FlowDebtList
        {
            get { return ReadProperty(FlowDebtListProperty); }
            internal set { SetProperty(FlowDebtListProperty, value); }
        }

        /// <summary>
        /// Returns IDFlowDebt once it is a real key, otherwise the first debt entry's IDFlowDebt.
        /// For example, a new payment with IDFlowDebt -3 and one entry whose IDFlowDebt is 812
        /// returns 812. It returns the original IDFlowDebt if the list was never loaded or is
        /// empty.
        /// </summary>
        public int IDFlowDebtExact
        {
            get
            {
                if (IDFlowDebt <= 0 && FieldManager.FieldHasValue(FlowDebtListProperty) && FlowDebtList.Count() > 0)
                {
                    return FlowDebtList[0].IDFlowDebt;
                }
                return IDFlowDebt;
            }
        }

        /// <summary>
        /// Rewrites IDFlow on every debt entry that points at the old flow, in place and without
        /// marking this payment changed. FlowDebtList must be non-null here, because foreach on a
        /// null array throws.
        /// </summary>
        internal void UpdateIDFlowAffected(int idFlowAffectedOld, int idFlowAffectedNew)
        {
            foreach (var flowDebt in FlowDebtList)
            {
                if (flowDebt.IDFlow == idFlowAffectedOld)
                {
                    flowDebt.IDFlow = idFlowAffectedNew;
                }
            }
        }
        #endregion

        #region Business Methods
        /// <summary>
        /// PaymentLeftPrice is computed from Price, so listeners bound to it are told to refresh
        /// whenever Price or IDCurrency changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IDCurrencyProperty.Name || propertyName == PriceProperty.Name)
            {
                OnPropertyChanged(PaymentLeftPriceProperty.Name);
            }
        }

        /// <summary>
        /// Only narrows the base answer: when the base already refuses, the property stays
        /// read-only; when it allows, Price alone is further blocked for banknote-based payments.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            bool canWrite = base.CanWriteProperty(propertyName);
            if (canWrite)
            {
                if (propertyName == PriceProperty.Name)
                {
                    canWrite = !this.ForcedBanknote;
                }
            }
            return canWrite;
        }

        #region Buisness & Validation Rules

        /// <summary>
        /// Price gets five rules registered with the ascending numbers 0 to 4, in the order
        /// required, money limit, cash total, no-loan, indivisible unit. The cross-payment rules
        /// run on whichever payment is being checked but judge the whole collection.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired, IDFlowDebtProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired, IDFlowProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired, IDAccountProperty);

            ValidationRules.AddRule<FlowPayment>(CommonRules.ValueRequired, PriceProperty, 0);
            ValidationRules.AddRule<FlowPayment>(ValidatePriceMoneyMax, PriceProperty, 1);
            ValidationRules.AddRule<FlowPayment>(ValidateCashPayment, PriceProperty, 2);
            ValidationRules.AddRule<FlowPayment>(ValidateFiscalSINoLoan, PriceProperty, 3);
            ValidationRules.AddRule<FlowPayment>(ValidateIndivisiblePrice, new RuleArgs(PriceProperty), 4);

            ValidationRules.AddRule(CommonRules.ValueRequired, IDCurrencyProperty);

            ValidationRules.AddRule<FlowPayment>(ValidateVarSymb, VarSymbProperty);

            // Note is capped at 255 characters.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NoteProperty, 255));
        }

        /// <summary>
        /// Active only when the payment sits in a FlowPaymentCollection whose IDocBiz parent has
        /// ValidateCashPayment set; in every other case it passes. Returning a bool relies on
        /// RuleResult accepting it directly.
        /// </summary>
        static RuleResult ValidateCashPayment(object target, RuleArgs e)
        {
            bool validationResult = true;
            FlowPayment payment = target as FlowPayment;
            if (payment != null)
            {
                FlowPaymentCollection paymentCollection = payment.Parent as FlowPaymentCollection;
                if (paymentCollection != null)
                {
                    IDocBiz docBiz = null;
                    if (paymentCollection.TryGetParent<IDocBiz>(out docBiz) && docBiz.ValidateCashPayment)
                    {
                        // Only siblings whose IDAccountType is in this list count toward the
                        // total.
                        int[] idAccountTypes = new int[] { 20, 30, 40, 70, 80, 90 };
                        var cashPaymentTotal = default(decimal);
                        foreach (var p in paymentCollection.Where(p => idAccountTypes.Contains(p.IDAccountType)))
                        {
                            // The exchange rate is inverted before conversion, so a rate of 25 is
                            // passed as 0.04. Rates equal to decimal.MinValue or zero are passed
                            // unchanged, which avoids dividing by zero.
                            cashPaymentTotal += CurrencyRateCalc.Calculate(p.Price, p.CurrencyRateExchangeRate != decimal.MinValue && p.CurrencyRateExchangeRate != decimal.Zero ? decimal.One / p.CurrencyRateExchangeRate : p.CurrencyRateExchangeRate, p.CurrencyRateExchangeQuantity);
                        }
                        // Both sides are rounded to 0.01 first, so a sum that exceeds
                        // PriceTotalForPayment by less than half a hundredth still passes.
                        validationResult = PriceRoundDial.Round(cashPaymentTotal, 0.01m) <= PriceRoundDial.Round(docBiz.PriceTotalForPayment, 0.01m);
                    }
                }
                if (!validationResult)
                    return RuleResult.Failure(Resources.FlowPayment_ValidateFiscalCashPaymentErrorText);
            }
            return validationResult;
        }

        /// <summary>
        /// Applies a country-specific cap to the sum of selected sibling payments. It runs only
        /// when the IDocBiz parent has ValidatePriceMoneyMax set, and countries other than the two
        /// cases leave moneyMax at decimal.MinValue, which skips the check.
        /// </summary>
        static RuleResult ValidatePriceMoneyMax(object target, RuleArgs e)
        {
            bool validationResult = true;
            FlowPayment payment = target as FlowPayment;
            if (payment != null)
            {
                FlowPaymentCollection paymentCollection = payment.Parent as FlowPaymentCollection;
                string message = string.Empty;
                if (paymentCollection != null)
                {
                    IDocBiz docBiz = null;
                    if (paymentCollection.TryGetParent<IDocBiz>(out docBiz) && docBiz.ValidatePriceMoneyMax)
                    {
                        decimal moneyMax = decimal.MinValue;
                        int[] idAccountTypes = null;
                        switch (docBiz.IDCountry)
                        {
                            //CZECH/CZECH
                            case 53:
                                // The fixed limit is converted into document currency with the
                                // inverted tax rate and quantity, using the same zero and MinValue
                                // guard as the payment sums.
                                moneyMax = CurrencyRateCalc.Calculate(Money_CZK_Max, docBiz.CurrencyRateTaxRate != decimal.MinValue && docBiz.CurrencyRateTaxRate != decimal.Zero ? decimal.One / docBiz.CurrencyRateTaxRate : docBiz.CurrencyRateTaxRate, docBiz.CurrencyRateTaxQuantity);
                                message = Resources.Payment_PriceTotalInclVATAbsoluteCZKMaxValueErrorText;
                                idAccountTypes = new int[] { 10 };
                                break;
                            //SLOWAKIA/SLOWAKIA
                            case 185:
                                // IDDocType 10011 selects the lower SI limit of 1000; every other
                                // document type uses 5000. The message is formatted with the
                                // converted limit so the user sees the figure that was applied.
                                moneyMax = CurrencyRateCalc.Calculate(docBiz.IDDocType == 10011 ? Money_EUR_Max_SI : Money_EUR_Max, docBiz.CurrencyRateTaxRate != decimal.MinValue && docBiz.CurrencyRateTaxRate != decimal.Zero ? decimal.One / docBiz.CurrencyRateTaxRate : docBiz.CurrencyRateTaxRate, docBiz.CurrencyRateTaxQuantity);
                                message = string.Format(Resources.Payment_PriceTotalInclVATAbsoluteEURMaxValueErrorText, moneyMax);
                                idAccountTypes = new int[] { 10, 20, 30, 40, 70 };
                                break;
                        }

                        // moneyMax is assigned only in the two switch cases, so this also keeps
                        // idAccountTypes from being used while still null.
                        if (moneyMax != decimal.MinValue)
                        {
                            var moneyTotal = default(decimal);
                            foreach (var p in paymentCollection.Where(p => idAccountTypes.Contains(p.IDAccountType)))
                            {
                                moneyTotal += CurrencyRateCalc.Calculate(p.Price, p.CurrencyRateExchangeRate != decimal.MinValue && p.CurrencyRateExchangeRate != decimal.Zero ? decimal.One / p.CurrencyRateExchangeRate : p.CurrencyRateExchangeRate, p.CurrencyRateExchangeQuantity);
                            }
                            // Math.Abs makes the cap apply to negative totals as well, so a total
                            // of -6000 fails against a limit of 5000 just as +6000 would.
                            validationResult = Math.Abs(moneyTotal) <= moneyMax;
                        }
                    }
                }
                if (!validationResult)
                    return RuleResult.Failure(message);
            }
            return validationResult;
        }

        /// <summary>
        /// Runs only when the IDocBiz parent has ValidateFiscalSINoLoan set and IDCountry is 185.
        /// It then requires the converted sum of type-30 siblings to be exactly zero, so entries of
        /// +50 and -50 still pass.
        /// </summary>
        static RuleResult ValidateFiscalSINoLoan(object target, RuleArgs e)
        {
            bool validationResult = true;
            FlowPayment payment = target as FlowPayment;
            if (payment != null)
            {
                FlowPaymentCollection paymentCollection = payment.Parent as FlowPaymentCollection;
                if (paymentCollection != null)
                {
                    IDocBiz docBiz = null;
                    if (paymentCollection.TryGetParent<IDocBiz>(out docBiz) && docBiz.ValidateFiscalSINoLoan)
                    {
                        int[] idAccountTypes = new int[] { 30 };
                        if (docBiz.IDCountry == 185)
                        {
                            var loanTotal = default(decimal);
                            foreach (var p in paymentCollection.Where(p => idAccountTypes.Contains(p.IDAccountType)))
                            {
                                loanTotal += CurrencyRateCalc.Calculate(p.Price, p.CurrencyRateExchangeRate != decimal.MinValue && p.CurrencyRateExchangeRate != decimal.Zero ? decimal.One / p.CurrencyRateExchangeRate : p.CurrencyRateExchangeRate, p.CurrencyRateExchangeQuantity);
                            }
                            validationResult = loanTotal == decimal.Zero;
                        }
                    }
                }
                if (!validationResult)
                    return RuleResult.Failure(Resources.FlowPayment_ValidateFiscalSINoLoan);
            }
            return validationResult;
        }

        /// <summary>
        /// Applies only to cash payments in the Paid role. It is skipped when IndivisiblePrice is
        /// unset, zero or 0.01, or Price is unset or zero. On failure it returns a formatted
        /// string, relying on RuleResult accepting a string as a failure.
        /// </summary>
        static RuleResult ValidateIndivisiblePrice(object target, RuleArgs e)
        {
            bool validationResult = true;
            FlowPayment payment = target as FlowPayment;
            if (payment != null && payment.IDAccountType == (int)AccountType.Cash && payment.IDAccountRole == (int)FlowPaymentAccountRole.Paid
                                && payment.IndivisiblePrice != decimal.MinValue && payment.IndivisiblePrice != 0.01m && payment.IndivisiblePrice != decimal.Zero && payment.Price != decimal.MinValue && payment.Price != decimal.Zero)
            {
                decimal coinsPerUnit = decimal.One / payment.IndivisiblePrice;
                // Rounds Price to a whole number of units and converts back. With IndivisiblePrice
                // 0.05 and Price 10.03: 10.03/0.05 = 200.6 rounds to 201, coinsPerUnit is 20, and
                // 201/20 = 10.05, which differs from 10.03, so the rule fails. A Price of 10.05
                // passes.
                validationResult = Math.Round(payment.Price / payment.IndivisiblePrice, MidpointRounding.AwayFromZero) / coinsPerUnit == payment.Price;
                if (!validationResult)
                    return string.Format(Resources.FlowPayment_ValidateIndivisiblePrice, payment.IndivisiblePrice, payment.CurrencyCode);
            }
            return validationResult;
        }

        /// <summary>
        /// Account types for which VarSymb must be filled; ValidateVarSymb reads it on every check.
        /// </summary>
        private static readonly int[] obligatoryVarSymbAccountTypeList = new[] { (int)AccountType.CreditCard, (int)AccountType.Cheque, (int)AccountType.Loan, (int)AccountType.Deposit, (int)AccountType.Account, (int)AccountType.Compensation };
        static RuleResult ValidateVarSymb(object target, RuleArgs e)
        {
            bool validationResult = true;
            FlowPayment payment = target as FlowPayment;
            if (payment != null)
            {
                // Null or empty VarSymb fails only for the listed types; a whitespace-only value
                // passes.
                validationResult = !obligatoryVarSymbAccountTypeList.Contains(payment.IDAccountType) || !string.IsNullOrEmpty(payment.VarSymb);
                if (!validationResult)
                    return RuleResult.Failure(Resources.FlowPayment_ValidateVarSymbErrorText);
            }
            return validationResult;
        }

        #endregion
        #endregion

        #region Factory Methods

        /// <summary>
        /// Credit-card payments are handed to FlowPaymentCard.New unless ignoreAccountType is true,
        /// which forces a plain FlowPayment. The debt list and indivisible price go through the
        /// Criteria constructor that leaves ForcedBanknote false.
        /// </summary>
        internal static FlowPayment New(int idFlow, int idAccountType, int idAccountRole, int idAccount, string accountName, int idCurrency,
                        decimal price, bool noDisclose, int idCurrencyRateExchange, decimal currencyRateExchangeRate, int currencyRateExchangeQuantity, FlowDebtInfo[] flowDebtList = null, bool ignoreAccountType = false, IDocBiz docBiz = null, decimal indivisiblePrice = decimal.MinValue)
        {
            if (idAccountType == (int)AccountType.CreditCard && !ignoreAccountType)
            {
                return FlowPaymentCard.New(idFlow, idAccountType, idAccountRole, idAccount, accountName, idCurrency,
                        price, noDisclose, idCurrencyRateExchange, currencyRateExchangeRate, currencyRateExchangeQuantity, flowDebtList, indivisiblePrice);
            }
            else
            {
                return New(new Criteria(idFlow, idAccountType, idAccountRole, idAccount, accountName, idCurrency,
                        price, noDisclose, idCurrencyRateExchange, currencyRateExchangeRate, currencyRateExchangeQuantity, flowDebtList, ignoreAccountType, indivisiblePrice));
            }
        }

        /// <summary>
        /// Builds a banknote-based payment: it takes a banknote list instead of a price, and its
        /// Criteria sets ForcedBanknote true, which makes Price read-only afterwards.
        /// </summary>
        internal static FlowPayment New(int idFlow, int idAccountType, int idAccountRole, int idAccount, string accountName, int idCurrency,
                        bool noDisclose, int idCurrencyRateExchange, decimal currencyRateExchangeRate, int currencyRateExchangeQuantity, Tuple<int /*IDDocCashBanknote*/, int /*BanknotePieceCount */>[] banknoteList, FlowDebtInfo[] flowDebtList = null, decimal indivisiblePrice = decimal.MinValue)
        {
            // These five account types are rejected with InvalidOperationException before any
            // object is built.
            switch (idAccountType)
            {
                case 20:
                case 30:
                case 70:
                case 80:
                case 90:
                    throw new InvalidOperationException("Invalid account type");
            }
            return New(new Criteria(idFlow, idAccountType, idAccountRole, idAccount, accountName, idCurrency,
                        noDisclose, idCurrencyRateExchange, currencyRateExchangeRate, currencyRateExchangeQuantity, banknoteList, flowDebtList, indivisiblePrice));
        }

        /// <summary>
        /// Shared by both public factories, so every new payment is initialised through Create,
        /// which a derived class may override.
        /// </summary>
        private static FlowPayment New(Criteria criteria)
        {
            FlowPayment payment = new FlowPayment();
            payment.Create(criteria);
            return payment;
        }

        /// <summary>
        /// The three casts unbox map columns to int, so a row where any of them is missing or not
        /// an int throws before the payment is built.
        /// </summary>
        internal static FlowPayment Get(DataMap map)
        {
            var idAccountType = (int)map["IDAccountType"];
            var idAccountTarget = (int)map["IDAccountTarget"];
            var idLoanCompanyProduct = (int)map["IDLoanCompanyProduct"];

            return new FlowPayment(map);
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Carries the factory arguments into Create. Its setters are private and use LoadProperty,
        /// so values are fixed by the constructors; the class is serializable so it can be passed
        /// as a whole.
        /// </summary>
        [Serializable]
        protected class Criteria : CriteriaBase<Criteria>
        {

            #region Properties

            private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
            public int IDFlow
            {
                get { return ReadProperty(IDFlowProperty); }
                private set { LoadProperty(IDFlowProperty, value); }
            }

            private static IPropertyInfo<int> IDAccountTypeProperty = RegisterProperty<int>(p => p.IDAccountType);
            public int IDAccountType
            {
                get { return ReadProperty(IDAccountTypeProperty); }
                private set { LoadProperty(IDAccountTypeProperty, value); }
            }

            private static IPropertyInfo<int> IDAccountRoleProperty = RegisterProperty<int>(p => p.IDAccountRole);
            public int IDAccountRole
            {
                get { return ReadProperty(IDAccountRoleProperty); }
                private set { LoadProperty(IDAccountRoleProperty, value); }
            }

            private static IPropertyInfo<int> IDAccountProperty = RegisterProperty<int>(p => p.IDAccount);
            public int IDAccount
            {
                get { return ReadProperty(IDAccountProperty); }
                private set { LoadProperty(IDAccountProperty, value); }
            }

            private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
            public int IDCurrency
            {
                get { return ReadProperty(IDCurrencyProperty); }
                private set { LoadProperty(IDCurrencyProperty, value); }
            }

            private static IPropertyInfo<decimal> PriceProperty = RegisterProperty<decimal>(p => p.Price);
            public decimal Price
            {
                get { return ReadProperty(PriceProperty); }
                private set { LoadProperty(PriceProperty, value); }
            }

            private static IPropertyInfo<string> AccountNameProperty = RegisterProperty<string>(p => p.AccountName);
            public string AccountName
            {
                get { return ReadProperty(AccountNameProperty); }
                private set { LoadProperty(AccountNameProperty, value); }
            }

            private static IPropertyInfo<bool> NoDiscloseProperty = RegisterProperty<bool>(p => p.NoDisclose);
            public bool NoDisclose
            {
                get { return ReadProperty(NoDiscloseProperty); }
                private set { LoadProperty(NoDiscloseProperty, value); }
            }

            private static IPropertyInfo<int> IDCurrencyRateExchangeProperty = RegisterProperty<int>(p => p.IDCurrencyRateExchange);
            public int IDCurrencyRateExchange
            {
                get { return ReadProperty(IDCurrencyRateExchangeProperty); }
                private set { LoadProperty(IDCurrencyRateExchangeProperty, value); }
            }

            private static IPropertyInfo<decimal> CurrencyRateExchangeRateProperty = RegisterProperty<decimal>(p => p.CurrencyRateExchangeRate);
            public decimal CurrencyRateExchangeRate
            {
                get { return ReadProperty(CurrencyRateExchangeRateProperty); }
                private set { LoadProperty(CurrencyRateExchangeRateProperty, value); }
            }

            private static IPropertyInfo<int> CurrencyRateExchangeQuantityProperty = RegisterProperty<int>(p => p.CurrencyRateExchangeQuantity);
            public int CurrencyRateExchangeQuantity
            {
                get { return ReadProperty(CurrencyRateExchangeQuantityProperty); }
                private set { LoadProperty(CurrencyRateExchangeQuantityProperty, value); }
            }

            private static IPropertyInfo<Tuple<int, int>[]> BanknoteListProperty = RegisterProperty<Tuple<int, int>[]>(p => p.BanknoteList);
            public Tuple<int, int>[] BanknoteList
            {
                get { return ReadProperty(BanknoteListProperty); }
                private set { LoadProperty(BanknoteListProperty, value); }
            }

            private static IPropertyInfo<FlowDebtInfo[]> FlowDebtListProperty = RegisterProperty<FlowDebtInfo[]>(p => p.FlowDebtList);
            public FlowDebtInfo[] FlowDebtList
            {
                get { return ReadProperty(FlowDebtListProperty); }
                private set { LoadProperty(FlowDebtListProperty, value); }
            }

            private static IPropertyInfo<bool> ForcedBanknoteProperty = RegisterProperty<bool>(p => p.ForcedBanknote);
            public bool ForcedBanknote
            {
                get { return ReadProperty(ForcedBanknoteProperty); }
                private set { LoadProperty(ForcedBanknoteProperty, value); }
            }

            private static IPropertyInfo<bool> IgnoreAccountTypeProperty = RegisterProperty<bool>(p => p.IgnoreAccountType);
            public bool IgnoreAccountType
            {
                get { return ReadProperty(IgnoreAccountTypeProperty); }
                private set { LoadProperty(IgnoreAccountTypeProperty, value); }
            }

            private static IPropertyInfo<decimal> IndivisiblePriceProperty = RegisterProperty<decimal>(p => p.IndivisiblePrice);
            public decimal IndivisiblePrice
            {
                get { return ReadProperty(IndivisiblePriceProperty); }
                private set { LoadProperty(IndivisiblePriceProperty, value); }
            }

            #endregion

            /// <summary>
            /// Price-based constructor: stores the price, sets ForcedBanknote false and records
            /// IgnoreAccountType. BanknoteList is left unset.
            /// </summary>
            public Criteria(int idFlow, int idAccountType, int idAccountRole, int idAccount, string accountName, int idCurrency,
                        decimal price, bool noDisclose, int idCurrencyRateExchange, decimal currencyRateExchangeRate, int currencyRateExchangeQuantity, FlowDebtInfo[] flowDebtList = null, bool ignoreAccountType = false, decimal indivisiblePrice = decimal.MinValue)
            {
                this.IDFlow = idFlow;
                this.IDAccountType = idAccountType;
                this.IDAccountRole = idAccountRole;
                this.IDAccount = idAccount;
                this.AccountName = accountName;
                this.IDCurrency = idCurrency;
                this.Price = price;
                this.NoDisclose = noDisclose;
                this.IDCurrencyRateExchange = idCurrencyRateExchange;
                this.CurrencyRateExchangeRate = currencyRateExchangeRate;
                this.CurrencyRateExchangeQuantity = currencyRateExchangeQuantity;
                this.FlowDebtList = flowDebtList;
                this.ForcedBanknote = false;
                this.IgnoreAccountType = ignoreAccountType;
                this.IndivisiblePrice = indivisiblePrice;
            }

            /// <summary>
            /// Banknote-based constructor: stores the banknote list and sets ForcedBanknote true.
            /// It never sets Price or IgnoreAccountType, so both keep whatever the property system
            /// holds by default.
            /// </summary>
            public Criteria(int idFlow, int idAccountType, int idAccountRole, int idAccount, string accountName, int idCurrency,
                        bool noDisclose, int idCurrencyRateExchange, decimal currencyRateExchangeRate, int currencyRateExchangeQuantity, Tuple<int /*IDDocCashBanknote*/, int /*BanknotePieceCount */>[] banknoteList = null, FlowDebtInfo[] flowDebtList = null, decimal indivisiblePrice = decimal.MinValue)
            {
                this.IDFlow = idFlow;
                this.IDAccountType = idAccountType;
                this.IDAccountRole = idAccountRole;
                this.IDAccount = idAccount;
                this.AccountName = accountName;
                this.IDCurrency = idCurrency;
                this.NoDisclose = noDisclose;
                this.IDCurrencyRateExchange = idCurrencyRateExchange;
                this.CurrencyRateExchangeRate = currencyRateExchangeRate;
                this.CurrencyRateExchangeQuantity = currencyRateExchangeQuantity;
                this.BanknoteList = banknoteList;
                this.FlowDebtList = flowDebtList;
                this.ForcedBanknote = true;
                this.IndivisiblePrice = indivisiblePrice;
            }

            #region Serialization

            /// <summary>
            /// Lets serialization rebuild the criteria through the base class.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            #endregion
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Used by Get; Fetch leaves the object read-only and marked old.
        /// </summary>
        protected FlowPayment(DataMap map)
        {
            Fetch(map);
        }

        protected FlowPayment() { }

        protected FlowPayment(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Loads every value from the criteria and assigns a fresh negative IDFlowDebt. Rules are
        /// checked once, at the end, so no cross-field rule sees a half-loaded payment. Price is
        /// loaded last, after the account type, currency, rates and indivisible price the Price
        /// rules read.
        /// </summary>
        protected virtual void Create(Criteria criteria)
        {
            LoadProperty(IDFlowDebtProperty, --_lastNewIDFlowPayment);
            LoadProperty(IDFlowProperty, criteria.IDFlow);
            LoadProperty(IDAccountTypeProperty, criteria.IDAccountType);
            LoadProperty(IDAccountRoleProperty, criteria.IDAccountRole);
            LoadProperty(IDAccountProperty, criteria.IDAccount);
            LoadProperty(AccountNameProperty, criteria.AccountName);
            LoadProperty(IDCurrencyProperty, criteria.IDCurrency);
            LoadProperty(ForcedBanknoteProperty, criteria.ForcedBanknote);
            LoadProperty(NoDiscloseProperty, criteria.NoDisclose);
            LoadProperty(IDCurrencyRateExchangeProperty, criteria.IDCurrencyRateExchange);
            LoadProperty(CurrencyRateExchangeRateProperty, criteria.CurrencyRateExchangeRate);
            LoadProperty(CurrencyRateExchangeQuantityProperty, criteria.CurrencyRateExchangeQuantity);
            LoadProperty(FlowDebtListProperty, criteria.FlowDebtList);
            LoadProperty(IndivisiblePriceProperty, criteria.IndivisiblePrice);
            LoadProperty(PriceProperty, criteria.Price);

            ValidationRules.CheckRules();
        }
        #endregion

        #region Data Access
        /// <summary>
        /// Fetch from data query results
        /// </summary>
        /// <param name="map"></param>
        protected void Fetch(DataMap map)
        {
            // Generic fetch skips FlowDebtList and PaymentLeftPrice, whose metadata exclude fetch;
            // the debt list is filled from XML next.
            this.FetchValues(map);

            LoadProperty(FlowDebtListProperty, FlowDebtInfo.ParseFromXml(map["FlowAffectedList"] as string));
            // Each debt entry's price is negated after parsing, so an entry read as 40 is held as
            // -40; PriceTotal then sums these negated values.
            foreach (var f in FlowDebtList)
            {
                f.Price = f.Price * -1;
            }

            IsReadOnly = true;
            MarkOld();
        }

        /// <summary>
        /// Update in data source
        /// </summary>
        internal virtual void Update()
        {
            // Nothing is written and no parent is notified when neither this payment nor anything
            // it owns is dirty.
            if (!IsDirty)
                return;

            if (IsSelfDirty)
            {
                DataMap keys = new DataMap();
                // The debt list goes to the stored procedure as an XML string under
                // FlowAffectedList, and the same map is read back after the call.
                keys.Add(new DataMapping("FlowAffectedList", typeof(string)), FlowDebtInfo.FormatToXml(FlowDebtList).ToString());

                //Insert/Update
                this.Update("pFlowPayment_IU", keys, -1, true);

                // When the call leaves a FlowAffectedList value in the map, the list is reloaded
                // from it. Unlike Fetch, this reload does not negate the prices.
                if (keys["FlowAffectedList"] != null)
                    LoadProperty(FlowDebtListProperty, FlowDebtInfo.ParseFromXml(keys["FlowAffectedList"].ToString()));
            }
            FlowForDebtPaymentCollection flowForDebtPaymentCollection;
            // Notifying the owning FlowForDebtPaymentCollection happens even when only child data
            // was dirty, so the parent can react to every save.
            if (TryGetParent<FlowForDebtPaymentCollection>(out flowForDebtPaymentCollection))
            {
                flowForDebtPaymentCollection.OnFlowPaymentUpdatedDeleted(this);
            }

            IsReadOnly = true;
            MarkOld();
        }

        /// <summary>
        /// Only saved payments with a non-zero price do anything: instead of removing the row, they
        /// write a reversing entry. A price of 300 is reloaded as -300, each debt entry is rebuilt
        /// with its price negated, and Update saves it. New or zero-price payments are left
        /// untouched.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsNew && Price != decimal.Zero)
            {
                LoadProperty<decimal>(PriceProperty, Price * -1);
                // FlowDebtList must be non-null here, because Select is called on it directly.
                LoadProperty<FlowDebtInfo[]>(FlowDebtListProperty, FlowDebtList.Select(f => new FlowDebtInfo(f.IDFlow, f.IDCurrency, f.Price * -1, f.IDFlowDebt, int.MinValue)).ToArray());
                Update();
            }
        }
        #endregion
    }
}
