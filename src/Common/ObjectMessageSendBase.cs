/*
 * Prepares and sends an e-mail and/or SMS for a business object, using the message templates
 * configured for its object type, project, branch and language. Create loads the criteria values,
 * the matching template list and new EMail and SMS children, then preselects the first template.
 * Init supplies the recipients and the object the templates are rendered against, and switching
 * IDMessageTemplate later recomputes the channel flags and re-renders the texts. Send and
 * SendAsync store the attachments as an XML string and pass the object to the data portal, which
 * calls the overridable Execute; GetEmailMessage and GetSmsMessage turn the current state into
 * outgoing messages.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Extensions;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Linq;
using VECTON.B2C.Contracts.Common;
using VectonProperties = VECTON.Library.Properties;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// ObjectMessageSendBase provides the basic logic for message sending of different object types.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public abstract class ObjectMessageSendBase<T> : AvalancheX.BusinessBase<T>, IObjectMessageSend where T : ObjectMessageSendBase<T>
    {
        #region Static Constructor & Properties

        protected static readonly IPropertyInfo<int> IDObjectTypeProperty = ManagedObjectBase<T>.RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType
        {
            get { return ReadProperty<int>(IDObjectTypeProperty); }
        }

        protected static readonly IPropertyInfo<int> IDProjectProperty = ManagedObjectBase<T>.RegisterProperty<int>(p => p.IDProject);
        public int IDProject
        {
            get { return ReadProperty<int>(IDProjectProperty); }
        }

        /// <summary>
        /// Of the outer properties, only IDMessageTemplate, SendSms and SendEmail have public
        /// setters and carry a resource display name. The rest are loaded once in Create.
        /// </summary>
        protected static readonly IPropertyInfo<int> IDMessageTemplateProperty = ManagedObjectBase<T>.RegisterProperty<int>(p => p.IDMessageTemplate, VectonProperties.Resources.ObjectMessage_IDMessageTemplate);
        public int IDMessageTemplate
        {
            get { return ReadProperty<int>(IDMessageTemplateProperty); }
            set { SetProperty<int>(IDMessageTemplateProperty, value); }
        }

        protected static readonly IPropertyInfo<bool> IsSystemProperty = ManagedObjectBase<T>.RegisterProperty<bool>(p => p.IsSystem);
        public bool IsSystem
        {
            get { return ReadProperty<bool>(IsSystemProperty); }
        }

        protected static readonly IPropertyInfo<string> CodeProperty = ManagedObjectBase<T>.RegisterProperty<string>(p => p.Code);
        public string Code
        {
            get { return ReadProperty<string>(CodeProperty); }
        }

        protected static readonly IPropertyInfo<bool> SendSmsProperty = ManagedObjectBase<T>.RegisterProperty<bool>(p => p.SendSms, VectonProperties.Resources.ObjectMessage_SendSms);
        public bool SendSms
        {
            get { return ReadProperty<bool>(SendSmsProperty); }
            set { SetProperty<bool>(SendSmsProperty, value); }
        }

        protected static readonly IPropertyInfo<bool> SendEmailProperty = ManagedObjectBase<T>.RegisterProperty<bool>(p => p.SendEmail, VectonProperties.Resources.ObjectMessage_SendEmail);
        public bool SendEmail
        {
            get { return ReadProperty<bool>(SendEmailProperty); }
            set { SetProperty<bool>(SendEmailProperty, value); }
        }

        protected static readonly IPropertyInfo<int> IDLanguageProperty = ManagedObjectBase<T>.RegisterProperty<int>(p => p.IDLanguage);
        public int IDLanguage
        {
            get { return ReadProperty<int>(IDLanguageProperty); }
        }

        protected static readonly IPropertyInfo<string> EMailAttachmentXmlProperty = ManagedObjectBase<T>.RegisterProperty<string>(p => p.EMailAttachmentXml);
        public string EMailAttachmentXml
        {
            get { return ReadProperty<string>(EMailAttachmentXmlProperty); }
        }

        protected static readonly IPropertyInfo<EMail> EMailProperty = ManagedObjectBase<T>.RegisterProperty<EMail>(p => p.EMail);
        public EMail EMail
        {
            get { return ReadProperty<EMail>(EMailProperty); }
        }

        protected static readonly IPropertyInfo<SMS> SMSProperty = ManagedObjectBase<T>.RegisterProperty<SMS>(p => p.SMS);
        public SMS SMS
        {
            get { return ReadProperty<SMS>(SMSProperty); }
        }

        protected static readonly IPropertyInfo<ObjectMessageCollection> ObjectMessageCollectionProperty = ManagedObjectBase<T>.RegisterProperty<ObjectMessageCollection>(p => p.ObjectMessageCollection);
        public ObjectMessageCollection ObjectMessageCollection
        {
            get { return ReadProperty<ObjectMessageCollection>(ObjectMessageCollectionProperty); }
        }

        /// <summary>
        /// Marked NonSerialized, so formatters that honour the attribute do not carry it with the
        /// object. It is set only by Init, which means templates can be rendered only on the side
        /// where Init ran.
        /// </summary>
        [NonSerialized]
        private object _messageTemplateObject;
        protected object MessageTemplateObject
        {
            get { return this._messageTemplateObject; }
        }

        /// <summary>
        /// Returns "GPD" when Settings.GPDMode is on and "TYRESERVICE" otherwise.
        /// </summary>
        protected string B2BPartnerCode
        {
            get
            {
                return Settings.GPDMode ? "GPD" : "TYRESERVICE";
            }
        }

        #endregion

        #region Constructors

        protected ObjectMessageSendBase() { }
        protected ObjectMessageSendBase(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region ModelMethods

        /// <summary>
        /// The base handler runs first, and then the fields that depend on the changed property are
        /// brought back in line.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case "SendEmail": this.EMail.IsReadOnly = !this.SendEmail; break;
                case "SendSms": this.SMS.IsReadOnly = !this.SendSms; break;
                // AdjustSendValues must run before ApplyMessageTemplate. The rendering step
                // re-locks EMail and SMS using SendEmail and SendSms, so those flags have to be
                // recomputed for the new template first.
                case "IDMessageTemplate":
                    this.AdjustSendValues();
                    this.ApplyMessageTemplate();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Must be called after Create, because it reads ObjectMessageCollection and the EMail and
        /// SMS children that Create loads. Missing parameters fall back to null or an empty string.
        /// </summary>
        public virtual void Init(ParameterMap parameters)
        {
            // FirstOrDefault tolerates a template id with no entry, such as int.MinValue after
            // Create found no templates. In that case both send flags end up false.
            var objectMessage = this.ObjectMessageCollection.FirstOrDefault(i => i.IDMessageTemplate == this.IDMessageTemplate);

            // Both children are unlocked before the recipients are written, and they are locked
            // again once the send flags are known.
            this.EMail.IsReadOnly = false;
            this.SMS.IsReadOnly = false;

            this._messageTemplateObject = parameters.GetValue("MessageTemplateObject", default(object));

            this.EMail.AddrTo = parameters.GetValue("EMailAddrTo", string.Empty);
            this.SMS.Recipient = parameters.GetValue("SMSRecipient", string.Empty);

            // A channel is enabled only when the template allows it and a recipient is present.
            // For example, a template with SendEmail true and an empty EMailAddrTo still gives
            // SendEmail false.
            this.SendEmail = objectMessage?.SendEmail == true && !string.IsNullOrEmpty(this.EMail.AddrTo);
            this.SendSms = objectMessage?.SendSms == true && !string.IsNullOrEmpty(this.SMS.Recipient);

            this.EMail.IsReadOnly = !this.SendEmail;
            this.SMS.IsReadOnly = !this.SendSms;

            // Subject, body and SMS text are rendered here only if a MessageTemplateObject
            // parameter was supplied.
            this.ApplyMessageTemplate();
        }

        /// <summary>
        /// The attachment collection is flattened into EMailAttachmentXml before execution, because
        /// GetEmailMessage reads attachments only from that string. When e-mail is off, the string
        /// is empty and no attachments are sent.
        /// </summary>
        public void Send()
        {
            this.LoadProperty<string>(EMailAttachmentXmlProperty, this.SendEmail ? this.EMail.EMailAttachmentCollection.GetXml() : string.Empty);
            DataPortal.Execute<ObjectMessageSendBase<T>>(this);
        }

        /// <summary>
        /// Same preparation as Send, but the data portal call is awaited through the returned task
        /// instead of blocking.
        /// </summary>
        public System.Threading.Tasks.Task SendAsync()
        {
            this.LoadProperty<string>(EMailAttachmentXmlProperty, this.SendEmail ? this.EMail.EMailAttachmentCollection.GetXml() : string.Empty);
            return DataPortal.ExecuteAsync<ObjectMessageSendBase<T>>(this);
        }

        /// <summary>
        /// Requires IDMessageTemplate to match an entry in ObjectMessageCollection. First throws
        /// InvalidOperationException otherwise, which is why Create skips this call for the
        /// int.MinValue sentinel.
        /// </summary>
        private void AdjustSendValues()
        {
            var objectMessage = this.ObjectMessageCollection.First(i => i.IDMessageTemplate == this.IDMessageTemplate);

            this.SendEmail = objectMessage.SendEmail && !string.IsNullOrEmpty(this.EMail.AddrTo);
            this.SendSms = objectMessage.SendSms && !string.IsNullOrEmpty(this.SMS.Recipient);

            // The sender, sender name and CC are copied from the template entry while EMail is
            // unlocked. EMail is then locked again if e-mail is not being sent.
            this.EMail.IsReadOnly = false;
            this.EMail.AddrFrom = objectMessage.EmailSender;
            this.EMail.NameFrom = objectMessage.EmailSenderName;
            this.EMail.AddrCC = objectMessage.EmailCC;
            this.EMail.IsReadOnly = !this.SendEmail;
        }

        /// <summary>
        /// Renders the template's e-mail subject, HTML body and SMS text against the stored
        /// template object.
        /// </summary>
        private void ApplyMessageTemplate()
        {
            var templateService = ServiceProvider.GetService<ITemplateService>();
            // Looks up the full template by ID in the "MessageTemplateDialX" container, where the
            // subject and message texts live.
            var messageTemplate = (MessageTemplate)this.GetContainerDial("MessageTemplateDialX").GetEntry("ID", this.IDMessageTemplate);
            var templateObject = this._messageTemplateObject;

            // If the service, the template or the template object is missing, the current texts
            // are left unchanged and the read-only state is not touched.
            if (templateService != null && messageTemplate != null && templateObject != null)
            {
                // Both children are unlocked so the rendered texts can be written even for a
                // channel that is switched off; afterwards each is re-locked according to its send
                // flag.
                this.EMail.IsReadOnly = false;
                this.SMS.IsReadOnly = false;
                
                this.EMail.Subject = templateService.Apply(messageTemplate.EmailSubject, templateObject);
                this.EMail.Body = templateService.Apply(messageTemplate.EmailHtmlMessage, templateObject);

                this.SMS.Message = templateService.Apply(messageTemplate.SmsMessage, templateObject);

                this.EMail.IsReadOnly = !this.SendEmail;
                this.SMS.IsReadOnly = !this.SendSms;
            }
        }

        /// <summary>
        /// The order is required here. The identifying values must be loaded before
        /// ObjectMessageCollection.Get reads them back, and EMail must exist before
        /// AdjustSendValues reads its AddrTo.
        /// </summary>
        protected virtual void Create(Criteria criteria)
        {
            this.LoadProperty<int>(IDObjectTypeProperty, criteria.IDObjectType);
            this.LoadProperty<int>(IDProjectProperty, criteria.IDProject);
            this.LoadProperty<bool>(IsSystemProperty, criteria.IsSystem);
            this.LoadProperty<string>(CodeProperty, criteria.Code);
            this.LoadProperty<int>(IDLanguageProperty, criteria.IDLanguage);

            this.LoadProperty<EMail>(EMailProperty, EMail.New(20, 1, string.Empty, DateTimeSupport.CESTNow));
            this.LoadProperty<SMS>(SMSProperty, SMS.New());

            // The branch comes from the current user's identity rather than from the criteria.
            this.LoadProperty<ObjectMessageCollection>(ObjectMessageCollectionProperty, ObjectMessageCollection.Get(this.IDObjectType, ApplicationContext.User.Identity.IDBranch ,this.IDProject, this.IsSystem, this.Code, this.IDLanguage));

            // When no templates are found, int.MinValue serves as the "none selected" marker. For
            // example, an empty collection gives IDMessageTemplate = int.MinValue, and
            // AdjustSendValues is skipped.
            this.LoadProperty<int>(IDMessageTemplateProperty, this.ObjectMessageCollection.FirstOrDefault()?.IDMessageTemplate ?? int.MinValue);

            if (this.IDMessageTemplate != int.MinValue)
            {
                this.AdjustSendValues();
            }
        }
        /// <summary>
        /// Called by DataPortalExecute during Send or SendAsync, and subclasses override it to do
        /// the actual sending.
        /// </summary>
        protected virtual void Execute() { /* Default implementation does nothing. */ }

        /// <summary>
        /// Returns null when e-mail is off. Callers must treat null as "no e-mail".
        /// </summary>
        protected EmailMessage GetEmailMessage()
        {
            if (!this.SendEmail)
            {
                return null;
            }

            return new EmailMessage
            {
                Recipient = this.EMail.AddrTo,
                Sender = this.EMail.AddrFrom,
                SenderName = this.EMail.NameFrom,
                Subject = this.EMail.Subject,
                Message = this.EMail.Body,
                Attachments = string.IsNullOrEmpty(this.EMailAttachmentXml) ? new EmailMessageAttachment[0] : 
                    XDocument.Parse(this.EMailAttachmentXml).Root.Elements("Attachment").Select<XElement, EmailMessageAttachment>(
                        i =>
                        {
                            // Each Attachment element needs Type and Name attributes. With Type
                            // "Url", the element text is used as FilePath. With any other type,
                            // the text is decoded from Base64 into BinaryData, and FormatException
                            // is thrown on invalid input.
                            bool isUrl = i.Attribute("Type").Value == "Url";

                            return new EmailMessageAttachment
                            {
                                FileName = i.Attribute("Name").Value,
                                FilePath = isUrl ? i.Value : string.Empty,
                                BinaryData = isUrl ? null : Convert.FromBase64String(i.Value)
                            };
                        }).ToArray(),
                CC = this.EMail.AddrCC
            };
        }

        /// <summary>
        /// Returns the name of the selected template, or an empty string if the current id has no
        /// matching entry.
        /// </summary>
        protected string GetMessageDescription()
        {
            var objectMessage = this.ObjectMessageCollection.FirstOrDefault(i => i.IDMessageTemplate == this.IDMessageTemplate);

            return objectMessage?.MessageTemplateName ?? string.Empty;
        }

        /// <summary>
        /// Returns null when SMS is off. Otherwise it carries the recipient and the text rendered
        /// by ApplyMessageTemplate.
        /// </summary>
        protected SMSMessage GetSmsMessage()
        {
            if (!this.SendSms)
            {
                return null;
            }

            return new SMSMessage
            {
                Recipient = this.SMS.Recipient,
                Message = this.SMS.Message
            };
        }
        #endregion

        #region DataPortal

        /// <summary>
        /// Holds the values that pick the template set. The setters are private, so the values can
        /// be set only through the public constructor and cannot change afterwards.
        /// </summary>
        [Serializable]
        protected class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDObjectTypeProperty = ManagedObjectBase<Criteria>.RegisterProperty<int>(p => p.IDObjectType);
            public int IDObjectType
            {
                get { return ReadProperty<int>(IDObjectTypeProperty); }
                private set { LoadProperty<int>(IDObjectTypeProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDProjectProperty = ManagedObjectBase<Criteria>.RegisterProperty<int>(p => p.IDProject);
            public int IDProject
            {
                get { return ReadProperty<int>(IDProjectProperty); }
                private set { LoadProperty<int>(IDProjectProperty, value); }
            }

            private static readonly IPropertyInfo<bool> IsSystemProperty = ManagedObjectBase<Criteria>.RegisterProperty<bool>(p => p.IsSystem);
            public bool IsSystem
            {
                get { return ReadProperty<bool>(IsSystemProperty); }
                private set { LoadProperty<bool>(IsSystemProperty, value); }
            }

            private static readonly IPropertyInfo<string> CodeProperty = ManagedObjectBase<Criteria>.RegisterProperty<string>(p => p.Code);
            public string Code
            {
                get { return ReadProperty<string>(CodeProperty); }
                private set { LoadProperty<string>(CodeProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDLanguageProperty = ManagedObjectBase<Criteria>.RegisterProperty<int>(p => p.IDLanguage);
            public int IDLanguage
            {
                get { return ReadProperty<int>(IDLanguageProperty); }
                private set { LoadProperty<int>(IDLanguageProperty, value); }
            }

            /// <summary>
            /// Code is stored as given, including null, and passed on unchanged to
            /// ObjectMessageCollection.Get in Create.
            /// </summary>
            public Criteria(int idObjectType, int idProject, bool isSystem, string code, int idLanguage) : base()
            {
                this.IDObjectType = idObjectType;
                this.IDProject = idProject;
                this.IsSystem = isSystem;
                this.Code = code;
                this.IDLanguage = idLanguage;
            }

            /// <summary>
            /// Serialization constructor that rebuilds the registered values through the base
            /// class.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Expects a Criteria instance; any other argument type throws InvalidCastException at the
        /// cast.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            this.Create((Criteria)criteria);
        }

        /// <summary>
        /// The criteria argument is ignored, since all the data needed for sending is already on
        /// this object.
        /// </summary>
        protected override void DataPortalExecute(object criteria)
        {
            this.Execute();
        }

        #endregion
    }
}
