#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using BRATEREX.Library.Properties;

#endregion

namespace VELVITO.Library.Common
{
    [Serializable()]
    public sealed class EventMessageView: BusinessBase<EventMessageView>
    {
        #region Business Methods

        /// <summary>
        /// Gets a id event property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDEventProperty = RegisterProperty<int>(p => p.IDEvent);

        /// <summary>
        /// Gets the id event.
        /// </summary>
        public int IDEvent
        {
            get { return ReadProperty(IDEventProperty); }
        }

        /// <summary>
        /// Gets a id system event type property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDEventTypeProperty = RegisterProperty<int>(p => p.IDEventType);

        /// <summary>
        /// Gets the id system event type.
        /// </summary>
        public int IDEventType
        {
            get { return ReadProperty(IDEventTypeProperty); }
        }

        /// <summary>
        /// Gets a id message template property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDMessageTemplateProperty = RegisterProperty<int>(p => p.IDMessageTemplate);

        /// <summary>
        /// Gets the id message template.
        /// </summary>
        public int IDMessageTemplate
        {
            get { return ReadProperty(IDMessageTemplateProperty); }
        }

        /// <summary>
        /// Gets a send sms property.
        /// </summary>
        private static readonly IPropertyInfo<bool> SendSmsProperty = RegisterProperty<bool>(p => p.SendSms, Resources.EventMessage_SendSms);

        /// <summary>
        /// Gets the send sms.
        /// </summary>
        public bool SendSms
        {
            get { return ReadProperty(SendSmsProperty); }
        }

        /// <summary>
        /// Gets a sms recipient property.
        /// </summary>
        private static readonly IPropertyInfo<string> SmsRecipientProperty = RegisterProperty<string>(p => p.SmsRecipient, Resources.EventMessageView_SmsRecipient);

        /// <summary>
        /// Gets the sms recipient.
        /// </summary>
        public string SmsRecipient
        {
            get { return ReadProperty(SmsRecipientProperty); }
        }

        /// <summary>
        /// Gets a sms message property.
        /// </summary>
        private static readonly IPropertyInfo<string> SmsMessageProperty = RegisterProperty<string>(p => p.SmsMessage, Resources.MessageTemplate_SmsMessage);

        /// <summary>
        /// Gets the sms message.
        /// </summary>
        public string SmsMessage
        {
            get { return ReadProperty(SmsMessageProperty); }
        }

        /// <summary>
        /// Gets a send email property.
        /// </summary>
        private static readonly IPropertyInfo<bool> SendEmailProperty = RegisterProperty<bool>(p => p.SendEmail, Resources.EventMessage_SendEmail);

        /// <summary>
        /// Gets the send email.
        /// </summary>
        public bool SendEmail
        {
            get { return ReadProperty(SendEmailProperty); }
        }

        /// <summary>
        /// Gets a mail recipient property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailRecipientProperty = RegisterProperty<string>(p => p.EmailRecipient, Resources.EventMessageView_EmailRecipient);

        /// <summary>
        /// Gets the mail recipient.
        /// </summary>
        public string EmailRecipient
        {
            get { return ReadProperty(EmailRecipientProperty); }
        }

        /// <summary>
        /// Gets a email sender property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailSenderProperty = RegisterProperty<string>(p => p.EmailSender, Resources.EventMessage_EmailSender);

        /// <summary>
        /// Gets the email sender.
        /// </summary>
        public string EmailSender
        {
            get { return ReadProperty(EmailSenderProperty); }
        }

        /// <summary>
        /// Gets a email sender name property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailSenderNameProperty = RegisterProperty<string>(p => p.EmailSenderName, Resources.EventMessage_EmailSenderName);

        /// <summary>
        /// Gets the email sender name.
        /// </summary>
        public string EmailSenderName
        {
            get { return ReadProperty(EmailSenderNameProperty); }
        }

        /// <summary>
        /// Gets a email aimed to be carbon copied (CC) property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailCCProperty = RegisterProperty<string>(p => p.EmailCC, Resources.EventMessage_EmailCC);

