/*
 * Represents one payment transaction belonging to a payment order, as a child object whose values
 * live in framework-registered properties. New instances come from New, which loads a negative
 * temporary key, the parent order id, an initial state value of 1, the current user and the
 * creation time. Existing ones come from Get, which copies a DataMap row and marks the object old.
 * The owning collection later calls Update, which inserts or updates the row through stored
 * procedures and then saves the optional extension object held in IPaymentOrderTransStateEx.
 * Payment method, client order id, currency and amount can only be written while the object is
 * still new.
 */
using System;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;

using BRATEREX.Library.Properties;
using AvalancheX.Components;

namespace VELVITO.Library.Payment
{

    /// <summary>
    /// PaymentOrderTrans (Editable child object)
    /// </summary>

    [Serializable]
    public sealed class PaymentOrderTrans : BusinessBase<PaymentOrderTrans>
    {
        #region Properties

        #region Identity

        /// <summary>
        /// Key property with no setter, so it is filled only by Create (a negative temporary value)
        /// or by FetchValues from a data row.
        /// </summary>
        private static IPropertyInfo<int> IDPaymentOrderTransProperty = RegisterProperty<int>(p => p.IDPaymentOrderTrans, new PropertyMetadata.Key());
        public int IDPaymentOrderTrans
        {
            get { return ReadProperty<int>(IDPaymentOrderTransProperty); }
        }

        #endregion

        #region IDPaymentOrder

        private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder, new PropertyMetadata.Update(false));
        public int IDPaymentOrder
        {
            get { return ReadProperty<int>(IDPaymentOrderProperty); }
            // Internal setter, so only code in this library, such as the owning collection when
            // its own IDPaymentOrder changes, can re-point the child to another order.
            internal set { SetProperty<int>(IDPaymentOrderProperty, value); }
        }

        #endregion

        #region IDPaymentOrderTransState

        private static IPropertyInfo<int> IDPaymentOrderTransStateProperty = RegisterProperty<int>(p => p.IDPaymentOrderTransState, Resources.PaymentOrderTrans_IDPaymentOrderTransState, new PropertyMetadata.Insert(false));
        public int IDPaymentOrderTransState
        {
            get { return ReadProperty<int>(IDPaymentOrderTransStateProperty); }
            set { SetProperty<int>(IDPaymentOrderTransStateProperty, value); }
        }

        #endregion

        #region IDPaymentMethod

        private static IPropertyInfo<int> IDPaymentMethodProperty = RegisterProperty<int>(p => p.IDPaymentMethod, Resources.PaymentOrderTrans_IDPaymentMethod, new PropertyMetadata.Update(false));
        public int IDPaymentMethod
        {
            get { return ReadProperty<int>(IDPaymentMethodProperty); }
            set { SetProperty<int>(IDPaymentMethodProperty, value); }
        }

        #endregion

        #region ClientOrderID

        private static IPropertyInfo<string> ClientOrderIDProperty = RegisterProperty<string>(p => p.ClientOrderID, Resources.PaymentOrderTrans_ClientOrderID, new PropertyMetadata.Update(false));
        public string ClientOrderID
        {
            get { return ReadProperty<string>(ClientOrderIDProperty); }
            set { SetProperty(ClientOrderIDProperty, value); }
        }

        #endregion

        #region IDCurrency

