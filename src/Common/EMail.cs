using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using BRATEREX.Library.Properties;
using VELVITO.Library.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Email.
    /// </summary>
    [Serializable()]
    public sealed class EMail : BusinessBase<EMail>
    {
        /// <summary>
        /// IDEMailProperty property info.
        /// </summary>
        static IPropertyInfo<int> IDEMailProperty = RegisterProperty<int>(p => p.IDEMail, new PropertyMetadata.Key());

        /// <summary>
        /// Identificador del correo electrónico.
        /// </summary>
        public int IDEMail
        {
            // New mails carry a negative ID until saved. Stored mails carry the ID given by the
            // database.
            get { return ReadProperty(IDEMailProperty); }
        }

        /// <summary>
        /// IDEMailServerProperty property info.
        /// </summary>
        static IPropertyInfo<int> IDEMailServerProperty = RegisterProperty<int>(p => p.IDEMailServer, resourceName: nameof(Resources.EMail_IDEMailServer));

        /// <summary>
        /// Identificador del servidor de correo.
        /// </summary>
        public int IDEMailServer
        {
            get { return ReadProperty(IDEMailServerProperty); }
        }

        /// <summary>
        /// IDEMailTypeProperty property info.
        /// </summary>
        static IPropertyInfo<int> IDEMailTypeProperty = RegisterProperty<int>(p => p.IDEMailType, resourceName: nameof(Resources.EMail_IDEMailType));

        /// <summary>
        /// Identificador del tipo de correo electrónico.
        /// </summary>
        public int IDEMailType
        {
            get { return ReadProperty(IDEMailTypeProperty); }
        }

        /// <summary>
        /// EMailKeyProperty property info.
        /// </summary>
        static IPropertyInfo<string> EMailKeyProperty = RegisterProperty<string>(p => p.EMailKey, resourceName: nameof(Resources.EMail_EMailKey));

        /// <summary>
        /// Identificador del correo electrónico de la Aplicación origen.
        /// </summary>
        public string EMailKey
        {
            get { return ReadProperty(EMailKeyProperty); }
            private set
            {
                SetProperty(EMailKeyProperty, value);
                // IsLocalOnly is derived from EMailKey, so listeners must be told it changed too.
                OnPropertyChanged(nameof(IsLocalOnly));
            }
        }

        /// <summary>
        /// EMailKeySourceProperty property info.
        /// </summary>
        static IPropertyInfo<string> EMailKeySourceProperty = RegisterProperty<string>(p => p.EMailKeySource,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// Origen del correo electrónico. Puede ser código FAULT o código de Matrícula.
        /// </summary>
        public string EMailKeySource
        {
            get { return ReadProperty(EMailKeySourceProperty); }
            set { SetProperty(EMailKeySourceProperty, value); }
        }

        /// <summary>
        /// AddrFromProperty property info.
        /// </summary>
        static IPropertyInfo<string> AddrFromProperty = RegisterProperty<string>(p => p.AddrFrom, resourceName: nameof(Resources.EMail_AddrFrom));

        /// <summary>
        /// Dirección de correo electrónico del mensaje.
        /// </summary>
        public string AddrFrom
        {
            get { return ReadProperty(AddrFromProperty); }
            set { SetProperty(AddrFromProperty, value); }
        }

        /// <summary>
        /// NameFromProperty property info.
        /// </summary>
        static IPropertyInfo<string> NameFromProperty = RegisterProperty<string>(p => p.NameFrom, resourceName: nameof(Resources.EMail_NameFrom));

        /// <summary>
        /// Nombre asociado a la Dirección de correo electrónico del mensaje.
        /// </summary>
        public string NameFrom
        {
            get { return ReadProperty(NameFromProperty); }
            set { SetProperty(NameFromProperty, value); }
        }

        /// <summary>
        /// AddrToProperty property info.
        /// </summary>
        static IPropertyInfo<string> AddrToProperty = RegisterProperty<string>(p => p.AddrTo, resourceName: nameof(Resources.EMail_AddrTo));

        /// <summary>
        /// Dirección de correo electrónico a la que va dirigido el mensaje.
        /// </summary>
        public string AddrTo
        {
            get { return ReadProperty(AddrToProperty); }
            set { SetProperty(AddrToProperty, value); }
        }

        /// <summary>
        /// EMailTimeProperty property info.
        /// </summary>
        static IPropertyInfo<DateTime> EMailTimeProperty = RegisterProperty<DateTime>(p => p.EMailTime, resourceName: nameof(Resources.EMail_EMailTime));

        /// <summary>
        /// Fecha y hora en el cual el mailing fue marcado como enviado.
        /// </summary>
        public DateTime EMailTime
        {
            get { return ReadProperty(EMailTimeProperty); }
            set { SetProperty(EMailTimeProperty, value); }
        }

        /// <summary>
        /// CreateTimeProperty property info.
        /// </summary>
        static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, resourceName: nameof(Resources.Object_CreateTime),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// Fecha y Hora en la que fue creado el registro.
        /// </summary>
        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }

        /// <summary>
        /// SubjectProperty property info.
        /// </summary>
        static IPropertyInfo<string> SubjectProperty = RegisterProperty<string>(p => p.Subject, resourceName: nameof(Resources.EMail_Subject));

        /// <summary>
        /// Asunto del mensaje.
        /// </summary>
        public string Subject
        {
            get { return ReadProperty(SubjectProperty); }
            set { SetProperty(SubjectProperty, value); }
        }

        /// <summary>
        /// BodyProperty property info.
        /// </summary>
        static IPropertyInfo<string> BodyProperty = RegisterProperty<string>(p => p.Body, resourceName: nameof(Resources.EMail_Body));

        /// <summary>
        /// Cuerpo del mensaje.
        /// </summary>
        public string Body
        {
            get { return ReadProperty(BodyProperty); }
            set { SetProperty(BodyProperty, value); }
        }

        /// <summary>
        /// BodyTextProperty property info.
        /// </summary>
        static IPropertyInfo<string> BodyTextProperty = RegisterProperty<string>(p => p.BodyText, resourceName: nameof(Resources.EMail_Body),
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// Cuerpo del mensaje sin formato.
        /// </summary>
        public string BodyText
        {
            get { return ReadProperty(BodyTextProperty); }
            set { SetProperty(BodyTextProperty, value); }
        }

        /// <summary>
        /// HasAttachmentsProperty property info.
        /// </summary>
        static IPropertyInfo<bool> HasAttachmentsProperty = RegisterProperty<bool>(p => p.HasAttachments, resourceName: nameof(Resources.EMail_HasAttachments));

        /// <summary>
        /// Indica si tiene archivos adjuntos el correo electrónico.
        /// </summary>
        public bool HasAttachments
        {
            get { return ReadProperty(HasAttachmentsProperty); }
            set { SetProperty(HasAttachmentsProperty, value); }
        }

        /// <summary>
        /// AddrCCProperty property info.
        /// </summary>
        static IPropertyInfo<string> AddrCCProperty = RegisterProperty<string>(p => p.AddrCC, resourceName: nameof(Resources.EMail_AddrCC));

        /// <summary>
        /// Copia de envío de la dirección de correo electrónico del mensaje.
        /// </summary>
        public string AddrCC
        {
            get { return ReadProperty(AddrCCProperty); }
            set { SetProperty(AddrCCProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether it is real email or is a local-only message for logging.
        /// </summary>
        public bool IsLocalOnly
        {
            // A mail without a key is treated as a local log entry rather than a real message.
            // Both null and empty keys count.
            get { return string.IsNullOrEmpty(EMailKey); }
        }

        /// <summary>
        /// Returns the value of the IsReadOnly property.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return base.IsReadOnly; }
            set
            {
                // Raising notifications only on an actual change keeps repeated assignments from
                // flooding bound views.
                if (IsReadOnly != value)
                {
                    base.IsReadOnly = value;

                    // The attachment list follows the parent's editability, so a read-only mail
                    // cannot gain or lose attachments.
                    EMailAttachmentCollection.IsReadOnly = value;

                    // The "IfEditable" rules depend on IsReadOnly, so each validated property is
                    // re-announced. This lets bindings re-read both its editability and its
                    // broken-rule state.
                    OnPropertyChanged(IDEMailServerProperty);
                    OnPropertyChanged(IDEMailTypeProperty);
                    OnPropertyChanged(EMailKeyProperty);
                    OnPropertyChanged(AddrFromProperty);
                    OnPropertyChanged(NameFromProperty);
                    OnPropertyChanged(AddrToProperty);
                    OnPropertyChanged(SubjectProperty);
                    OnPropertyChanged(BodyProperty);
                    OnPropertyChanged(AddrCCProperty);
                }
            }
        }

        /// <summary>
        /// This sends the current in-memory values. It neither saves the object nor updates
        /// EMailTime.
        /// </summary>
        public void Send()
        {
            Send(this);
        }

        /// <summary>
        /// EMailAttachmentCollectionProperty property info.
        /// </summary>
        static IPropertyInfo<EMailAttachmentCollection> EMailAttachmentCollectionProperty = RegisterProperty<EMailAttachmentCollection>(p => p.EMailAttachmentCollection);

        /// <summary>
        /// Gets the child EMail Attachments collection.
        /// </summary>
        public EMailAttachmentCollection EMailAttachmentCollection
        {
            get { return ReadProperty(EMailAttachmentCollectionProperty); }
        }


        /// <summary>
        /// The mail server settings come from the entry whose ID equals IDEMailServer. The body is
        /// always sent as HTML.
        /// </summary>
        internal static void Send(EMail eMail)
        {
            EMailServerEntry eMailServerEntry = (EMailServerEntry)ToolSupport.GetDial("EMailServerX").GetEntry("ID", eMail.IDEMailServer);
            Dictionary<string, object> mailParameters = new Dictionary<string, object>()
            {
                {"MAILFROM",eMail.AddrFrom},
                {"MAILTO",eMail.AddrTo},
                {"SUBJECT",eMail.Subject},
                {"BODY",eMail.Body},
                {"BODYFORMAT","HTML"},
                {"SMTPSERVER",eMailServerEntry.URL},
                {"SMTPSERVERUSERNAME",eMailServerEntry.AuthParam1},
                {"SMTPSERVERPASSWORD",eMailServerEntry.AuthParam2},
                {"SMTPSERVERENABLESSL",eMailServerEntry.EnableSSL}
            };
            // Optional keys are added only when they have a value, so an empty sender name or CC
            // is left out rather than sent blank.
            if (!string.IsNullOrEmpty(eMail.NameFrom))
            {
                mailParameters.Add("NAMEFROM", eMail.NameFrom);
            }
            // Attachments travel as one XML document, and only when there is at least one.
            if (eMail.EMailAttachmentCollection.Count > 0)
            {
                mailParameters.Add("XMLDOCUMENT", eMail.EMailAttachmentCollection.GetXml());
            }
            if (!string.IsNullOrEmpty(eMail.AddrCC))
            {
                mailParameters.Add("MAILCC", eMail.AddrCC);
            }
            EMailSupport.SendEMail(mailParameters);
        }

        public static string ParseTicketNumberFromText(string text)
        {
            // The leading .* is greedy, so when the text holds several tags the last one wins. For
            // example, "Re: [#ID:A1#] x [#ID:B2#]" gives "B2". Only digits and upper-case letters
            // are accepted, so "[#ID:a1#]" is not found. The match is not anchored, so a tag on
            // any line of a multi-line text is still found. A null text throws.
            Match match = Regex.Match(text, @".*\[#ID:([0-9A-Z]+)#\].*");
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return null;
        }

        public static string FormatNumberTicketToText(string ticketNumber, string text)
        {
            // This produces the tag that ParseTicketNumberFromText reads back. For example, ("A1",
            // "Hola") gives "[#ID:A1#] Hola", which parses to "A1". Only ticket numbers made of
            // digits and upper-case letters round-trip.
            return string.Format("[#ID:{0}#] {1}", ticketNumber, text);
        }

        /// <summary>
        /// We need custom BusinessRules because when readonly we don't want any Rules fired.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // All rules run only while the mail is editable. A read-only mail that was loaded
            // never reports broken rules, even if stored values exceed these limits.
            base.AddBusinessRules();
            ValidationRules.AddRule(ValueRequiredIfEditable<int>, IDEMailServerProperty);
            ValidationRules.AddRule(ValueRequiredIfEditable<int>, IDEMailTypeProperty);
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(EMailKeyProperty, 255));
            ValidationRules.AddRule(ValueRequiredIfEditable<string>, AddrFromProperty);
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(AddrFromProperty, 254));
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(NameFromProperty, 512));
            ValidationRules.AddRule(ValueRequiredIfEditable<string>, AddrToProperty);
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(AddrToProperty, 2550));
            // A null AddrTo counts as a failed match, not as a pass. The AddrTo value must match
            // the pattern for one or more addresses.
            ValidationRules.AddRule(RegExMatchIfEditable, new RegExRuleArgs(AddrToProperty, RegExPatterns.Emails, RegExRuleArgs.NullResultOptions.Failed));
            ValidationRules.AddRule(ValueRequiredIfEditable<string>, SubjectProperty);
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(SubjectProperty, 988));
            ValidationRules.AddRule(ValueRequiredIfEditable<string>, BodyProperty);
            // AddrCC has only a length limit. It is neither required nor checked against the
            // address pattern.
            ValidationRules.AddRule(StringMaxLengthIfEditable, new MaxLengthRuleArgs(AddrCCProperty, 254));
        }

        /// <summary>
        /// This wraps the common rule so that it passes whenever the target is read-only.
        /// </summary>
        private static RuleResult ValueRequiredIfEditable<T>(object target, RuleArgs e) where T : IComparable
        {
            if (!((EMail)target).IsReadOnly)
            {
                return CommonRules.ValueRequired<T>(target, e);
            }
            return RuleResult.Success;
        }

        private static RuleResult StringMaxLengthIfEditable(object target, RuleArgs e)
        {
            if (!((EMail)target).IsReadOnly)
            {
                return CommonRules.StringMaxLength(target, e);
            }
            return RuleResult.Success;
        }

        private static RuleResult RegExMatchIfEditable(object target, RuleArgs e)
        {
            if (!((EMail)target).IsReadOnly)
            {
                return CommonRules.RegExMatch(target, e);
            }
            return RuleResult.Success;
        }

        /// <summary>
        /// Creates a new <see cref="EMail"/>.
        /// </summary>
        public static EMail New(int idEMailType, int idEMailServer, string eMailKey, DateTime eMailTime)
        {
            // On the client the object is built in place without going through the data portal.
            // Elsewhere, creation is routed through the portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var obj = new EMail();
                obj.Create(new Criteria(idEMailType, idEMailServer, eMailKey, eMailTime));
                return obj;
            }
            else
            {
                return DataPortal.Create<EMail>(new Criteria(idEMailType, idEMailServer, eMailKey, eMailTime));
            }
        }

        /// <summary>
        /// Gets a <see cref="EMail"/> object.
        /// </summary>
        /// <param name="callback">Callback method.</param>
        public static void Get(EventHandler<DataPortalResult<EMail>> callback, int idEMail)
        {
            DataPortal.BeginFetch<EMail>(new FetchCriteria(idEMail), callback);
        }

        /// <summary>
        /// Gets a <see cref="EMail"/> object.
        /// </summary>
        public static EMail Get(int idEMail)
        {
            return Get(new FetchCriteria(idEMail));
        }

        /// <summary>
        /// Gets a <see cref="EMail"/> object.
        /// </summary>
        static EMail Get(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var obj = new EMail();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return DataPortal.Fetch<EMail>(criteria);
            }
        }

        /// <summary>
        /// Gets a <see cref="EMail"/> object.
        /// </summary>
        public static Task<EMail> GetAsync(int idEMail)
        {
            return GetAsync(new FetchCriteria(idEMail));
        }

        /// <summary>
        /// Gets a <see cref="EMail"/> object.
        /// </summary>
        static Task<EMail> GetAsync(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                // Running the fetch on a pool thread keeps the caller free while the stored
                // procedures run.
                return System.Threading.Tasks.Task.Run<EMail>(() =>
                {
                    var obj = new EMail();
                    obj.Fetch(criteria);
                    return obj;
                });

            }
            else
            {
                return DataPortal.FetchAsync<EMail>(criteria);
            }
        }

        /// <summary>
        /// For explicit serialization constructor.
        /// </summary>
        private EMail() { }

        /// <summary>
        /// Holds the last lower (because it starts from zero) new ID.
        /// </summary>
        static int _lastNewIDEmail;

        /// <summary>
        /// For serialization constructor.
        /// </summary>
        EMail(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Creates an instance of the <see cref="EMail"/> object.
        /// </summary>
        /// <param name="criteria">Select criteria.</param>
        void Create(Criteria criteria)
        {
            // Assigns the next ID (a NEW/temporary id)
            LoadProperty(IDEMailProperty, --_lastNewIDEmail);

            // Type, server and key are loaded without rule checks or change tracking. Validation
            // happens once, after everything is set.
            LoadProperty(IDEMailTypeProperty, criteria.IDEMailType);
            LoadProperty(IDEMailServerProperty, criteria.IDEMailServer);
            LoadProperty(EMailKeyProperty, criteria.EMailKey);
            LoadProperty(EMailTimeProperty, criteria.EMailTime);
            // The creation time is taken from the local clock of whichever side runs Create.
            LoadProperty(CreateTimeProperty, DateTime.Now);
            // A new mail gets an empty attachment list tied to its temporary negative ID. Update
            // moves that list to the stored ID.
            LoadProperty(EMailAttachmentCollectionProperty, EMailAttachmentCollection.New(IDEMail));

            // Rules are checked immediately, so a new mail shows its missing sender, recipient,
            // subject and body before any edit.
            ValidationRules.CheckRules();
        }

        void Fetch(FetchCriteria criteria)
        {
            // The attachments need IDEMail, so they can only be loaded after the main row is read.
            Fetch("pEMail_S", criteria);
            LoadProperty(EMailAttachmentCollectionProperty, EMailAttachmentCollection.Get(IDEMail));
            // After a fetch, the object counts as existing and clean, so Update will not insert it
            // again.
            MarkOld();
        }

        internal void Update()
        {
            // A clean object causes no database call, including for its attachments.
            if (!IsDirty)
                return;

            // The parent row must be saved before the attachments, because a new mail only gets
            // its stored ID from this call.
            Update("pEMail_IU");

            // IsNew still holds the pre-save state here because MarkOld runs only at the end. The
            // attachments were created with the negative temporary ID and must be moved to the
            // stored one.
            if (IsNew)
            {
                EMailAttachmentCollection.IDEMail = IDEMail;
            }
            // Attachments are saved even when only the parent changed. The IsDirty check above
            // covers both parent and children, so a clean mail skips all of this.
            EMailAttachmentCollection.Update();
            MarkOld();
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // The parent and its attachments commit together. If any step throws, Complete is
            // never reached and nothing is kept.
            using (var tr = ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
            {
                Update();
                tr.Complete();
            }
        }

        #region Criteria

        /// <summary>
        /// This carries only the ID of the mail to load through the data portal.
        /// </summary>
        [Serializable()]
        sealed class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            /// <summary>
            /// IDEMailProperty property info.
            /// </summary>
            private static IPropertyInfo<int> IDEMailProperty = RegisterProperty<int>(p => p.IDEMail);

            /// <summary>
            /// Identificador del correo electrónico.
            /// </summary>
            public int IDEMail
            {
                get { return ReadProperty(IDEMailProperty); }
                private set { LoadProperty(IDEMailProperty, value); }
            }

            public FetchCriteria(int idEMail)
            {
                IDEMail = idEMail;
            }

            /// <summary>
            /// For serialization constructor.
            /// </summary>
            FetchCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// This carries the values a new mail starts with through the data portal.
        /// </summary>
        [Serializable()]
        sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// IDEMailTypeProperty property info.
            /// </summary>
            private static IPropertyInfo<int> IDEMailTypeProperty = RegisterProperty<int>(p => p.IDEMailType);

            /// <summary>
            /// Identificador del tipo de correo electrónico.
            /// </summary>
            public int IDEMailType
            {
                get { return ReadProperty(IDEMailTypeProperty); }
                private set { LoadProperty(IDEMailTypeProperty, value); }
            }

            /// <summary>
            /// IDEMailServerProperty property info.
            /// </summary>
            private static IPropertyInfo<int> IDEMailServerProperty = RegisterProperty<int>(p => p.IDEMailServer);

            /// <summary>
            /// Identificador del servidor de correo.
            /// </summary>
            public int IDEMailServer
            {
                get { return ReadProperty(IDEMailServerProperty); }
                private set { LoadProperty(IDEMailServerProperty, value); }
            }

            /// <summary>
            /// EMailKeyProperty property info.
            /// </summary>
            private static IPropertyInfo<string> EMailKeyProperty = RegisterProperty<string>(p => p.EMailKey);

            /// <summary>
            /// Identificador del correo electrónico de la Aplicación origen.
            /// </summary>
            public string EMailKey
            {
                get { return ReadProperty(EMailKeyProperty); }
                private set { LoadProperty(EMailKeyProperty, value); }
            }

            /// <summary>
            /// EMailTimeProperty property info.
            /// </summary>
            private static IPropertyInfo<DateTime> EMailTimeProperty = RegisterProperty<DateTime>(p => p.EMailTime);

            /// <summary>
            /// Fecha y hora en el cual el mailing fue marcado como enviado.
            /// </summary>
            public DateTime EMailTime
            {
                get { return ReadProperty(EMailTimeProperty); }
                private set { LoadProperty(EMailTimeProperty, value); }
            }

            public Criteria(int idEMailType, int idEMailServer, string eMailKey, DateTime eMailTime)
            {
                IDEMailType = idEMailType;
                IDEMailServer = idEMailServer;
                EMailKey = eMailKey;
                EMailTime = eMailTime;
            }

            /// <summary>
            /// For serialization constructor.
            /// </summary>
            Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        #endregion
    }
}
