/*
 * Models sending one e-mail as a step of a task's operation list. InitOperation builds a new EMail
 * child from a parameter dictionary. It fills in the addresses, then either takes the subject and
 * body as given or renders them from a message template, and adds attachments given as paths or as
 * bytes. GetOperationParameters writes the e-mail back out under keys that InitOperation partly
 * reads, such as EMailIDEMailServer and EMailAttachments. ConfirmOperation stamps the task's
 * ticket number into the subject and copies the body into the description, and ProcessOperation
 * sends the mail. Update saves the child e-mail before the operation row so that IDEMail matches
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using AvalancheX.Transport.Client;
using AvalancheX.Services;
using AvalancheX.Components;
using AvalancheX.Tools;


namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class OperationEMail : Operation
    {
        #region " Business Methods "

        /// <summary>
        /// Holds the ID of the linked EMail. It is copied from the new EMail in InitOperation and,
        /// for a new operation, copied again in Update after the EMail is saved.
        /// </summary>
        private static IPropertyInfo<Int32> IDEMailProperty = RegisterProperty<Int32>(p => ((OperationEMail)p).IDEMail);
        public int IDEMail
        {
            get { return ReadProperty(IDEMailProperty); }
            private set { SetProperty(IDEMailProperty, value); }
        }

        private static IPropertyInfo<EMail> EMailProperty = RegisterProperty<EMail>(p => ((OperationEMail)p).EMail);
        public EMail EMail
        {
            // Loads the e-mail synchronously by IDEMail on the first read and hands down the
            // operation's read-only flag. Later reads return the stored value, and
            // EnsureEMailLoaded is the async path to the same field.
            get
            {
                if (!this.FieldManager.FieldHasValue(EMailProperty))
                {
                    this.LoadProperty(EMailProperty, EMail.Get(this.IDEMail));
                    this.EMail.IsReadOnly = this.IsReadOnly;
                }

                return ReadProperty(EMailProperty);
            }
        }
        /// <summary>
        /// Fetches the e-mail only when ShouldLoadPropertyAsync reports that a load is needed, and
        /// holds BusyBlock during the await. It sets the read-only flag before storing the value
        /// and raises PropertyChanged so listeners see it. It returns the stored value whether or
        /// not a fetch happened.
        /// </summary>
        public async Task<EMail> EnsureEMailLoaded()
        {
            if (this.ShouldLoadPropertyAsync(EMailProperty))
            {
                using (BusyBlock)
                {
                    var propValue = await EMail.GetAsync(this.IDEMail);

                    propValue.IsReadOnly = this.IsReadOnly;
                    this.LoadProperty(EMailProperty, propValue);
                    this.OnPropertyChanged(EMailProperty);
                }
            }

            return ReadProperty(EMailProperty);
        }
        /// <summary>
        /// Reading this.EMail here loads it lazily if it isn't loaded yet. Only attachments with a
        /// non-empty AttachmentKey are exported. Each becomes a tuple of file name, content type,
        /// empty string, local path and key, the same shape InitOperation reads from
        /// EMailAttachments.
        /// </summary>
        public override Dictionary<String, Object> GetOperationParameters()
        {
            return new Dictionary<String, Object>
            {
                { "EMailEMailKeySource", this.EMail.EMailKey },
                { "EMailIDEMailServer", this.EMail.IDEMailServer },
                { "EMailAddrTo", this.EMail.AddrTo },
                { "EMailAddrFrom", this.EMail.AddrFrom },
                { "EMailSubject", this.EMail.Subject },
                { "EMailPrevBody", this.EMail.Body },
                { "EMailAttachments", this.EMail.EMailAttachmentCollection.Where(ea => !String.IsNullOrEmpty(ea.AttachmentKey)).Select(ea => new Tuple<String, String, String, String, String>(ea.FileName, ea.ContentType, String.Empty, ea.LocalFilePath, ea.AttachmentKey)).ToArray() },
                { "EMailAddrCC", this.EMail.AddrCC },
            };
        }
        public override void InitOperation(Dictionary<String, Object> parameters)
        {
            // Passed as the first argument of EMail.New; it doesn't come from the parameters.
            const Int32 EMAIL_OPERATION_TYPE = 20;

            // A null dictionary becomes an empty one, so the base call and every lookup below run
            // against a real dictionary.
            if (parameters == null)
                parameters = new Dictionary<String, Object>();

            base.InitOperation(parameters);

            this.IDState = 0; // Default initialization value.

            // Server is taken from "EMailServerID", else "EMailIDEMailServer" (as GetOperationParameters
            // writes it), else 1; the time defaults to the current CEST time.
            var idEMailServer = parameters.GetParameterValueOrDefault("EMailServerID", parameters.GetParameterValueOrDefault("EMailIDEMailServer", 1));
            var eMailKey = parameters.GetParameterValueOrDefault("EMailEMailKey", String.Empty);
            var eMailTime = parameters.GetParameterValueOrDefault("EMailEMailTime", DateTimeSupport.CESTNow);

            // The child is stored with LoadProperty, and IDEMail is copied from it right away so
            // both agree before any save.
            LoadProperty(EMailProperty, EMail.New(EMAIL_OPERATION_TYPE, idEMailServer, eMailKey, eMailTime));
            this.IDEMail = this.EMail.IDEMail;
            this.EMail.AddrTo = parameters.GetParameterValue<String>("EMailAddrTo");
            this.EMail.AddrFrom = parameters.GetParameterValue<String>("EMailAddrFrom");
            this.EMail.NameFrom = parameters.GetParameterValue<String>("EMailNameFrom");

            // CC is only assigned when the key is present, so a missing key leaves whatever
            // EMail.New set.
            if (parameters.ContainsKey("EMailAddrCC"))
                this.EMail.AddrCC = parameters.GetParameterValue<String>("EMailAddrCC");

            // The presence of EMailBody chooses literal content. EMailSubject is only read on this
            // branch, and on the other branch the template sets both the subject and the body.
            if (parameters.ContainsKey("EMailBody"))
            {
                this.EMail.Subject = parameters.GetParameterValue<String>("EMailSubject");
                this.EMail.Body = parameters.GetParameterValue<String>("EMailBody");
            }
            else
            {
                var messageTemplateObject = parameters.GetParameterValue<Object>("MessageTemplateObject");
                var messageTemplate = parameters.GetParameterValueOrDefault<MessageTemplate>("MessageTemplate");

                // A MessageTemplate object passed in wins. Without one, the dial is searched by
                // IDMessageTemplate, or else by MessageTemplateName.
                if (messageTemplate == null)
                {
                    var messageTemplateDial = ToolSupport.GetDial("MessageTemplateDialX");

                    // Int32.MinValue marks a missing ID, so an ID of exactly that value falls
                    // through to the name lookup.
                    var idMessageTemplate = parameters.GetParameterValueOrDefault<Int32>("IDMessageTemplate", Int32.MinValue);

                    if (idMessageTemplate != Int32.MinValue)
                        messageTemplate = (MessageTemplate)messageTemplateDial.GetEntry("ID", idMessageTemplate);
                    else
                        messageTemplate = (MessageTemplate)messageTemplateDial.GetEntry("Name", parameters.GetParameterValue<String>("MessageTemplateName"));
                }

                OperationEMail.ApplyMessageTemplate(this.EMail, messageTemplate, messageTemplateObject);
            }

            // Path-based attachments: Item1 to Item4 go to AddNew and Item5 goes to
            // AttachmentKeySource on the new attachment.
            var attachments = parameters.GetParameterValue<Tuple<String, String, String, String, String>[]>("EMailAttachments");

            if (attachments != null)
                foreach (var emailAttachmentData in attachments)
                    this.EMail.EMailAttachmentCollection.AddNew(emailAttachmentData.Item1, emailAttachmentData.Item2, emailAttachmentData.Item3, emailAttachmentData.Item4).AttachmentKeySource = emailAttachmentData.Item5;

            // This is set even when no attachment list was given, so it reflects whatever the
            // collection holds. It is recomputed below only if binary attachments arrive.
            this.EMail.HasAttachments = this.EMail.EMailAttachmentCollection.Count > 0;

            var binaryAttachments = parameters.GetParameterValue<Tuple<String, String, Byte[]>[]>("BinaryAttachmentList");

            if (binaryAttachments != null)
            {
                // An empty or null content type becomes "unknown/unknown". The two string fields
                // are passed empty and the bytes go last.
                foreach (var emailAttachmentData in binaryAttachments)
                    this.EMail.EMailAttachmentCollection.AddNew(emailAttachmentData.Item1, String.IsNullOrEmpty(emailAttachmentData.Item2) ? "unknown/unknown" : emailAttachmentData.Item2, "", "", emailAttachmentData.Item3);

                this.EMail.HasAttachments = this.EMail.EMailAttachmentCollection.Count > 0;
            }
        }
        public override void ConfirmOperation()
        {
            base.ConfirmOperation();

            var task = this.OperationCollection.Task;

            // The ticket number is added to the subject only when none can be parsed from the
            // current subject.
            if (String.IsNullOrEmpty(EMail.ParseTicketNumberFromText(this.EMail.Subject)))
                this.EMail.Subject = EMail.FormatNumberTicketToText(Ticket.GetTicketNumberFromID(task.IDTicket), this.EMail.Subject);

            // BodyText is preferred when it is non-empty, otherwise Body. The result is appended
            // to an existing description on a new line rather than replacing it.
            var myBody = String.IsNullOrEmpty(this.EMail.BodyText) ? this.EMail.Body : this.EMail.BodyText;

            if (String.IsNullOrEmpty(this.Description))
                this.Description = myBody;
            else
                this.Description += Environment.NewLine + myBody;
        }
        public override void ProcessOperation()
        {
            // IDState becomes 1 only after Send returns, so an exception from Send leaves the
            // previous state.
            this.EMail.Send();

            this.IDState = 1;
        }
        public override Boolean IsReadOnly
        {
            get
            {
                return base.IsReadOnly;
            }

            set
            {
                // The flag reaches the EMail only if it is already loaded. Otherwise the loaders
                // copy it later, so setting the flag never forces a fetch.
                base.IsReadOnly = value;

                if (this.FieldManager.FieldHasValue(EMailProperty))
                    this.EMail.IsReadOnly = this.IsReadOnly;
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
        /// Renders the subject from EmailSubject and the body from EmailHtmlMessage against the
        /// same data object, using the ITemplateService resolved from ServiceProvider.
        /// </summary>
        private static void ApplyMessageTemplate(EMail email, MessageTemplate messageTemplate, Object messageTemplateObject)
        {
            var templateService = ServiceProvider.GetService<ITemplateService>();

            email.Subject = templateService.Apply(messageTemplate.EmailSubject, messageTemplateObject);
            email.Body = templateService.Apply(messageTemplate.EmailHtmlMessage, messageTemplateObject);
        }
        #endregion " Private "

        #endregion " Business Methods "
        #region " Business and Validation Rules "

        /// <summary>
        /// Lists IDEMailProperty as the only property this subtype adds to the base Operation's
        /// set.
        /// </summary>
        internal static IPropertyInfo[] GetAdditionalProperties()
        {
            return new IPropertyInfo[]
            {
                IDEMailProperty
            };
        }
        protected override void AddBusinessRules()
        {
            // IDEMail must carry a value for the operation to be valid.
            ValidationRules.AddRule(CommonRules.ValueRequired<Int32>, new RuleArgs(IDEMailProperty));
        }
        #endregion " Business and Validation Rules "
        #region " Factory Methods "

        /// <summary>
        /// Builds the operation through Create with a Criteria holding the type, task, description
        /// and user. The e-mail itself is only made later by InitOperation.
        /// </summary>
        public static OperationEMail New(Int32 idOperationType, Int32 idTask, String description, Int32 idUser)
        {
            var result = new OperationEMail();

            result.Create(new Operation.Criteria(idOperationType, idTask, description, idUser));

            return result;
        }
        /// <summary>
        /// Rebuilds an existing operation from a data row. The EMail child is not loaded here but
        /// on first access.
        /// </summary>
        internal static OperationEMail Get(DataMap map)
        {
            return new OperationEMail(map);
        }
        #endregion " Factory Methods "
        #region " Constructors "

        private OperationEMail() : base() { /* Require use of factory methods */ }

        #region " Serialization "

        private OperationEMail(DataMap map) : this()
        {
            this.Fetch(map);
        }
        private OperationEMail(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion " Serialization "
        #endregion " Constructors "
        #region " Data Access "

        protected override void Create(Operation.Criteria criteria)
        {
            base.Create(criteria);
        }
        internal override void Update()
        {
            // Nothing is saved when neither the operation nor its children are dirty.
            if (!this.IsDirty)
                return;

            // The e-mail is saved before the operation row. For a new operation its IDEMail is
            // then reloaded so the row written by pOperationEMail_IU carries the saved e-mail's
            // ID.
            if (this.FieldManager.FieldHasValue(EMailProperty))
            {
                this.EMail.Update();

                if (this.IsNew)
                    this.LoadProperty(IDEMailProperty, this.EMail.IDEMail);
            }

            // The operation row is written only when its own fields changed, though MarkOld runs
            // after any dirty save.
            if (this.IsSelfDirty)
                this.Update("pOperationEMail_IU");

            this.MarkOld();
        }
        #endregion " Data Access "
    }
}