        private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, Resources.PaymentOrderTrans_IDCurrency, new PropertyMetadata.Update(false));
        public int IDCurrency
        {
            get { return ReadProperty<int>(IDCurrencyProperty); }
            set { SetProperty<int>(IDCurrencyProperty, value); }
        }

        #endregion

        #region TotalAmount

        /// <summary>
        /// The amount is kept as an integer count of hundredths; DecimalTotalAmount converts it.
        /// </summary>
        private static IPropertyInfo<int> TotalAmountProperty = RegisterProperty<int>(p => p.TotalAmount, Resources.PaymentOrderTrans_TotalAmount, new PropertyMetadata.Update(false));
        public int TotalAmount
        {
            get { return ReadProperty<int>(TotalAmountProperty); }
            set { SetProperty<int>(TotalAmountProperty, value); }
        }

        public decimal DecimalTotalAmount
        {
            // int.MinValue acts as an unset marker and maps to decimal.MinValue. Otherwise the
            // value is cast to decimal before dividing, so 12345 becomes 123.45 rather than being
            // truncated to 123.
            get { return this.TotalAmount == int.MinValue ? decimal.MinValue : (decimal)this.TotalAmount / 100; }
        }
        #endregion

        #region IDUserCreate

        private static IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, Resources.PaymentOrderTrans_IDUserCreate, new PropertyMetadata.Update(false));
        public int IDUserCreate
        {
            get { return ReadProperty<int>(IDUserCreateProperty); }
        }

        #endregion

        #region CreateTime

        private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.PaymentOrderTrans_CreateTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public DateTime CreateTime
        {
            get { return ReadProperty<DateTime>(CreateTimeProperty); }
        }

        #endregion

        #region ProviderOrderID

        private static IPropertyInfo<string> ProviderOrderIDProperty = RegisterProperty<string>(p => p.ProviderOrderID, Resources.PaymentOrderTrans_ProviderOrderID, new PropertyMetadata.Insert(false));
        public string ProviderOrderID
        {
            get { return ReadProperty<string>(ProviderOrderIDProperty); }
            set { SetProperty(ProviderOrderIDProperty, value); }
        }

        #endregion

        #region CustomerIP

        private static IPropertyInfo<string> CustomerIPProperty = RegisterProperty<string>(p => p.CustomerIP, Resources.PaymentOrderTrans_CustomerIP, new PropertyMetadata.Update(false));
        public string CustomerIP
        {
            get { return ReadProperty<string>(CustomerIPProperty); }
            set { SetProperty(CustomerIPProperty, value); }
        }

        #endregion

        #region ReceiptTime

        private static IPropertyInfo<DateTime> ReceiptTimeProperty = RegisterProperty<DateTime>(p => p.ReceiptTime, Resources.PaymentOrderTrans_ReceiptTime, new PropertyMetadata.Insert(false));
        public DateTime ReceiptTime
        {
            get { return ReadProperty<DateTime>(ReceiptTimeProperty); }
            set { SetProperty(ReceiptTimeProperty, value); }
        }

        #endregion

        #region ProviderTransID

        private static IPropertyInfo<string> ProviderTransIDProperty = RegisterProperty<string>(p => p.ProviderTransID, Resources.PaymentOrderTrans_ProviderTransID, new PropertyMetadata.Insert(false));
        public string ProviderTransID
        {
            get { return ReadProperty<string>(ProviderTransIDProperty); }
            set { SetProperty(ProviderTransIDProperty, value); }
        }

        #endregion


        #region IPaymentOrderTransStateEx

        /// <summary>
        /// Holds an optional extension object implementing IPaymentOrderTransEx; Update saves it
        /// after this object's own row whenever it is not null.
        /// </summary>
        private static IPropertyInfo<IPaymentOrderTransEx> IPaymentOrderTransStateExProperty = RegisterProperty<IPaymentOrderTransEx>(p => p.IPaymentOrderTransStateEx,
                                                                                                                                      new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public IPaymentOrderTransEx IPaymentOrderTransStateEx
        {
            get { return ReadProperty<IPaymentOrderTransEx>(IPaymentOrderTransStateExProperty); }
            // Uses LoadProperty, unlike the other setters here, which call SetProperty.
            set { LoadProperty<IPaymentOrderTransEx>(IPaymentOrderTransStateExProperty, value); }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// These flags compare raw state values. A new object starts at 1 (see Create), so all
        /// three are false until the state is changed or a row is loaded.
        /// </summary>
        public bool IsProcessing => this.IDPaymentOrderTransState == 3;
        public bool IsApproved => this.IDPaymentOrderTransState == 4;
        /// <summary>
        /// Value 4 counts both as approved and as final, so IsApproved implies
        /// HasFinalPaymentOrderTransState but not the reverse: 5 is final without being approved.
        /// </summary>
        public bool HasFinalPaymentOrderTransState => this.IDPaymentOrderTransState == 4 || this.IDPaymentOrderTransState == 5;

        #endregion


        #region Overloads - Value properties

        /// <summary>
        /// Makes payment method, client order id, currency and amount writable only while IsNew
        /// holds. Once Fetch or Update calls MarkOld, these four report false even where the base
        /// would allow writing. Every other property defers to the base answer.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(IDPaymentMethod):
                case nameof(ClientOrderID):
                case nameof(IDCurrency):
                case nameof(TotalAmount):
                    return IsNew && base.CanWriteProperty(propertyName);
                default:
                    return base.CanWriteProperty(propertyName);
            }
        }

        #endregion

        #region Extended business rules

        /// <summary>
        /// Rules which apply to all business object instances and are client and server side.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // Required-value rules cover the state, method, currency, amount, creating user and
            // creation time; the length rules bound the string properties to 255 or 50 characters.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDPaymentOrderTransStateProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDPaymentMethodProperty));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ClientOrderIDProperty, 255));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDCurrencyProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(TotalAmountProperty));
            // IDUserCreate and CreateTime have no public setter, so these two rules are met only
            // by the values Create loads or by the fetched row.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDUserCreateProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<DateTime>, new RuleArgs(CreateTimeProperty));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ProviderOrderIDProperty, 255));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CustomerIPProperty, 50));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ProviderTransIDProperty, 50));
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Called by the owning collection's AddNew with its current order id; the private Criteria
        /// only carries that id into Create.
        /// </summary>
        internal static PaymentOrderTrans New(int idPaymentOrder)
        {
            var savedObject = new PaymentOrderTrans();
            savedObject.Create(new Criteria(idPaymentOrder));
            return savedObject;
        }

        /// <summary>
        /// Passed as a row mapper to the collection's Fetch, producing one child per returned
        /// DataMap.
        /// </summary>
        internal static PaymentOrderTrans Get(DataMap map)
        {
            return new PaymentOrderTrans(map);
        }

        #endregion

        #region Constructors

        PaymentOrderTrans(DataMap map)
        {
            this.Fetch(map);
        }

        PaymentOrderTrans()
        {
            // require use of factory methods
        }


        private PaymentOrderTrans(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region Criteria

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder);
            public int IDPaymentOrder
            {
                get { return ReadProperty<int>(IDPaymentOrderProperty); }
                private set { LoadProperty<int>(IDPaymentOrderProperty, value); }
            }

            public Criteria(int idPaymentOrder)
            {
                this.IDPaymentOrder = idPaymentOrder;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }

        #endregion

        #region Data Access


        /// <summary>
        /// Shared by all instances in the process; it counts downward from zero.
        /// </summary>
        private static int _lastNewIDPaymentOrderTrans;

        private void Create(Criteria criteria)
        {
            // Pre-decrement gives -1 to the first new object, -2 to the next and so on. Each
            // temporary key is therefore negative and differs from every earlier one in the same
            // process.
            LoadProperty(IDPaymentOrderTransProperty, --_lastNewIDPaymentOrderTrans);
            LoadProperty(IDPaymentOrderProperty, criteria.IDPaymentOrder);
            // Starting state value; none of IsProcessing, IsApproved or
            // HasFinalPaymentOrderTransState match it.
            LoadProperty(IDPaymentOrderTransStateProperty, 1);
            LoadProperty(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);
            LoadProperty(CreateTimeProperty, DateTimeSupport.CESTNow);
        }

        private void Fetch(DataMap map)
        {
            // FetchValues copies the row's values. MarkOld then flags the object as existing, so a
            // later Update takes the update procedure and CanWriteProperty locks the four
            // creation-only properties.
            this.FetchValues(map);
            this.MarkOld();
        }

        #endregion

        #region Update

        internal void Update()
        {
            // Nothing changed in this object or in its extension, so no database call is made.
            if (!this.IsDirty)
                return;
            // IsSelfDirty covers only this object's own properties. When only the extension
            // changed, the row procedures are skipped and just the extension is saved.
            if (this.IsSelfDirty)
            {
                // New objects go to the insert procedure. Existing ones go to the update
                // procedure, which also receives the current user's id as IDUser.
                if (this.IsNew)
                    Update<PaymentOrderTrans>("pPaymentOrderTrans_I", 
                        forceUpdates: true);
                else
                    Update<PaymentOrderTrans>("pPaymentOrderTrans_U", new DataMap 
                        { 
                            { "IDUser", ApplicationContext.User.Identity.IDUser }
                        }, 
                        forceUpdates: true);
            }
            // The extension is saved after this object's own row.
            if (this.IPaymentOrderTransStateEx != null)
                this.IPaymentOrderTransStateEx.Update();
            // Once marked old, a second Update with no new changes returns at the first check, and
            // the next save of this object takes the update branch.
            this.MarkOld();
        }

        #endregion
    }

}