        /// <summary>
        /// Gets the email aimed to be carbon copied (CC).
        /// </summary>
        public string EmailCC
        {
            get { return ReadProperty(EmailCCProperty); }
        }

        /// <summary>
        /// Gets a email aimed to be blind carbon copied (BCC) property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailBCCProperty = RegisterProperty<string>(p => p.EmailBCC, Resources.EventMessage_EmailBCC);

        /// <summary>
        /// Gets the email aimed to be blind carbon copied (BCC).
        /// </summary>
        public string EmailBCC
        {
            get { return ReadProperty(EmailBCCProperty); }
        }

        /// <summary>
        /// Gets a email subject property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailSubjectProperty = RegisterProperty<string>(p => p.EmailSubject, Resources.MessageTemplate_EmailSubject);

        /// <summary>
        /// Gets the email subject.
        /// </summary>
        public string EmailSubject
        {
            get { return ReadProperty(EmailSubjectProperty); }
        }

        /// <summary>
        /// Gets a email html message template property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailHtmlMessageProperty = RegisterProperty<string>(p => p.EmailHtmlMessage, Resources.MessageTemplate_EmailHtmlMessage);

        /// <summary>
        /// Gets the email html message template.
        /// </summary>
        public string EmailHtmlMessage
        {
            get { return ReadProperty(EmailHtmlMessageProperty); }
        }

        /// <summary>
        /// Gets a email text message template property.
        /// </summary>
        private static readonly IPropertyInfo<string> EmailTextMessageProperty = RegisterProperty<string>(p => p.EmailTextMessage, Resources.MessageTemplate_EmailTextMessage);

        /// <summary>
        /// Gets the email text message template.
        /// </summary>
        public string EmailTextMessage
        {
            get { return ReadProperty(EmailTextMessageProperty); }
        }

        /// <summary>
        /// Gets a email attachments property.
        /// </summary>
        private static readonly IPropertyInfo<string[]> EmailAttachmentsProperty = RegisterProperty<string[]>(p => p.EmailAttachments, Resources.EventMessageView_EmailAttachments);

        /// <summary>
        /// Gets the email attachments.
        /// </summary>
        public string[] EmailAttachments
        {
            get { return ReadProperty(EmailAttachmentsProperty); }
        }

        /// <summary>
        /// Gets a email server ID property.
        /// </summary>
        private static readonly IPropertyInfo<int> EmailServerIDProperty = RegisterProperty<int>(p => p.EmailServerID, new Fetch(false), new Insert(false), new Update(false));

        /// <summary>
        /// Gets the email server ID.
        /// </summary>
        public int EmailServerID
        {
            get { return ReadProperty(EmailServerIDProperty); }
        }

        /// <summary>
        /// Gets a is fetched property.
        /// </summary>
        private static readonly IPropertyInfo<bool> IsFetchedProperty = RegisterProperty<bool>(p => p.IsFetched, new Fetch(false), new Insert(false), new Update(false), new TrackStatus(false, false, false));

        /// <summary>
        /// Gets the is fetched.
        /// </summary>
        public bool IsFetched
        {
            get { return ReadProperty(IsFetchedProperty); }
            private set { LoadProperty(IsFetchedProperty, value); }
        }

        /// <summary>
        /// Applies the event message data to the messages and attachments.
        /// </summary>
        /// <param name="eventMessageDataList">The event message data list.</param>
        private void ApplyData(object[] eventMessageDataList)
        {
            var templateService = ServiceProvider.GetService<ITemplateService>();
            var properties = new IPropertyInfo<string>[]
                    {
                        SmsMessageProperty,
                        EmailSubjectProperty,
                        EmailHtmlMessageProperty,
                        EmailTextMessageProperty
                    };

            var eventType = (EventTypeEntry)GetContainerDial("EventTypeX").GetEntry("ID", IDEventType);
            var eventVarTypeEntries = GetContainerDial("EventVarTypeX");

            foreach (var property in properties)
            {
                var text = ReadProperty(property);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    var applyText = text;
                    foreach (var eventMessageData in eventMessageDataList)
                    {
                        applyText = templateService.Apply(applyText, eventMessageData);
                    }
                    LoadProperty(property, applyText);
                }
            }

