/*
 * Represents one line of a payment order (a name, an integer unit price and a decimal quantity)
 * tied to its order by IDPaymentOrder. Items are made only through the internal factories. New
 * gives a fresh item with a temporary negative key and its rules already checked. Get builds one
 * from a data row and marks it as already stored. The owning collection sets IDPaymentOrder
 * through the internal setter and calls Update to write changed items with the
 * pPaymentOrderItem_IU procedure.
 */
namespace VELVITO.Library.Payment
{
    using AvalancheX;
    using BRATEREX.Library.Properties;
    using System;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using BRATEREX;
    using AvalancheX.Security;
    using AvalancheX.Validation;
    using Newtonsoft.Json.Linq;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Serialization;
    using AvalancheX.Services;
    using AvalancheX.Transport;
    using AvalancheX.Transport.Client;

    [Serializable]
    public sealed class PaymentOrderItem : BusinessBase<PaymentOrderItem>
    {
        #region Business Properties and Methods

        /// <summary>
        /// Static counter shared by every item in the process. Create decrements it before use, so
        /// new items receive -1, -2, -3 and so on across all orders, and each unsaved item gets its
        /// own key.
        /// </summary>
        private static int _lastNewIDPaymentOrderItem;

        #region Properties

        /// <summary>
        /// Marked as the key. It has only a getter, so its value comes from Create or from the
        /// fetched row.
        /// </summary>
        private static IPropertyInfo<int> IDPaymentOrderItemProperty = RegisterProperty<int>(p => p.IDPaymentOrderItem, new IPropertyMetadata[]{new PropertyMetadata.Key()} );
        public int IDPaymentOrderItem => ReadProperty(IDPaymentOrderItemProperty);

        private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder );
        public int IDPaymentOrder
        {
            get => ReadProperty(IDPaymentOrderProperty); 
            // Internal so that the owning collection can push a changed parent ID into every item.
            internal set => LoadProperty(IDPaymentOrderProperty, value);
        }
        
        private static IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, Resources.PaymentOrderItem_Name);
        public string Name
        {
            get => ReadProperty(NameProperty); 
            set => SetProperty(NameProperty, value);
        }
        
        private static IPropertyInfo<int> UnitPriceProperty = RegisterProperty<int>(p => p.UnitPrice, Resources.PaymentOrderItem_UnitPrice);
        public int UnitPrice
        {
            get => ReadProperty(UnitPriceProperty); 
            set => SetProperty(UnitPriceProperty, value);
        }
        
        private static IPropertyInfo<decimal> QuantityProperty = RegisterProperty<decimal>(p => p.Quantity, Resources.PaymentOrderItem_Quantity);
        public decimal Quantity
        {
            get => ReadProperty(QuantityProperty); 
            set => SetProperty(QuantityProperty, value);
        }
        #endregion

        #region Validation Rules
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(NameProperty));
            // Name must be present and at most 255 characters long.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NameProperty, 255));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(UnitPriceProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(QuantityProperty));
        }
        #endregion

        #endregion

        #region Factory
        /// <summary>
        /// Creates a new item for the given order. Adding it to a list is left to the collection's
        /// AddNew.
        /// </summary>
        internal static PaymentOrderItem New(int idPaymentOrder)
        {
            var criteria = new Criteria(idPaymentOrder);
            var returnValue = new PaymentOrderItem();
            returnValue.Create(criteria);
            return returnValue;
        }

        /// <summary>
        /// Used as the row mapper when the collection loads its items, with one call per returned
        /// row.
        /// </summary>
        internal static PaymentOrderItem Get(DataMap map) => new PaymentOrderItem(map);
        #endregion

        #region Constructors
        private PaymentOrderItem(DataMap map)
        {
            Fetch(map);
        }
        private PaymentOrderItem()
        {
            /* Require use of factory methods */
        }
        private PaymentOrderItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            /* do nothing - deserialization constructor*/
        }
        #endregion

        #region Data Access

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder);
            public int IDPaymentOrder
            {
                get => ReadProperty(IDPaymentOrderProperty);
                private set => LoadProperty(IDPaymentOrderProperty, value);
            }
            public Criteria(int idPaymentOrder) => IDPaymentOrder = idPaymentOrder;
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { /* do nothing - deserialization constructor*/ }
        }
        private void Create(Criteria criteria)
        {
            // The compound assignment stores the decremented counter and passes that same value
            // in. With the counter at -2, this item gets -3 and the counter becomes -3.
            LoadProperty(IDPaymentOrderItemProperty, _lastNewIDPaymentOrderItem -= 1);
            LoadProperty(IDPaymentOrderProperty, criteria.IDPaymentOrder);
            // Runs the rules at once, so a new item with no Name reports itself invalid before any
            // edit.
            CheckRules();
        }
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            // Marks the loaded item as existing and clean, so Update skips it until a property
            // changes.
            MarkOld();
        }
        internal void Update()
        {
            if (!IsDirty) return;
            if (IsSelfDirty)
            {
                Update("pPaymentOrderItem_IU", -1);
            }
            // Clears the dirty state after saving, so a second Update does not write the same
            // values again.
            MarkOld();
        }
        #endregion
    }
}
