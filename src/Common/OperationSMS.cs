/*
 * Models sending one SMS as a step of a task's operation list, in the same shape as the e-mail
 * operation. InitOperation creates a new SMS, sets the recipient, and either takes the message
 * text as given or renders it from a message template. ConfirmOperation copies the message into
 * the description, and ProcessOperation sends it and sets IDState to 1. The SMS child is loaded
 * lazily by IDSMS, and Update saves it before the operation row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Services;
using AvalancheX.Components;
using AvalancheX.Tools;


namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class OperationSMS : Operation
    {
        #region " Business Methods "

        /// <summary>
        /// Holds the ID of the linked SMS. It is copied from the new SMS in InitOperation and, for
        /// a new operation, copied again in Update after the SMS is saved.
        /// </summary>
        private static IPropertyInfo<Int32> IDSMSProperty = RegisterProperty<Int32>(p => ((OperationSMS)p).IDSMS);
        public Int32 IDSMS
        {
            get { return ReadProperty(IDSMSProperty); }
            private set { SetProperty(IDSMSProperty, value); }
        }

        private static IPropertyInfo<SMS> SMSProperty = RegisterProperty<SMS>(p => ((OperationSMS)p).SMS);
        public SMS SMS
        {
            get 
            {
                // Loads the SMS synchronously by IDSMS on the first read and passes down the
                // read-only flag. EnsureSMSLoaded is the async path to the same field.
                if (!this.FieldManager.FieldHasValue(SMSProperty))
                {
                    this.LoadProperty(SMSProperty, SMS.Get(this.IDSMS));
                    this.SMS.IsReadOnly = this.IsReadOnly;
                }

                return ReadProperty(SMSProperty);
            }
        }
        public async Task<SMS> EnsureSMSLoaded()
        {

            // Fetches only when ShouldLoadPropertyAsync reports that a load is needed, holds
            // BusyBlock during the await and raises PropertyChanged. It returns the stored value
            // either way.
            if (this.ShouldLoadPropertyAsync(SMSProperty))
            {
                using (BusyBlock)
                {
                    var propValue = await SMS.GetAsync(this.IDSMS);

                    propValue.IsReadOnly = this.IsReadOnly;
                    this.LoadProperty(SMSProperty, propValue);
                    this.OnPropertyChanged(SMSProperty);
                }
            }

            return ReadProperty(SMSProperty);
        }

        public override void InitOperation(Dictionary<String, Object> parameters)
        {
            // A null dictionary becomes an empty one so the base call and the lookups below run
            // against a real dictionary.
            if (parameters == null)
                parameters = new Dictionary<String, Object>();

            base.InitOperation(parameters);

            IDState = 0; // Default initialization value.

            // The new SMS is stored with LoadProperty, and IDSMS is copied from it at once so both
            // agree before any save.
            this.LoadProperty(SMSProperty, SMS.New());
            this.IDSMS = this.SMS.IDSMS;
            this.SMS.Recipient = parameters.GetParameterValue<String>("SmsRecipient");

            // The presence of SMSMessage chooses literal text over a template.
            if (parameters.ContainsKey("SMSMessage"))
            {
                this.SMS.Message = parameters.GetParameterValue<String>("SMSMessage");
            }
            else
            {
                var messageTemplateObject = parameters.GetParameterValue<Object>("MessageTemplateObject");
                var messageTemplate = parameters.GetParameterValueOrDefault<MessageTemplate>("MessageTemplate");

                // Without a passed MessageTemplate object, the dial is searched by
                // IDMessageTemplate. Int32.MinValue marks a missing ID, and then the lookup uses
                // MessageTemplateName.
                if (messageTemplate == null)
                {
                    var messageTemplateDial = ToolSupport.GetDial("MessageTemplateDialX");

                    var idMessageTemplate = parameters.GetParameterValueOrDefault<Int32>("IDMessageTemplate", Int32.MinValue);

                    if (idMessageTemplate != Int32.MinValue)
                        messageTemplate = (MessageTemplate)messageTemplateDial.GetEntry("ID", idMessageTemplate);
                    else
                        messageTemplate = (MessageTemplate)messageTemplateDial.GetEntry("Name", parameters.GetParameterValue<String>("MessageTemplateName"));
                }


                OperationSMS.ApplyMessageTemplate(this.SMS, messageTemplate, messageTemplateObject);
            }
        }
        public override void ConfirmOperation()
        {
            base.ConfirmOperation();
            // The description is replaced by the message, not appended to.
            Description = this.SMS.Message;
        }
        public override void ProcessOperation()
        {
            // IDState becomes 1 only after Send returns, so an exception from Send leaves the
            // previous state.
            VELVITO.Library.Common.SMS.Send(this.SMS);

            IDState = 1;
        }
        public override Boolean IsReadOnly
        {
            get
            {
                return base.IsReadOnly;
            }

            set
            {
                // The flag reaches the SMS only if it is already loaded, so setting it never
                // forces a fetch.
                base.IsReadOnly = value;

                if (this.FieldManager.FieldHasValue(SMSProperty))
                    this.SMS.IsReadOnly = this.IsReadOnly;
            }
        }
        protected override Boolean IsCancelable
        {
            get
            {
                // A read-only operation can't be cancelled, whatever the base allows.
                return base.IsCancelable && !this.IsReadOnly;
            }
        }
        #region " Private "

        /// <summary>
        /// Renders the template's SmsMessage against the data object, using the ITemplateService
        /// from ServiceProvider.
        /// </summary>
        private static void ApplyMessageTemplate(SMS sms, MessageTemplate messageTemplate, Object messageTemplateObject)
        {
            var templateService = ServiceProvider.GetService<ITemplateService>();

            sms.Message = templateService.Apply(messageTemplate.SmsMessage, messageTemplateObject);
        }
        #endregion " Private "
        #endregion " Business Methods "
        #region " Business and Validation Rules "

        /// <summary>
        /// Lists IDSMSProperty as the only property this subtype adds to the base Operation's set.
        /// </summary>
        internal static IPropertyInfo[] GetAdditionalProperties()
        {
            return new IPropertyInfo[]
            {
                IDSMSProperty
            };
        }
        #endregion " Business and Validation Rules "
        #region " Factory Methods "

        public static OperationSMS New(Int32 idOperationType, Int32 idTask, String description, Int32 idUser)
        {
            var result = new OperationSMS();

            result.Create(new Operation.Criteria(idOperationType, idTask, description, idUser));

            return result;
        }
        internal static OperationSMS Get(DataMap map)
        {
            return new OperationSMS(map);
        }
        #endregion " Factory Methods "
        #region " Constructors "

        private OperationSMS() : base() { /* Require use of factory methods */ }

        #region " Serialization "

        private OperationSMS(DataMap map) : this()
        {
            this.Fetch(map);
        }
        private OperationSMS(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion " Serialization "
        #endregion " Constructors "
        #region " Data Access "

        protected override void Create(Operation.Criteria criteria)
        {
            base.Create(criteria);
        }
        internal override void Update()
        {
            // Nothing is saved when neither the operation nor its SMS is dirty. Otherwise the
            // loaded SMS is saved first and, for a new operation, its IDSMS is reloaded before
            // pOperationSMS_IU writes the row.
            if (!this.IsDirty)
                return;
            
            if (this.FieldManager.FieldHasValue(SMSProperty))
            {
                this.SMS.Update();

                if (this.IsNew)
                    this.LoadProperty(IDSMSProperty, this.SMS.IDSMS);
            }

            // The row is written only when this object's own fields changed. MarkOld runs after
            // any dirty save.
            if (this.IsSelfDirty)
                this.Update("pOperationSMS_IU");

            this.MarkOld();
        }
        #endregion " Data Access "


    }
}