            LoadProperty(SmsMessageProperty, TextSupport.ReplaceNonBreakingSpace(TextSupport.RemoveDiacritics(ReadProperty(SmsMessageProperty))));

            var attachments = ReadProperty(EmailAttachmentsProperty);
            var emailAttachments = new List<string>();
            var lineSplits = new[] { Environment.NewLine };
            for (int i = 0; i < attachments.Length; i++)
            {
                var attachment = attachments[i];

                if (!string.IsNullOrWhiteSpace(attachment))
                {
                    foreach (var eventMessageData in eventMessageDataList)
                    {
                        attachment = templateService.Apply(attachment, eventMessageData);
                    }

                    if (!string.IsNullOrWhiteSpace(attachment))
                    {
                        emailAttachments.AddRange(attachment.Split(lineSplits, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
            }

            LoadProperty(EmailAttachmentsProperty, emailAttachments.Where((i) => !string.IsNullOrWhiteSpace(i)).ToArray());
        }

        /// <summary>
        /// Gets the event message view of the given idEventType, idProject and idLanguage parameters with the given event message data list
        /// </summary>
        /// <param name="eventMessageDataList">The event message data list.</param>
        public static EventMessageView Get(int idEventType, int idProject, int idLanguage, object[] eventMessageDataList)
        {
            if (eventMessageDataList == null)
            {
                throw new ArgumentNullException("eventMessageDataList");
            }

            if (eventMessageDataList.Length == 0)
            {
                throw new ArgumentException("eventMessageDataList");
            }

            return Get(new Criteria(idEventType, idProject, idLanguage), eventMessageDataList);
        }

        /// <summary>
        /// Gets the event message view of the event message with the given event message data list.
        /// </summary>
        /// <param name="eventMessageDataList">The event message data list.</param>
        public static EventMessageView Get(EventMessage eventMessage, object[] eventMessageDataList)
        {
            if (eventMessage == null)
            {
                throw new ArgumentNullException("eventMessage");
            }

            if (eventMessageDataList == null)
            {
                throw new ArgumentNullException("eventMessageDataList");
            }

            if (eventMessageDataList.Length == 0)
            {
                throw new ArgumentException("eventMessageDataList");
            }

            var eventMessageView = new EventMessageView();
            eventMessageView.Fetch(new Criteria(eventMessage));

            eventMessageView.ApplyData(eventMessageDataList);
            return eventMessageView;
        }

        /// <summary>
        /// Gets the event message view of the given criteria
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        private static EventMessageView Get(Criteria criteria, object[] eventMessageDataList)
        {
            EventMessageView eventMessageView;
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                eventMessageView = new EventMessageView();
                eventMessageView.Fetch(criteria);
            }
            else
            {
                eventMessageView = DataPortal.Fetch<EventMessageView>(criteria);
            }

            eventMessageView.ApplyData(eventMessageDataList);
            return eventMessageView;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventMessageView" /> class.
        /// </summary>
        private EventMessageView()
        {
            /* Require use of factory methods */
        }

        #endregion

        #region Serialization Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EventMessageView" /> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private EventMessageView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Fetch

        /// <summary>
        /// Fetches the event message view.
        /// </summary>
        /// <remarks>
        /// From DataLayer
        /// </remarks>
        private void Fetch(Criteria criteria)
        {
            MessageTemplate mt = null;
            if(criteria.EventMessage == null)
            {
                var map = new DataMap(3)
                {
                    {"IDEventType", criteria.IDEventType},
                    {"IDProject", criteria.IDProject},
                    {"IDLanguage", criteria.IDLanguage}
                };

                if(TryFetch("pEventMessageView_S", map))
                {
                    mt = (MessageTemplate)GetContainerDial("MessageTemplateDialX").GetEntry("ID", IDMessageTemplate);
                }
            }
            else
            {
                var eventMessage = criteria.EventMessage;
                mt = eventMessage.MessageTemplateInternal;

                LoadProperty(IDEventProperty, eventMessage.IDEvent);
                LoadProperty(IDEventTypeProperty, eventMessage.IDEventType);
                LoadProperty(SendSmsProperty, eventMessage.SendSms);
                LoadProperty(SendEmailProperty, eventMessage.SendEmail);
                LoadProperty(EmailSenderProperty, eventMessage.EmailSender);
                LoadProperty(EmailSenderNameProperty, eventMessage.EmailSenderName);
                LoadProperty(EmailCCProperty, eventMessage.EmailCC);
                LoadProperty(EmailBCCProperty, eventMessage.EmailBCC);
            }

            if (mt != null)
            {
                LoadTemplates(mt);
            }
            else
            {
                LoadDefaults();
            }

            var project = (ProjectEntry)GetContainerDial("ProjectX").GetEntry("ID", criteria.IDProject);
            LoadProperty(EmailServerIDProperty, project != null && project.EMailServerID != int.MinValue ? project.EMailServerID : 1);

            IsFetched = mt != null;
            MarkOld();
        }

        /// <summary>
        /// Loads the default property values.
        /// </summary>
        private void LoadDefaults()
        {
            LoadProperty(EmailAttachmentsProperty, new string[] { });
        }

        /// <summary>
        /// Loads the property values from a template.
        /// </summary>
        private void LoadTemplates(MessageTemplate mt)
        {
            LoadProperty(SmsMessageProperty, mt.SmsMessage);
            LoadProperty(EmailSubjectProperty, mt.EmailSubject);
            LoadProperty(EmailHtmlMessageProperty, mt.EmailHtmlMessage);
            LoadProperty(EmailTextMessageProperty, mt.EmailTextMessage);
            LoadProperty(EmailAttachmentsProperty, mt.MessageTemplateAttachmentCollection.Select((i) => i.Url).ToArray());
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Called when retrieving an object from the data source.
        /// </summary>
        /// <param name="criteria">The parameter criteria object.</param>
        /// <remarks>
        /// Called from Criteria
        /// </remarks>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Represents the criteria.
        /// </summary>
        [Serializable()]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Business Methods

            /// <summary>
            /// Gets a id event type property.
            /// </summary>
            private static readonly IPropertyInfo<int> IDEventTypeProperty = RegisterProperty<int>(p => p.IDEventType);

            /// <summary>
            /// Gets the id event type.
            /// </summary>
            public int IDEventType
            {
                get { return ReadProperty(IDEventTypeProperty); }
                private set { LoadProperty(IDEventTypeProperty, value); }
            }

            /// <summary>
            /// Gets a id project property.
            /// </summary>
            private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);

            /// <summary>
            /// Gets the id project.
            /// </summary>
            public int IDProject
            {
                get { return ReadProperty(IDProjectProperty); }
                private set { LoadProperty(IDProjectProperty, value); }
            }

            /// <summary>
            /// Gets a id language property.
            /// </summary>
            private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);

            /// <summary>
            /// Gets the id language.
            /// </summary>
            public int IDLanguage
            {
                get { return ReadProperty(IDLanguageProperty); }
                private set { LoadProperty(IDLanguageProperty, value); }
            }

            /// <summary>
            /// Gets a event message property.
            /// </summary>
            private static readonly IPropertyInfo<EventMessage> EventMessageProperty = RegisterProperty<EventMessage>(p => p.EventMessage);

            /// <summary>
            /// Gets the event message.
            /// </summary>
            public EventMessage EventMessage
            {
                get { return ReadProperty(EventMessageProperty); }
                private set { LoadProperty(EventMessageProperty, value); }
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria" /> class.
            /// </summary>
            /// <param name="idEventType">The id event type.</param>
            /// <param name="idProject">The id project.</param>
            /// <param name="idLanguage">The id language.</param>
            public Criteria(int idEventType, int idProject, int idLanguage)
            {
                IDEventType = idEventType;
                IDProject = idProject;
                IDLanguage = idLanguage;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria" /> class.
            /// </summary>
            public Criteria(EventMessage eventMessage)
            {
                EventMessage = eventMessage;
            }

            #endregion

            #region Serialization Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria" /> class.
            /// </summary>
            /// <param name="info">The serialization info.</param>
            /// <param name="context">The streaming context.</param>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            #endregion
        }

        #endregion
    }
}
