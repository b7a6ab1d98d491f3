namespace VELVITO.Library.Item
{
    using System;
    using System.Runtime.Serialization;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Transport.Client;
    using AvalancheX.Validation;
    using VECTON.Library.Properties;

    /// <summary>
    ///     Contact data mapping on data level of items.
    /// </summary>
    [Serializable]
    public sealed class ItemContact : BusinessBase<ItemContact>
    {
        /// <summary>
        /// Counts down from zero, so every unsaved row gets its own negative key (-1, -2, ...) that
        /// cannot collide with a stored positive key. It is shared by all instances in the process
        /// and is not thread-safe.
        /// </summary>
        private static int _lastNewIDItemContact;

        /// <summary>
        ///     Register the IDItemContact property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDItemContactProperty = RegisterProperty<int>(p => p.IDItemContact,
           new PropertyMetadata.Key());

        /// <summary>
        ///     Register the IDItem property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem,
            new PropertyMetadata.Key());

        /// <summary>
        ///     Register the IDContact property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int> (p => p.IDContact, VECTON.Library.Properties.Resources.ItemContact_IDContact);

        /// <summary>
        ///     Register the ItemContactCode property.
        /// </summary>
        private static readonly IPropertyInfo<string> ItemContactCodeProperty = RegisterProperty<string>(
            p => p.ItemContactCode, VECTON.Library.Properties.Resources.ItemContact_Code,
            new PropertyMetadata.Mapping("Code"));

        /// <summary>
        ///     Register the IndivisibleAmount property.
        /// </summary>
        private static readonly IPropertyInfo<decimal> IndivisibleAmountProperty = RegisterProperty<decimal>(
            p => p.IndivisibleAmount, VECTON.Library.Properties.Resources.ItemUnit_IndivisibleAmount);

        /// <summary>
        ///     Register the ContactName property.
        /// </summary>
        private static readonly IPropertyInfo<string> ContactNameProperty = RegisterProperty<string>(
            p => p.ContactName, VECTON.Library.Properties.Resources.ItemContact_IDContact,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update());

        /// <summary>
        ///     Identifies the item contact row.
        /// </summary>
        public int IDItemContact
        {
            get { return ReadProperty<int>(IDItemContactProperty); }
        }

        /// <summary>
        ///     Gets or sets the <see cref="IDItem" /> for the current selection.
        /// </summary>
        /// <value>
        ///     A <see cref="System.Int32"/> containing the <see cref="IDItem" /> value.
        /// </value>
        public int IDItem
        {
            get { return ReadProperty(IDItemProperty); }
            // Internal so that only the owning collection can move a row to another item and keep
            // all rows on one IDItem.
            internal set { SetProperty(IDItemProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the <see cref="IDContact" /> for the current selection.
        /// </summary>
        /// <value>
        ///     A <see cref="System.Int32"/> containing the <see cref="IDContact" /> value.
        /// </value>
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
            set { SetProperty(IDContactProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the <see cref="ItemContactCode" /> for the current selection.
        /// </summary>
        /// <value>
        ///     A <see cref="System.String"/> containing the <see cref="ItemContactCode" /> value.
        /// </value>
        public string ItemContactCode
        {
            get { return ReadProperty(ItemContactCodeProperty); }
            set { SetProperty(ItemContactCodeProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the <see cref="IndivisibleAmount" /> for the current selection.
        /// </summary>
        /// <value>
        ///     A <see cref="System.Decimal"/> containing the <see cref="IndivisibleAmount" /> value.
        /// </value>
        public decimal IndivisibleAmount
        {
            get { return ReadProperty(IndivisibleAmountProperty); }
            set { SetProperty(IndivisibleAmountProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the <see cref="ContactName" /> for the current selection.
        /// </summary>
        /// <value>
        ///     A <see cref="System.String"/> containing the <see cref="ContactName" /> value.
        /// </value>
        public string ContactName
        {
            get { return ReadProperty(ContactNameProperty); }
            set { SetProperty(ContactNameProperty, value); }
        }

        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDItemProperty));
            // The trailing 0 is passed as an extra rule argument alongside the property, unlike
            // the IDItem rule above, which has none.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDContactProperty), 0);
            // Caps the contact's own item code at 50 characters; the rule only checks length and
            // accepts null or empty.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ItemContactCodeProperty, 50));
        }

        #region SERVER / FACTORY

        /// <summary>
        /// Creates an unsaved row bound to the given item, with a temporary negative key.
        /// </summary>
        internal static ItemContact New(int idItem)
        {
            var newItemContact = new ItemContact();
            newItemContact.Create(new Criteria(idItem));
            return newItemContact;
        }

        #endregion

        internal static ItemContact Get(DataMap map)
        {
            return new ItemContact(map);
        }

        #region SERIALIZATION

        private ItemContact(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region # Constructors #

        private ItemContact(DataMap map)
        {
            Fetch(map);
        }

        private ItemContact()
        {
        }

        #endregion

        #region SERVER

        private void Create(Criteria criteria)
        {
            // Pre-decrements before loading, so the first new row gets -1 and the second -2; zero
            // is never handed out.
            LoadProperty(IDItemContactProperty, _lastNewIDItemContact = _lastNewIDItemContact - 1);
            LoadProperty(IDItemProperty, criteria.IDItem);
            // Runs the rules right away, so a new row with no contact chosen is flagged invalid
            // before any edit.
            ValidationRules.CheckRules();
        }

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(
                p => p.IDItem);

            public int IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            public Criteria(int idItem)
            {
                IDItem = idItem;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        ///     (Re-)Loads the properties of this <see cref="ItemContact"/> instance.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);

            // Marks the row as stored and clean, so loaded rows are not written back until they
            // are edited.
            MarkOld();
        }

        #endregion SERVER

        #region SERVER_CALL

        /// <summary>
        /// Writes only this row; when nothing changed it returns at once without touching the
        /// store.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
            {
                return;
            }

            // A row can be dirty only through child state, so the procedure runs only when its own
            // fields changed; MarkOld then clears the flags either way.
            if (IsSelfDirty)
            {
                Update("pItemContact_IU", -1, true);
            }
            MarkOld();
        }

        /// <summary>
        /// Does nothing for rows that were never saved or are unchanged. After deleting it marks
        /// the row new, so a later save would insert it again instead of updating it.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty || IsNew)
            {
                return;
            }

            Delete();
            MarkNew();
        }

        #endregion SERVER_CALL
    }
}
