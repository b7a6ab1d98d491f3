/*
 * Models one text message (recipient, message, sender key) as a serializable business object with
 * validation, creation, loading, saving and sending. New, Get and GetAsync build the object
 * in-process when ApplicationContext reports a client execution location, and otherwise go through
 * the data portal, whose DataPortalCreate, DataPortalFetch and DataPortalUpdate overrides call
 * back into Create, Fetch and Update. Create hands out temporary ids from a static counter shared
 * by every instance in the process. Every validation rule is bypassed while the object is
 * read-only, and changing IsReadOnly raises change notifications for the validated properties.
 * Send hands only the recipient and message to SMSSupport.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using System;
using Res = BRATEREX.Library.Properties.Resources;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class SMS : AvalancheX.BusinessBase<SMS>
    {
        #region Business Rules

        /// <summary>
        /// Recipient must be present, at most 50 characters and match the phone-number pattern;
        /// Message must be present and at most 459 characters. Each rule goes through a wrapper
        /// below, so none of them applies while the object is read-only.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // NUM
            ValidationRules.AddRule(ValueRequiredIfEditable<string>, new RuleArgs(RecipientProperty));
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(RecipientProperty, 50));
            ValidationRules.AddRule(RegExMatchIfEditable, new RegExRuleArgs(RecipientProperty, RegExPatterns.PhoneNumber, RegExRuleArgs.NullResultOptions.WhatGoesInMustComeOut));

            // NOTE
            ValidationRules.AddRule(ValueRequiredIfEditable<string>, new RuleArgs(MessageProperty));
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(MessageProperty, 459));
        }

        /// <summary>
        /// Casts the target to SMS, so it only works for this class. It returns Success when the
        /// object is read-only and otherwise whatever CommonRules.ValueRequired returns.
        /// </summary>
        private static RuleResult ValueRequiredIfEditable<T>(object target, RuleArgs e) where T : IComparable
        {
            return !((SMS)target).IsReadOnly
                ? CommonRules.ValueRequired<T>(target, e)
                : RuleResult.Success;
        }

        /// <summary>
        /// Same read-only bypass, around CommonRules.StringMaxLength.
        /// </summary>
        private static RuleResult StringMaxLengthIfEditable(object target, RuleArgs e)
        {
            return !((SMS)target).IsReadOnly
                ? CommonRules.StringMaxLength(target, e)
                : RuleResult.Success;
        }

        /// <summary>
        /// Same read-only bypass, around CommonRules.RegExMatch.
        /// </summary>
        private static RuleResult RegExMatchIfEditable(object target, RuleArgs e)
        {
            return !((SMS)target).IsReadOnly
                ? CommonRules.RegExMatch(target, e)
                : RuleResult.Success;
        }

        #endregion

        #region Factory Methods

        public static SMS New()
        {
            // At a client execution location the object is built and initialised locally.
            // Elsewhere the data portal creates it and reaches Create through DataPortalCreate.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var sms = new SMS();
                sms.Create();
                return sms;
            }

            return AvalancheX.Transport.Client.DataPortal.Create<SMS>();
        }

        public static SMS Get(int idSMS)
        {
            return Get(new FetchCriteria(idSMS));
        }

        /// <summary>
        /// Follows the same location split as New: a local Fetch, or the data portal, which ends in
        /// DataPortalFetch.
        /// </summary>
        private static SMS Get(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var sms = new SMS();
                sms.Fetch(criteria);
                return sms;
            }

            return AvalancheX.Transport.Client.DataPortal.Fetch<SMS>(criteria);
        }

        public static System.Threading.Tasks.Task<SMS> GetAsync(int idSMS)
        {
            return GetAsync(new FetchCriteria(idSMS));
        }

        private static System.Threading.Tasks.Task<SMS> GetAsync(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                // On the client the fetch runs on a thread-pool task, so any exception from Fetch
                // surfaces only when the task is awaited.
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var sms = new SMS();
                    sms.Fetch(criteria);
                    return sms;
                });
            }

            return AvalancheX.Transport.Client.DataPortal.FetchAsync<SMS>(criteria);
        }

        /// <summary>
        /// Private, so instances come only from the factory methods or the data portal.
        /// </summary>
        private SMS() { }

        /// <summary>
        /// Deserialization constructor that passes the serialized state to the base class.
        /// </summary>
        private SMS(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        #endregion

        #region IBusinessObject

        private void Create()
        {
            // Pre-decrement makes the first new object -1, the next -2 and so on. The counter is
            // static, so the ids stay negative and distinct across all new objects in the process.
            LoadProperty(IDSMSProperty, --_lastNewIDSMS);

            // Runs every rule right away, so a fresh object with empty Recipient and Message
            // already reports the required-value failures.
            ValidationRules.CheckRules();
        }

        private void Fetch(FetchCriteria criteria)
        {
            Fetch("pSMS_S", criteria);
            // Marks the fetched object old after loading, so it counts as already existing rather
            // than new.
            MarkOld();
        }

        internal void Update()
        {
            // An object that isn't dirty is never written.
            if (!IsDirty) return;

            Update("pSMS_IU");
            MarkOld();
        }

        #endregion

        #region IManagedObject

        public override bool IsReadOnly
        {
            get { return base.IsReadOnly; }
            set
            {
                // Sets the value and notifies only on a real change. Recipient and Message are the
                // properties whose rules depend on IsReadOnly, so they are announced to refresh
                // their state.
                if (((AvalancheX.Business.IManagedObject)this).IsReadOnly != value)
                {
                    base.IsReadOnly = value;
                    OnPropertyChanged(RecipientProperty);
                    OnPropertyChanged(MessageProperty);
                }
            }
        }

        #endregion

        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // If Update throws, Complete is never reached and the scope is disposed without being
            // completed.
            using (var tc = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                tc.Complete();
            }
        }

        #region Strongly Typed Properties

        public int IDSMS
        {
            get { return ReadProperty(IDSMSProperty); }
        }

        public string Recipient
        {
            get { return ReadProperty(RecipientProperty); }
            set { SetProperty(RecipientProperty, value); }
        }

        public string Message
        {
            get { return ReadProperty(MessageProperty); }
            set { SetProperty(MessageProperty, value); }
        }

        public string SenderKey
        {
            get { return ReadProperty(SenderKeyProperty); }
            set { SetProperty(SenderKeyProperty, value); }
        }

        #endregion

        #region Public Methods

        internal void Send()
        {
            Send(this);
        }

        /// <summary>
        /// Only Recipient and Message are sent, under the keys NUM and NOTE. SenderKey and IDSMS
        /// are not passed on.
        /// </summary>
        internal static void Send(SMS sms)
        {
            Components.SMSSupport.SendSMS(new System.Collections.Generic.Dictionary<string, object>()
            {
                { "NUM", sms.Recipient },
                { "NOTE", sms.Message },
            });
        }

        #endregion

        #region Static Property Containers

        /// <summary>
        /// IDSMS carries key metadata. Recipient and Message take their labels from resources,
        /// while SenderKey has none.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDSMSProperty = RegisterProperty<int>(p => p.IDSMS, new PropertyMetadata.Key());
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> RecipientProperty = RegisterProperty<string>(p => p.Recipient, Res.SMS_Recipient);
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> MessageProperty = RegisterProperty<string>(p => p.Message, Res.SMS_Message);
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> SenderKeyProperty = RegisterProperty<string>(p => p.SenderKey);
        private static int _lastNewIDSMS = 0;

        #endregion

        #region FetchCriteria

        /// <summary>
        /// Criteria holding just the id. It is serializable so that Get and GetAsync can pass it
        /// through the data portal.
        /// </summary>
        [Serializable]
        private sealed class FetchCriteria : AvalancheX.CriteriaBase<FetchCriteria>
        {
            #region Static Property Containers

            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDSMSProperty = RegisterProperty<int>(p => p.IDSMS);

            #endregion

            #region Strongly Typed Properties

            public int IDSMS
            {
                get { return ReadProperty(IDSMSProperty); }
                private set { LoadProperty(IDSMSProperty, value); }
            }

            #endregion

            public FetchCriteria(int idSMS)
                : base()
            {
                IDSMS = idSMS;
            }

            private FetchCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
        }

        #endregion
    }
}
