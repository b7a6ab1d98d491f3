/*
 * Builds a ready-to-send SMS and email message for an object by loading the message settings and
 * their message template, then filling the template texts and attachment lists with
 * caller-supplied data objects. The public Get methods validate the data list, choose between a
 * database lookup by key fields and an already loaded ObjectMessage, run Fetch, and finish with
 * ApplyData. Fetch fills the properties either from a stored procedure and the template container
 * or from the ObjectMessage, then resolves the email server from the project. ApplyData must run
 * after Fetch, because it rewrites the fetched template texts in place.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Read-only view whose public properties have getters only; values are set internally through
    /// LoadProperty during Fetch and ApplyData.
    /// </summary>
    [Serializable]
    public sealed class ObjectMessageView : AvalancheX.BusinessBase<ObjectMessageView>
    {
        #region Business Properties and Methods

        private static IPropertyInfo<int> IDObjectMessageProperty = RegisterProperty<int>(p => p.IDObjectMessage, new Key());
        public int IDObjectMessage => ReadProperty<int>(IDObjectMessageProperty);

        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType => ReadProperty<int>(IDObjectTypeProperty);

        private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
        public int IDOwner => ReadProperty<int>(IDOwnerProperty);

        private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
        public int IDProject => ReadProperty<int>(IDProjectProperty);

        private static IPropertyInfo<int> IDMessageTemplateProperty = RegisterProperty<int>(p => p.IDMessageTemplate);
        public int IDMessageTemplate => ReadProperty<int>(IDMessageTemplateProperty);

        private static IPropertyInfo<bool> IsSystemProperty = RegisterProperty<bool>(p => p.IsSystem);
        public bool IsSystem => ReadProperty<bool>(IsSystemProperty);

        private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
        public string Code => ReadProperty<string>(CodeProperty);

        private static IPropertyInfo<bool> SendSmsProperty = RegisterProperty<bool>(p => p.SendSms, BRATEREX.Library.Properties.Resources.EventMessage_SendSms);
        public bool SendSms => ReadProperty<bool>(SendSmsProperty);

        private static IPropertyInfo<string> SmsRecipientProperty = RegisterProperty<string>(p => p.SmsRecipient, BRATEREX.Library.Properties.Resources.EventMessageView_SmsRecipient);
        public string SmsRecipient => ReadProperty<string>(SmsRecipientProperty);

        private static IPropertyInfo<string> SmsMessageProperty = RegisterProperty<string>(p => p.SmsMessage, BRATEREX.Library.Properties.Resources.MessageTemplate_SmsMessage);
        public string SmsMessage => ReadProperty<string>(SmsMessageProperty);

        private static IPropertyInfo<bool> SendEmailProperty = RegisterProperty<bool>(p => p.SendEmail, BRATEREX.Library.Properties.Resources.EventMessage_SendEmail);
        public bool SendEmail => ReadProperty<bool>(SendEmailProperty);

        private static IPropertyInfo<string> EmailRecipientProperty = RegisterProperty<string>(p => p.EmailRecipient, BRATEREX.Library.Properties.Resources.EventMessageView_EmailRecipient);
        public string EmailRecipient => ReadProperty<string>(EmailRecipientProperty);

        private static IPropertyInfo<string> EmailSenderProperty = RegisterProperty<string>(p => p.EmailSender, BRATEREX.Library.Properties.Resources.EventMessage_EmailSender);
        public string EmailSender => ReadProperty<string>(EmailSenderProperty);

        private static IPropertyInfo<string> EmailSenderNameProperty = RegisterProperty<string>(p => p.EmailSenderName, BRATEREX.Library.Properties.Resources.EventMessage_EmailSenderName);
        public string EmailSenderName => ReadProperty<string>(EmailSenderNameProperty);

        private static IPropertyInfo<string> EmailCCProperty = RegisterProperty<string>(p => p.EmailCC, BRATEREX.Library.Properties.Resources.EventMessage_EmailCC);
        public string EmailCC => ReadProperty<string>(EmailCCProperty);

        private static IPropertyInfo<string> EmailBCCProperty = RegisterProperty<string>(p => p.EmailBCC, BRATEREX.Library.Properties.Resources.EventMessage_EmailBCC);
        public string EmailBCC => ReadProperty<string>(EmailBCCProperty);

        private static IPropertyInfo<string> EmailSubjectProperty = RegisterProperty<string>(p => p.EmailSubject, BRATEREX.Library.Properties.Resources.MessageTemplate_EmailSubject);
        public string EmailSubject => ReadProperty<string>(EmailSubjectProperty);

        private static IPropertyInfo<string> EmailHtmlMessageProperty = RegisterProperty<string>(p => p.EmailHtmlMessage, BRATEREX.Library.Properties.Resources.MessageTemplate_EmailHtmlMessage);
        public string EmailHtmlMessage => ReadProperty<string>(EmailHtmlMessageProperty);

        private static IPropertyInfo<string> EmailTextMessageProperty = RegisterProperty<string>(p => p.EmailTextMessage, BRATEREX.Library.Properties.Resources.MessageTemplate_EmailTextMessage);
        public string EmailTextMessage => ReadProperty<string>(EmailTextMessageProperty);

        private static IPropertyInfo<string[]> EmailAttachmentsProperty = RegisterProperty<string[]>(p => p.EmailAttachments, BRATEREX.Library.Properties.Resources.EventMessageView_EmailAttachments);
        public string[] EmailAttachments => ReadProperty<string[]>(EmailAttachmentsProperty);

        /// <summary>
        /// Taken from the project entry in Fetch, with 1 used when the project has no usable server
        /// ID.
        /// </summary>
        private static IPropertyInfo<int> EmailServerIDProperty = RegisterProperty<int>(p => p.EmailServerID,
            new Fetch(false),
            new Insert(false),
            new Update(false));
        public int EmailServerID => ReadProperty<int>(EmailServerIDProperty);

        /// <summary>
        /// Fetch sets this from whether a message template was found, so false means the texts and
        /// attachments were not loaded from a template.
        /// </summary>
        private static IPropertyInfo<bool> IsFetchedProperty = RegisterProperty<bool>(p => p.IsFetched,
            new Fetch(false),
            new Insert(false),
            new Update(false),
            new TrackStatus(false, false, false));
        public bool IsFetched
        {
            get => ReadProperty<bool>(IsFetchedProperty);
            private set => LoadProperty<bool>(IsFetchedProperty, value);
        }

        /// <summary>
        /// Runs each template text through the template service once per data object, in list
        /// order, with each pass working on the previous pass's output. So a placeholder filled by
        /// the first object can still be matched by the second, and reordering the list can change
        /// the result. Blank templates are left as they are.
        /// </summary>
        private void ApplyData(object[] objectMessageDataList)
        {
            var ts = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Business.ITemplateService>();

            // Only these four properties are treated as templates; recipients, sender and copy
            // fields are not filled from the data objects.
            foreach (IPropertyInfo<string> ipiTemplate in new[] { SmsMessageProperty, EmailSubjectProperty, EmailHtmlMessageProperty, EmailTextMessageProperty })
            {
                var template = ReadProperty<string>(ipiTemplate);
                if (!String.IsNullOrWhiteSpace(template))
                {
                    var message = template;
                    foreach (var odt in objectMessageDataList)
                    {
                        message = ts.Apply(message, odt);
                    }
                    LoadProperty<string>(ipiTemplate, message);
                }
            }

            // Runs after substitution, so values inserted from the data objects also lose
            // diacritics and non-breaking spaces in the SMS text. It runs even when the SMS
            // template was blank.
            LoadProperty<string>(SmsMessageProperty, AvalancheX.Components.TextSupport.ReplaceNonBreakingSpace(AvalancheX.Components.TextSupport.RemoveDiacritics(ReadProperty<string>(SmsMessageProperty))));

            // Each attachment entry is a template that, once filled, may expand to several
            // attachment entries, one per line.
            var attachmentTemplates = ReadProperty<string[]>(EmailAttachmentsProperty);
            var attachmentList = new System.Collections.Generic.List<string>();
            // The separator is the platform line break, "\r\n" on Windows and "\n" elsewhere, so
            // filled text must use that break to split.
            var separators = new[] { Environment.NewLine };
            // Relies on the array being set by either LoadTemplates or LoadDefaults in Fetch.
            for (int i = 0; i < attachmentTemplates.Length; i++)
            {
                var template = attachmentTemplates[i];
                if (String.IsNullOrWhiteSpace(template)) continue;
                foreach (var odt in objectMessageDataList)
                {
                    template = ts.Apply(template, odt);
                }
                // A template that resolves to only whitespace contributes nothing.
                if (String.IsNullOrWhiteSpace(template)) continue;
                // Example: a template that resolves to "a.pdf", a line break, an empty line, then
                // "b.pdf" yields two entries, because empty pieces are dropped.
                attachmentList.AddRange(
                    template.Split(
                        separators,
                        StringSplitOptions.RemoveEmptyEntries));
            }
            // Also drops pieces made only of spaces, which RemoveEmptyEntries keeps; "a.pdf", "  "
            // becomes just "a.pdf".
            LoadProperty<string[]>(EmailAttachmentsProperty, attachmentList.Where(i => !String.IsNullOrWhiteSpace(i)).ToArray());
        }

        private ObjectMessageView() { /* require use of factory methods */ }

        private ObjectMessageView(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Looks up the message settings by object type, owner, project, system flag, code and
        /// language. Requires at least one data object; a null list throws ArgumentNullException
        /// and an empty one throws ArgumentException.
        /// </summary>
        public static ObjectMessageView Get(int idObjectType, int idOwner, int idProject, bool isSystem, string code, int idLanguage, object[] objectMessageDataList)
        {
            if (objectMessageDataList == null) throw new ArgumentNullException(nameof(objectMessageDataList));
            if (objectMessageDataList.Length == 0) throw new ArgumentException(nameof(objectMessageDataList));
            return (Get(new Criteria(idObjectType, idOwner, idProject, isSystem, code, idLanguage), objectMessageDataList));
        }

        /// <summary>
        /// Builds the view from an ObjectMessage already in memory. It always fetches in the
        /// current process rather than going through the data portal, then applies the data
        /// objects.
        /// </summary>
        public static ObjectMessageView Get(ObjectMessage objectMessage, object[] objectMessageDataList)
        {
            if (objectMessage == null) throw new ArgumentNullException(nameof(objectMessage));
            if (objectMessageDataList == null) throw new ArgumentNullException(nameof(objectMessageDataList));
            if (objectMessageDataList.Length == 0) throw new ArgumentException(nameof(objectMessageDataList));

            var obj = new ObjectMessageView();

            obj.Fetch(new Criteria(objectMessage));

            obj.ApplyData(objectMessageDataList);

            return obj;
        }

        /// <summary>
        /// On the client the object is created and fetched directly. Anywhere else the fetch goes
        /// through the data portal, which in this class reaches DataPortalFetch and so the same
        /// Fetch. ApplyData always runs here in the calling process, after the object comes back.
        /// </summary>
        private static ObjectMessageView Get(Criteria criteria, object[] objectMessageDataList)
        {
            ObjectMessageView returnValue = null;

            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                returnValue = new ObjectMessageView();
                returnValue.Fetch(criteria);
            }
            else
            {
                returnValue = AvalancheX.Transport.Client.DataPortal.Fetch<ObjectMessageView>(criteria);
            }

            returnValue.ApplyData(objectMessageDataList);

            return returnValue;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Has two branches, chosen by whether the criteria carries an ObjectMessage. Both branches
        /// end with the same template loading, email server lookup, IsFetched flag and MarkOld.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            MessageTemplate messageTemplate = null;

            if (criteria.ObjectMessage == null)
            {
                // Sized for the six lookup parameters added below.
                var dmParams = new AvalancheX.Data.DataMap(6);
                dmParams.Add("IDObjectType", criteria.IDObjectType);
                dmParams.Add("IDOwner", criteria.IDOwner);
                dmParams.Add("IDProject", criteria.IDProject);
                dmParams.Add("IsSystem", criteria.IsSystem);
                dmParams.Add("Code", criteria.Code);
                dmParams.Add("IDLanguage", criteria.IDLanguage);

                // When nothing is found, messageTemplate stays null, so the object falls back to
                // LoadDefaults and IsFetched ends up false.
                var found = TryFetch("pObjectMessageView_S", dmParams);
                // The template is looked up with the IDMessageTemplate value as it stands after
                // TryFetch.
                if (found) messageTemplate = (MessageTemplate)GetContainerDial("MessageTemplateDialX").GetEntry("ID", this.IDMessageTemplate);
            }

            else
            {
                // In this branch the template comes directly from the ObjectMessage, and only the
                // fields listed below are copied onto the view.
                var om = criteria.ObjectMessage;

                messageTemplate = om.MessageTemplate;

                this.LoadProperty<int>(IDObjectMessageProperty, om.IDObjectMessage);
                this.LoadProperty<int>(IDObjectTypeProperty, om.IDObjectType);
                this.LoadProperty<int>(IDOwnerProperty, om.IDOwner);
                this.LoadProperty<int>(IDProjectProperty, om.IDProject);
                this.LoadProperty<int>(IDMessageTemplateProperty, om.IDMessageTemplate);
                this.LoadProperty<bool>(IsSystemProperty, om.IsSystem);
                this.LoadProperty<string>(CodeProperty, om.Code);
                this.LoadProperty<bool>(SendSmsProperty, om.SendSms);
                this.LoadProperty<bool>(SendEmailProperty, om.SendEmail);
                this.LoadProperty<string>(EmailSenderProperty, om.EmailSender);
                this.LoadProperty<string>(EmailSenderNameProperty, om.EmailSenderName);
                this.LoadProperty<string>(EmailCCProperty, om.EmailCC);
                this.LoadProperty<string>(EmailBCCProperty, om.EmailBCC);
            }

            // One of these two must run, because ApplyData reads the attachment array's Length.
            if (messageTemplate != null) LoadTemplates(messageTemplate);
            else LoadDefaults();

            // Criteria built from an ObjectMessage does not set its own IDProject, so the project
            // comes from the ObjectMessage in that case.
            var idProject = criteria.ObjectMessage == null ? criteria.IDProject : criteria.ObjectMessage.IDProject;
            var projectEntry = (ProjectEntry)GetContainerDial("ProjectX").GetEntry("ID", idProject);
            // Example: a project whose EMailServerID is 3 gives 3. A missing project entry, or one
            // holding Int32.MinValue, gives 1.
            this.LoadProperty<int>(EmailServerIDProperty, projectEntry != null && projectEntry.EMailServerID != Int32.MinValue ? projectEntry.EMailServerID : 1);

            IsFetched = (messageTemplate != null);
            // Marks the loaded object as existing data rather than new.
            this.MarkOld();
        }

        /// <summary>
        /// Used when no template was found: only the attachment list is given a value, as an empty
        /// array, and the text templates are left unset.
        /// </summary>
        private void LoadDefaults()
        {
            this.LoadProperty<string[]>(EmailAttachmentsProperty, new string[] { });
        }

        /// <summary>
        /// Copies the four template texts and turns the template's attachment collection into an
        /// array of its Url values. ApplyData later fills these values from the data objects.
        /// </summary>
        private void LoadTemplates(MessageTemplate mt)
        {
            this.LoadProperty<string>(SmsMessageProperty, mt.SmsMessage);
            this.LoadProperty<string>(EmailSubjectProperty, mt.EmailSubject);
            this.LoadProperty<string>(EmailHtmlMessageProperty, mt.EmailHtmlMessage);
            this.LoadProperty<string>(EmailTextMessageProperty, mt.EmailTextMessage);
            this.LoadProperty<string[]>(EmailAttachmentsProperty, mt.MessageTemplateAttachmentCollection.Select(i => i.Url).ToArray());
        }

        #endregion

        #region DataPortal Hooks

        /// <summary>
        /// Data portal entry point for the non-client path in the private Get; the criteria passed
        /// there is always this class's Criteria.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Carries the lookup in one of two forms. One form holds the six key values and leaves
        /// ObjectMessage unset. The other holds only the ObjectMessage. Fetch uses ObjectMessage
        /// being null to tell the two forms apart.
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            public int IDObjectType
            {
                get => ReadProperty<int>(IDObjectTypeProperty);
                private set => LoadProperty<int>(IDObjectTypeProperty, value);
            }

            private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            public int IDOwner
            {
                get => ReadProperty<int>(IDOwnerProperty);
                private set => LoadProperty<int>(IDOwnerProperty, value);
            }

            private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            public int IDProject
            {
                get => ReadProperty<int>(IDProjectProperty);
                private set => LoadProperty<int>(IDProjectProperty, value);
            }

            private static IPropertyInfo<bool> IsSystemProperty = RegisterProperty<bool>(p => p.IsSystem);
            public bool IsSystem
            {
                get => ReadProperty<bool>(IsSystemProperty);
                private set => LoadProperty<bool>(IsSystemProperty, value);
            }

            private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
            public string Code
            {
                get => ReadProperty<string>(CodeProperty);
                private set => LoadProperty<string>(CodeProperty, value);
            }

            private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
            public int IDLanguage
            {
                get => ReadProperty<int>(IDLanguageProperty);
                private set => LoadProperty<int>(IDLanguageProperty, value);
            }

            private static IPropertyInfo<ObjectMessage> ObjectMessageProperty = RegisterProperty<ObjectMessage>(p => p.ObjectMessage);
            public ObjectMessage ObjectMessage
            {
                get => ReadProperty<ObjectMessage>(ObjectMessageProperty);
                private set => LoadProperty<ObjectMessage>(ObjectMessageProperty, value);
            }

            public Criteria(int idObjectType, int idOwner, int idProject, bool isSystem, string code, int idLanguage)
            {
                IDObjectType = idObjectType;
                IDOwner = idOwner;
                IDProject = idProject;
                IsSystem = isSystem;
                Code = code;
                IDLanguage = idLanguage;
            }

            /// <summary>
            /// Leaves the key fields unset, so Fetch must read them from the ObjectMessage and not
            /// from this criteria.
            /// </summary>
            public Criteria(ObjectMessage objectMessage)
            {
                this.ObjectMessage = objectMessage;
            }

            /// <summary>
            /// Used when the criteria is deserialized, for example when it is sent through the data
            /// portal; the base class restores the property values.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { /* nothing to do */ }
        }

        #endregion
    }
}
