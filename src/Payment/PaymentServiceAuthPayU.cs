/*
 * Holds the four PayU credential strings attached to one payment service, which is identified by
 * IDPaymentService. The credentials are all-or-nothing: as soon as any one of them is non-empty,
 * all four become required, and each is limited to 50 characters. Objects come only from the
 * internal New and Get factories, which wrap the service id in a Criteria and run Create or Fetch.
 * Update later saves the object's own changes through a stored procedure and marks it old, so the
 * calling code must call Update to persist edits.
 */
#region using statements
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;
#endregion

namespace VELVITO.Library.Payment
{
    #region Main Object

    /// <summary>
    /// Payment Service Auth PayU (Editable business base).
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "Microsoft.Naming",
        "CA1707:IdentifiersShouldNotContainUnderscores",
        Justification = "Using tablenames for consistensy whith 'pa_' SP-naming conventions.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Microsoft.Naming",
    "CA1724:TypeNamesShouldNotMatchNamespaces",
    MessageId = "BRATEREX.Library",
    Justification = "Naming compliant with object model.")]
    public sealed class PaymentServiceAuthPayU : BusinessBase<PaymentServiceAuthPayU>
    {
        #region Properties

        /// <summary>
        /// StaticPropertyInfo PaymentServiceAuthPayU.IDPaymentService.
        /// </summary>
        private static IPropertyInfo<Int32> IDPaymentServiceProperty = RegisterProperty<Int32>(p => p.IDPaymentService, new IPropertyMetadata[] { new PropertyMetadata.Fetch(false) });
        /// <summary>
        /// IDPaymentService (int).
        /// </summary>
        public Int32 IDPaymentService { get { return ReadProperty<Int32>(IDPaymentServiceProperty); } internal set { LoadProperty<Int32>(IDPaymentServiceProperty, value); } }

        /// <summary>
        /// StaticPropertyInfo PaymentServiceAuthPayU.POSID.
        /// </summary>
        private static IPropertyInfo<String> POSIDProperty = RegisterProperty<String>(p => p.POSID, Resources.PaymentServiceAuthPayU_POSID);
        /// <summary>
        /// POSID (string).
        /// </summary>
        public String POSID { get { return ReadProperty<String>(POSIDProperty); } set { SetProperty(POSIDProperty, value); } }

        /// <summary>
        /// StaticPropertyInfo PaymentServiceAuthPayU.SecondKey.
        /// </summary>
        private static IPropertyInfo<String> SecondKeyProperty = RegisterProperty<String>(p => p.SecondKey, Resources.PaymentServiceAuthPayU_SecondKey);
        /// <summary>
        /// SecondKey (string).
        /// </summary>
        public String SecondKey { get { return ReadProperty<String>(SecondKeyProperty); } set { SetProperty(SecondKeyProperty, value); } }

        /// <summary>
        /// StaticPropertyInfo PaymentServiceAuthPayU.ClientID.
        /// </summary>
        private static IPropertyInfo<String> ClientIDProperty = RegisterProperty<String>(p => p.ClientID, Resources.PaymentServiceAuthPayU_ClientID);
        /// <summary>
        /// ClientID (string).
        /// </summary>
        public String ClientID { get { return ReadProperty<String>(ClientIDProperty); } set { SetProperty(ClientIDProperty, value); } }

        /// <summary>
        /// StaticPropertyInfo PaymentServiceAuthPayU.ClientSecret.
        /// </summary>
        private static IPropertyInfo<String> ClientSecretProperty = RegisterProperty<String>(p => p.ClientSecret, Resources.PaymentServiceAuthPayU_ClientSecret);
        /// <summary>
        /// ClientSecret (string).
        /// </summary>
        public String ClientSecret { get { return ReadProperty<String>(ClientSecretProperty); } set { SetProperty(ClientSecretProperty, value); } }

        #endregion

        #region Client-Side Code

        /// <summary>
        /// True as soon as any credential is neither null nor empty. For example, POSID "123" with
        /// the other three empty gives true, so the three empty fields then fail
        /// ValueRequiredIfApplied. If all four are null or empty, the result is false and the whole
        /// set stays optional.
        /// </summary>
        private Boolean IsApplied { get { return !String.IsNullOrEmpty(POSID) || !String.IsNullOrEmpty(SecondKey) || !String.IsNullOrEmpty(ClientID) || !String.IsNullOrEmpty(ClientSecret); } }

        #region Business Rules

        /// <summary>
        /// Add common object rules.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // Add property rules.
            base.ValidationRules.AddRule(ValueRequiredIfApplied<String>, new RuleArgs(POSIDProperty), 0);
            // The trailing number orders this 50-character limit after the priority-0 required
            // check on the same property. The same pairing is repeated for each of the four
            // credentials.
            base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(POSIDProperty, 50), 1);
            base.ValidationRules.AddRule(ValueRequiredIfApplied<String>, new RuleArgs(SecondKeyProperty), 0);
            base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(SecondKeyProperty, 50), 1);
            base.ValidationRules.AddRule(ValueRequiredIfApplied<String>, new RuleArgs(ClientIDProperty), 0);
            base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ClientIDProperty, 50), 1);
            base.ValidationRules.AddRule(ValueRequiredIfApplied<String>, new RuleArgs(ClientSecretProperty), 0);
            base.ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ClientSecretProperty, 50), 1);

            // Add dependent properties.
            base.ValidationRules.AddDependentProperty(POSIDProperty, SecondKeyProperty, true);
            // The six calls cover every pair of the four credentials, so editing any one of them
            // re-runs the rules of the other three. Without this, a field left blank would keep an
            // out-of-date result after another field is filled in or cleared.
            base.ValidationRules.AddDependentProperty(POSIDProperty, ClientIDProperty, true);
            base.ValidationRules.AddDependentProperty(POSIDProperty, ClientSecretProperty, true);
            base.ValidationRules.AddDependentProperty(SecondKeyProperty, ClientIDProperty, true);
            base.ValidationRules.AddDependentProperty(SecondKeyProperty, ClientSecretProperty, true);
            base.ValidationRules.AddDependentProperty(ClientIDProperty, ClientSecretProperty, true);
        }


        /// <summary>
        /// Works as a conditional wrapper around CommonRules.ValueRequired, and T is passed
        /// straight through to it. The target is cast to this class, so the rule can only be
        /// registered on PaymentServiceAuthPayU objects.
        /// </summary>
        private static RuleResult ValueRequiredIfApplied<T>(Object target, RuleArgs e) where T : IComparable
        {
            PaymentServiceAuthPayU obj = (PaymentServiceAuthPayU)target;

            // When no credential is filled in, an empty field is accepted, so a service without
            // PayU settings still validates.
            if (!obj.IsApplied)
                return RuleResult.Success;

            // Once any credential is set, the standard required check decides the result for this
            // property.
            return CommonRules.ValueRequired<T>(target, e);
        }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Used for a service that has no stored PayU settings yet. Only the id is loaded, and the
        /// credentials start out unset.
        /// </summary>
        internal static PaymentServiceAuthPayU New(Int32 idPaymentService)
        {
            var dt = new PaymentServiceAuthPayU();
            dt.Create(new Criteria(idPaymentService));

            return dt;
        }
        /// <summary>
        /// Loads the stored settings for the given service through Fetch.
        /// </summary>
        internal static PaymentServiceAuthPayU Get(Int32 idPaymentService)
        {
            var dt = new PaymentServiceAuthPayU();
            dt.Fetch(new Criteria(idPaymentService));

            return dt;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Being private, this constructor makes New and Get the only way to obtain an instance
        /// outside deserialization.
        /// </summary>
        PaymentServiceAuthPayU() { /* Require use of factory methods */ }

        #endregion

        #region Serialization

        #region ISerializable Members

        /// <summary>
        /// Needed so the base class can restore the registered property values when the object is
        /// deserialized.
        /// </summary>
        private PaymentServiceAuthPayU(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion

        #endregion

        #region Data Access

        #region Create

        /// <summary>
        /// Runs only from New.
        /// </summary>
        private void Create(Criteria criteria)
        {
            this.LoadProperty(IDPaymentServiceProperty, criteria.IDPaymentService);
            // Leaves the new object not dirty, so Update returns at once until a credential is
            // actually assigned.
            this.MarkClean();
        }
        #endregion

        #region Fetch
        private void Fetch(Criteria criteria)
        {
            // The id is loaded before the lookup, so the object carries its service id even when
            // no row is found.
            LoadProperty(IDPaymentServiceProperty, criteria.IDPaymentService);

            // MarkOld runs only when TryFetch returns true. When it returns false, the object
            // keeps just the id and is not marked old.
            if (TryFetch("pPaymentServiceAuthPayU_S", criteria, -1))
            {
                // We have to manually handle the IsOld/IsNew flags
                // because we're allowing use of the object portal API.
                MarkOld();
            }
        }
        #endregion

        #region Update

        internal void Update()
        {
            // Returns without any database call when nothing has changed.
            if (!IsDirty)
                return;

            // Checks only this object's own fields. When they have changed, one save goes through
            // the combined insert/update/delete procedure.
            if (IsSelfDirty)
            {
                Update("pPaymentServiceAuthPayU_IUD", -1, true);
            }

            // After a save the object counts as existing, so a later Update is handled as a change
            // to a stored row.
            MarkOld();
        }
        #endregion

        #endregion

        #region Criteria

        /// <summary>
        /// Criteria PaymentServiceAuthPayU (Criteria).
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region  Business Methods

            /// <summary>
            /// Registered on Criteria itself and separate from the outer class's property of the
            /// same name. It only carries the id into Create and Fetch.
            /// </summary>
            private static IPropertyInfo<Int32> IDPaymentServiceProperty = RegisterProperty<Int32>(c => c.IDPaymentService);

            public Int32 IDPaymentService { get { return ReadProperty<Int32>(IDPaymentServiceProperty); } private set { LoadProperty<Int32>(IDPaymentServiceProperty, value); } }

            public Criteria(Int32 idPaymentService)
            {
                // The setter is private, so the id is fixed once the criteria is built.
                IDPaymentService = idPaymentService;
            }
            #endregion

            #region Serialization

            #region ISerializable Members

            /// <summary>
            /// Lets the criteria be rebuilt after serialization, for example when it travels
            /// through the DataPortal.
            /// </summary>
            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

            #endregion

            #endregion
        }
        #endregion
    }

    #endregion
}
