/*
 * Holds one object's message settings: whether to send SMS or email, the sender and copy
 * addresses, a sort value and a message template. Values arrive from a DataMap through Get, the
 * private constructor and Fetch, which marks the object as not new. The MessageTemplate getter
 * fetches the template from a container lookup keyed by IDMessageTemplate the first time it is
 * read, and keeps it. A change notification for IDMessageTemplate drops that kept template.
 * Validation demands a template only when SMS or email is on, and a sender only when email is on.
 */
using System;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Common
{
	/// <summary>
	/// Only IDMessageTemplate, SendSms, SendEmail, EmailSender, EmailCC, EmailBCC, EmailSenderName
	/// and Sort have setters, and the business rules below cover those. The other properties can
	/// only be filled by the fetch.
	/// </summary>
	[Serializable]
	public sealed class ObjectMessage : BusinessBase<ObjectMessage>
	{
		#region Properties

		/// <summary>
		/// IDObjectMessage is the only property registered with key metadata.
		/// </summary>
		private static IPropertyInfo<int> IDObjectMessageProperty = RegisterProperty<int>(p => p.IDObjectMessage, new PropertyMetadata.Key());

		/// <summary>
		/// Maps to stored procedure's @IDObjectMessage parameter.
		/// </summary>
		public int IDObjectMessage
		{
			get { return ReadProperty(IDObjectMessageProperty); }
		}

		private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);

		/// <summary>
		/// Maps to stored procedure's @IDObjectType parameter.
		/// </summary>
		public int IDObjectType
		{
			get { return ReadProperty(IDObjectTypeProperty); }
		}

		private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

		/// <summary>
		/// Maps to stored procedure's @IDOwner parameter.
		/// </summary>
		public int IDOwner
		{
			get { return ReadProperty(IDOwnerProperty); }
		}

		private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);

		/// <summary>
		/// Maps to stored procedure's @IDProject parameter.
		/// </summary>
		public int IDProject
		{
			get { return ReadProperty(IDProjectProperty); }
		}

		/// <summary>
		/// IDMessageTemplate, SendSms and SendEmail are registered with a resource string; the
		/// other properties are registered without one.
		/// </summary>
		private static IPropertyInfo<int> IDMessageTemplateProperty = RegisterProperty<int>(p => p.IDMessageTemplate, Resources.ObjectMessage_IDMessageTemplate);

		/// <summary>
		/// Maps to stored procedure's @IDMessageTemplate parameter.
		/// </summary>
		public int IDMessageTemplate
		{
			get { return ReadProperty(IDMessageTemplateProperty); }
			set { SetProperty(IDMessageTemplateProperty, value); }
		}

		private static IPropertyInfo<bool> IsSystemProperty = RegisterProperty<bool>(p => p.IsSystem);

		/// <summary>
		/// Maps to stored procedure's @IsSystem parameter.
		/// </summary>
		public bool IsSystem
		{
			get { return ReadProperty(IsSystemProperty); }
		}

		private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);

		/// <summary>
		/// Maps to stored procedure's @Code parameter.
		/// </summary>
		public string Code
		{
			get { return ReadProperty(CodeProperty); }
		}

		private static IPropertyInfo<bool> SendSmsProperty = RegisterProperty<bool>(p => p.SendSms, Resources.ObjectMessage_SendSms);

		/// <summary>
		/// Maps to stored procedure's @SendSms parameter.
		/// </summary>
		public bool SendSms
		{
			get { return ReadProperty(SendSmsProperty); }
			set { SetProperty(SendSmsProperty, value); }
		}

		private static IPropertyInfo<bool> SendEmailProperty = RegisterProperty<bool>(p => p.SendEmail, Resources.ObjectMessage_SendEmail);

		/// <summary>
		/// Maps to stored procedure's @SendEmail parameter.
		/// </summary>
		public bool SendEmail
		{
			get { return ReadProperty(SendEmailProperty); }
			set { SetProperty(SendEmailProperty, value); }
		}

		private static IPropertyInfo<string> EmailSenderProperty = RegisterProperty<string>(p => p.EmailSender);

		/// <summary>
		/// Maps to stored procedure's @EmailSender parameter.
		/// </summary>
		public string EmailSender
		{
			get { return ReadProperty(EmailSenderProperty); }
			set { SetProperty(EmailSenderProperty, value); }
		}

		private static IPropertyInfo<string> EmailCCProperty = RegisterProperty<string>(p => p.EmailCC);

		/// <summary>
		/// Maps to stored procedure's @EmailCC parameter.
		/// </summary>
		public string EmailCC
		{
			get { return ReadProperty(EmailCCProperty); }
			set { SetProperty(EmailCCProperty, value); }
		}

		private static IPropertyInfo<string> EmailBCCProperty = RegisterProperty<string>(p => p.EmailBCC);

		/// <summary>
		/// Maps to stored procedure's @EmailBCC parameter.
		/// </summary>
		public string EmailBCC
		{
			get { return ReadProperty(EmailBCCProperty); }
			set { SetProperty(EmailBCCProperty, value); }
		}

		private static IPropertyInfo<string> EmailSenderNameProperty = RegisterProperty<string>(p => p.EmailSenderName);

		/// <summary>
		/// Maps to stored procedure's @EmailSenderName parameter.
		/// </summary>
		public string EmailSenderName
		{
			get { return ReadProperty(EmailSenderNameProperty); }
			set { SetProperty(EmailSenderNameProperty, value); }
		}

		private static IPropertyInfo<int> SortProperty = RegisterProperty<int>(p => p.Sort);

		/// <summary>
		/// Maps to stored procedure's @Sort parameter.
		/// </summary>
		public int Sort
		{
			get { return ReadProperty(SortProperty); }
			set { SetProperty(SortProperty, value); }
		}

		private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);

		/// <summary>
		/// Maps to stored procedure's @IDLanguage parameter.
		/// </summary>
		public int IDLanguage
		{
			get { return ReadProperty(IDLanguageProperty); }
		}

		private static IPropertyInfo<string> MessageTemplateNameProperty = RegisterProperty<string>(p => p.MessageTemplateName);

		/// <summary>
		/// Maps to stored procedure's @MessageTemplateName parameter.
		/// </summary>
		public string MessageTemplateName
		{
			get { return ReadProperty(MessageTemplateNameProperty); }
		}

		/// <summary>
		/// MessageTemplate has no setter. Its field is filled only by the getter below and emptied
		/// only by ReloadMessageTemplate.
		/// </summary>
		private static IPropertyInfo<MessageTemplate> MessageTemplateProperty = RegisterProperty<MessageTemplate>(p => p.MessageTemplate);

		public MessageTemplate MessageTemplate
		{
			get
			{
				// The lookup runs only while the field holds no value and IDMessageTemplate is not
				// int.MinValue. When the id is int.MinValue, the getter returns whatever the field
				// already holds and never consults the lookup.
				if (!FieldManager.FieldHasValue(MessageTemplateProperty) && IDMessageTemplate != int.MinValue)
				{
					// Finds the entry whose "ID" equals IDMessageTemplate, casts it to
					// MessageTemplate and keeps the result of Clone(). Both the cast and Clone are
					// applied to whatever GetEntry returns.
					var messageTemplate = ((MessageTemplate) GetContainerDial("MessageTemplateDialX")
						.GetEntry("ID", IDMessageTemplate)).Clone();

					// Avoid infinite recursion. No reason for lookup to "reach" back to ObjectMessage.
					messageTemplate.IsReadOnly = true;

					// Stores the template, so each later read returns this same instance without
					// another lookup, until ReloadMessageTemplate replaces it.
					LoadProperty(MessageTemplateProperty, messageTemplate);
				}
				return ReadProperty(MessageTemplateProperty);
			}
		}

		#endregion

		#region Custom Methods

		/// <summary>
		/// The base handler runs first, and only two property names get extra handling.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			switch (propertyName)
			{
				case nameof(IDMessageTemplate):
					// A new template id makes the kept template stale, so it is discarded.
					ReloadMessageTemplate();
					break;
				case nameof(MessageTemplate):
					// Reads the field directly rather than through the getter, so this branch
					// never starts a lookup. After ReloadMessageTemplate the field is null and
					// nothing happens here.
					var messageTemplate = ReadProperty(MessageTemplateProperty);
					if (messageTemplate != null)
						messageTemplate.IsReadOnly = true;
					break;
			}
		}

		// Used for when the IDMessageTemplate is modified, because then the MessageTemplate
		// needs to be reloaded from database.
		public void ReloadMessageTemplate()
		{
			// The kept template is replaced with null, then a MessageTemplate change is announced.
			// For example, after a change notification for IDMessageTemplate going from 5 to 7,
			// the template kept for 5 is dropped at this point.
			LoadProperty(MessageTemplateProperty, (MessageTemplate) null);
			OnPropertyChanged(nameof(MessageTemplate));
		}
		#endregion

		#region Business Rules

		protected override void AddBusinessRules()
		{
			// Requires a template id only when at least one sending flag is on; see
			// IDMessageTemplateRequired.
			ValidationRules.AddRule(IDMessageTemplateRequired, new RuleArgs(IDMessageTemplateProperty));
            // The sender is checked against the EmailAddressWithinString pattern, while CC and BCC
            // below use the EmailAddress pattern.
            ValidationRules.AddRule(RegExMatch, new CommonRules.RegExRuleArgs(EmailSenderProperty, RegExPatterns.EmailAddressWithinString));
			// Added with an extra argument of 1, which none of the other rules here pass.
			ValidationRules.AddRule(SendEmailRelatedPropertiesValid, new RuleArgs(EmailSenderProperty), 1);
			ValidationRules.AddRule(StringMaxLength, new CommonRules.MaxLengthRuleArgs(EmailSenderNameProperty, 255));
			ValidationRules.AddRule(RegExMatch, new CommonRules.RegExRuleArgs(EmailCCProperty, RegExPatterns.EmailAddress));
			ValidationRules.AddRule(RegExMatch, new CommonRules.RegExRuleArgs(EmailBCCProperty, RegExPatterns.EmailAddress));
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(SortProperty));

			// These rules depend on the SendEmail and SendSms flags, so the flags are linked to
			// the properties they govern. Turning email on then rechecks EmailSender, and turning
			// either flag on or off rechecks IDMessageTemplate.
			ValidationRules.AddDependentProperty(SendEmailProperty, EmailSenderProperty);
			ValidationRules.AddDependentProperty(SendSmsProperty, IDMessageTemplateProperty);
			ValidationRules.AddDependentProperty(SendEmailProperty, IDMessageTemplateProperty);
		}

		/// <summary>
		/// With SendSms and SendEmail both false, this returns true whatever IDMessageTemplate
		/// holds. With either flag true, the check is passed to ValueRequired&lt;int&gt; for the
		/// property named in e.
		/// </summary>
		private static RuleResult IDMessageTemplateRequired(object target, RuleArgs e)
		{
			var objectMessage = (ObjectMessage) target;
			if (!objectMessage.SendSms && !objectMessage.SendEmail)
				return true;
			return ValueRequired<int>(target, e);
		}

		/// <summary>
		/// With SendEmail true, this applies StringRequired to the property named in e, here
		/// EmailSender; otherwise it returns true.
		/// </summary>
		private static RuleResult SendEmailRelatedPropertiesValid(object target, RuleArgs e)
		{
			return ((ObjectMessage)target).SendEmail ? StringRequired(target, e) : true;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// ObjectMessageCollection passes this method to its fetch as the builder for each
		/// ObjectMessage.
		/// </summary>
		internal static ObjectMessage Get(DataMap map)
		{
			return new ObjectMessage(map);
		}

		private ObjectMessage(DataMap map)
		{
			Fetch(map);
		}

		private ObjectMessage()
		{
		}
        #endregion

        #region Serialization Constructor *** DO NOT REMOVE ***
        private ObjectMessage(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Serialization Methods *** DO NOT REMOVE ***
        #endregion

        #region Fetch

        /// <summary>
        /// Values are loaded first and MarkOld follows, so the object is marked as not new only
        /// once it holds the fetched data.
        /// </summary>
        private void Fetch(DataMap dr)
		{
			FetchValues(dr);
			MarkOld();
		}

		#endregion

		#region Data Access
		#endregion
	}
}
