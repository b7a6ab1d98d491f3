/*
 * Holds one event's message settings (template ID, SMS and e-mail switches, e-mail sender, CC and
 * BCC) as a child of EventMessageCollection. Rows come in through Get(map), which loads values and
 * marks the object as existing, and go out through Update, which reads owner and project IDs from
 * the parent collection. The template ID drives a lazily loaded, read-only MessageTemplate:
 * changing the ID clears the cached template. Validation ties the SMS and e-mail switches to the
 * template ID and to the sender address.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;

namespace VELVITO.Library.Common
{
	/// <summary>
	/// Several properties are read-only to callers (IDEvent, IDEventType, IDLanguage) and only
	/// receive values through Fetch.
	/// </summary>
	[Serializable]
	public sealed class EventMessage:BusinessBase<EventMessage>
	{
		#region Field Properties

		#region IDEvent property

		/// <summary>
		/// Defines the IDEvent property.
		/// </summary>
		private static readonly IPropertyInfo<int> IDEventProperty =
RegisterProperty<int>(p => p.IDEvent, new PropertyMetadata.Key());

		/// <summary>
		/// Gets the value of the IDEvent field.
		/// </summary>
		public int IDEvent
		{
			get { return ReadProperty(IDEventProperty); }
		}
		#endregion

		#region IDEventType property

		/// <summary>
		/// Defines the IDEventType property.
		/// </summary>
		private static readonly IPropertyInfo<int> IDEventTypeProperty =
RegisterProperty<int>(p => p.IDEventType, BRATEREX.Library.Properties.Resources.EventMessage_IDEventType);

		/// <summary>
		/// Gets the value of the IDEventType field.
		/// </summary>
		public int IDEventType
		{
			get { return ReadProperty(IDEventTypeProperty); }
		}
		#endregion

		#region IDLanguage property

		/// <summary>
		/// Defines the IDLanguage property.
		/// </summary>
		private static readonly IPropertyInfo<int> IDLanguageProperty =
RegisterProperty<int>(p => p.IDLanguage, BRATEREX.Library.Properties.Resources.EventMessage_IDLanguage);

		/// <summary>
		/// Gets the value of the IDLanguage field.
		/// </summary>
		public int IDLanguage
		{
			get { return ReadProperty(IDLanguageProperty); }
		}

		#endregion
		#region IDMessageTemplate property

		/// <summary>
		/// Defines the IDMessageTemplate property.
		/// </summary>
		private static readonly IPropertyInfo<int> IDMessageTemplateProperty =
RegisterProperty<int>(p => p.IDMessageTemplate, BRATEREX.Library.Properties.Resources.EventMessage_IDMessageTemplate);

		/// <summary>
		/// Gets or sets the value of the IDMessageTemplate field.
		/// </summary>
		public int IDMessageTemplate
		{
			get { return ReadProperty(IDMessageTemplateProperty); }
			set { SetProperty(IDMessageTemplateProperty, value, null); }
		}
		#endregion

		#region SendSms property

		/// <summary>
		/// Defines the SendSms property.
		/// </summary>
		private static readonly IPropertyInfo<bool> SendSmsProperty =
RegisterProperty<bool>(p => p.SendSms, BRATEREX.Library.Properties.Resources.EventMessage_SendSms);

		/// <summary>
		/// Gets or sets the value of the SendSms field.
		/// </summary>
		public bool SendSms
		{
			get { return ReadProperty(SendSmsProperty); }
			set { SetProperty(SendSmsProperty, value); }
		}
		#endregion

		#region SendEmail property

		/// <summary>
		/// Defines the SendEmail property.
		/// </summary>
		private static readonly IPropertyInfo<bool> SendEmailProperty =
RegisterProperty<bool>(p => p.SendEmail, BRATEREX.Library.Properties.Resources.EventMessage_SendEmail);

		/// <summary>
		/// Gets or sets the value of the SendEmail field.
		/// </summary>
		public bool SendEmail
		{
			get { return ReadProperty(SendEmailProperty); }
			set { SetProperty(SendEmailProperty, value); }
		}
		#endregion

		#region EmailSender property

		/// <summary>
		/// Defines the EmailSender property.
		/// </summary>
		private static readonly IPropertyInfo<string> EmailSenderProperty =
RegisterProperty<string>(p => p.EmailSender, BRATEREX.Library.Properties.Resources.EventMessage_EmailSender);

		/// <summary>
		/// Gets or sets the value of the EmailSender field.
		/// </summary>
		public string EmailSender
		{
			get { return ReadProperty(EmailSenderProperty); }
			set { SetProperty(EmailSenderProperty, value); }
		}
		#endregion

		#region EmailSenderName property

		/// <summary>
		/// Defines the EmailSenderName property.
		/// </summary>
		private static readonly IPropertyInfo<string> EmailSenderNameProperty =
RegisterProperty<string>(p => p.EmailSenderName, BRATEREX.Library.Properties.Resources.EventMessage_EmailSenderName);

		/// <summary>
		/// Gets or sets the value of the EmailSenderName field.
		/// </summary>
		public string EmailSenderName
		{
			get { return ReadProperty(EmailSenderNameProperty); }
			set { SetProperty(EmailSenderNameProperty, value); }
		}
		#endregion

		#region EmailCC property

		/// <summary>
		/// Defines the EmailCC property.
		/// </summary>
		private static readonly IPropertyInfo<string> EmailCCProperty =
RegisterProperty<string>(p => p.EmailCC, BRATEREX.Library.Properties.Resources.EventMessage_EmailCC);

		/// <summary>
		/// Gets or sets the value of the EmailCC field.
		/// </summary>
		public string EmailCC
		{
			get { return ReadProperty(EmailCCProperty); }
			set { SetProperty(EmailCCProperty, value); }
		}
		#endregion

		#region EmailBCC property

		/// <summary>
		/// Defines the EmailBCC property.
		/// </summary>
		private static readonly IPropertyInfo<string> EmailBCCProperty =
RegisterProperty<string>(p => p.EmailBCC, BRATEREX.Library.Properties.Resources.EventMessage_EmailBCC);

		/// <summary>
		/// Gets or sets the value of the EmailBCC field.
		/// </summary>
		public string EmailBCC
		{
			get { return ReadProperty(EmailBCCProperty); }
			set { SetProperty(EmailBCCProperty, value); }
		}
		#endregion

		#endregion // Field Properties

		#region Parent Properties

		#region MessageTemplate property

		/// <summary>
		/// Backing field for the template object; it is not loaded from the data row but filled on
		/// demand by the getters below.
		/// </summary>
		private static readonly IPropertyInfo<MessageTemplate> MessageTemplateProperty =
			RegisterProperty<MessageTemplate>(p => p.MessageTemplate);
		public MessageTemplate MessageTemplate
		{
			get
			{
				// int.MinValue stands for "no template", so no lookup happens then and the getter
				// returns whatever is stored, possibly null.
				if (!FieldManager.FieldHasValue(MessageTemplateProperty) && IDMessageTemplate != int.MinValue)
				{
					// Looks the template up by its "ID" in the "MessageTemplateDialX" container
					// and stores a clone, so marking it read-only does not touch the shared
					// container entry.
					MessageTemplate tmp = ((MessageTemplate)GetContainerDial("MessageTemplateDialX").GetEntry("ID", IDMessageTemplate)).Clone();
					tmp.IsReadOnly = true;
					LoadProperty(MessageTemplateProperty, tmp);
				}

				return ReadProperty(MessageTemplateProperty);
			}
		}

		#endregion
		#region MessageTemplateInternal

		/// <summary>
		/// Same lazy lookup as MessageTemplate, exposed only inside the assembly.
		/// </summary>
		internal MessageTemplate MessageTemplateInternal
		{
			get
			{
				if (!FieldManager.FieldHasValue(MessageTemplateProperty) && IDMessageTemplate != int.MinValue)
				{
					MessageTemplate tmp = ((MessageTemplate)GetContainerDial("MessageTemplateDialX").GetEntry("ID", IDMessageTemplate)).Clone();
					tmp.IsReadOnly = true;
					LoadProperty(MessageTemplateProperty, tmp);
				}

				return ReadProperty(MessageTemplateProperty);
			}
		}
		#endregion
		#region OnPropertyChanged

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// A new template ID makes the cached template stale, so it is dropped here rather than
			// left pointing at the old ID.
			if (propertyName == IDMessageTemplateProperty.Name)
			{
				ReloadMessageTemplate();
			}
			else if (propertyName == MessageTemplateProperty.Name)
			{
				// Any template assigned to the field is forced read-only; a null value is skipped.
				MessageTemplate messageTemplate = ReadProperty(MessageTemplateProperty);
				if (messageTemplate != null)
					messageTemplate.IsReadOnly = true;
			}
		}

		/// <summary>
		/// Stores null in the template field and raises a change for it; the resulting
		/// OnPropertyChanged call finds null and does nothing further.
		/// </summary>
		public void ReloadMessageTemplate()
		{
			LoadProperty(MessageTemplateProperty, (MessageTemplate)null);
			OnPropertyChanged(MessageTemplateProperty.Name);
		}
		#endregion

		#endregion

		#region Business Rules

		protected override void AddBusinessRules()
		{
			// A null sender counts as valid for the pattern check; requiring a value is left to
			// SendEmailRelatedPropertiesValid.
			ValidationRules.AddRule(
				CommonRules.RegExMatch,
				new RegExRuleArgs(EmailSenderProperty, CommonRules.RegExPatterns.EMail, RegExRuleArgs.NullResultOptions.Valid),
				0);

			// Priority 1, so it is ordered after the priority-0 rules on EmailSender.
			ValidationRules.AddRule(
				SendEmailRelatedPropertiesValid,
				new RuleArgs(EmailSenderProperty),
				1);

			ValidationRules.AddRule(
				CommonRules.StringMaxLength,
				new MaxLengthRuleArgs(EmailSenderNameProperty, 255),
				0);

			// CC and BCC accept an e-mail list pattern, and null counts as valid.
			ValidationRules.AddRule(CommonRules.RegExMatch,
				new RegExRuleArgs(EmailCCProperty, CommonRules.RegExPatterns.EMailList, RegExRuleArgs.NullResultOptions.Valid));

			ValidationRules.AddRule(CommonRules.RegExMatch,
				new RegExRuleArgs(EmailBCCProperty, CommonRules.RegExPatterns.EMailList, RegExRuleArgs.NullResultOptions.Valid));

			ValidationRules.AddRule(IDMessageTemplateValid,
				new RuleArgs(IDMessageTemplateProperty));

			// Changing SendEmail re-runs EmailSender's rules; changing either switch re-runs the
			// template-ID rule.
			ValidationRules.AddDependentProperty(SendEmailProperty, EmailSenderProperty);
			ValidationRules.AddDependentProperty(SendSmsProperty, IDMessageTemplateProperty);
			ValidationRules.AddDependentProperty(SendEmailProperty, IDMessageTemplateProperty);
		}

		/// <summary>
		/// Example: SendEmail true and IDMessageTemplate int.MinValue gives a failure with the
		/// resource message; with both switches false, int.MinValue passes.
		/// </summary>
		private static RuleResult IDMessageTemplateValid(object target, RuleArgs e)
		{
			EventMessage eventMessage = (EventMessage)target;
			if (eventMessage.IDMessageTemplate == int.MinValue && (eventMessage.SendSms || eventMessage.SendEmail))
				return RuleResult.Failure(BRATEREX.Library.Properties.Resources.EventMessage_IDMessageTemplateValidRule);
			return true;
		}

		/// <summary>
		/// When SendEmail is false an empty sender passes; when true, the sender must be a
		/// non-empty string.
		/// </summary>
		private static RuleResult SendEmailRelatedPropertiesValid(object target, RuleArgs e)
		{
			if (((EventMessage)target).SendEmail)
			{
				// Check if the value is provided.
				return CommonRules.StringRequired(target, e);
			}
			return true;
		}
		#endregion

		#region Factory Methods

		/// <summary>
		/// Returns a new, blank instance that cannot be edited.
		/// </summary>
		public static EventMessage Empty()
		{
			var result = new EventMessage();
			result.IsReadOnly = true;
			return result;
		}

		/// <summary>
		/// Factory handed to the collection's fetch, called once per data row.
		/// </summary>
		internal static EventMessage Get(DataMap map)
		{
			return new EventMessage(map);
		}
		#endregion

		#region Constructor(s)

		#region private constructor

		private EventMessage(DataMap map)
			: this()
		{
			Fetch(map);
		}

		private EventMessage()
			: base()
		{ }

		private EventMessage(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }

		/// <summary>
		/// Used internally by the framework. Do not call directly.
		/// </summary>
		/// <param name="map"></param>
		private void Fetch(DataMap map)
		{
			FetchValues(map);
			// Marks the loaded object as existing and unchanged, so Update skips it until
			// something is edited.
			MarkOld();
		}
		#endregion

		#endregion


		#region DataPortal 'internal' Methods

		/// <summary>
		/// Children only: relies on Parent being an EventMessageCollection, whose IDOwner and
		/// IDProject are added to the data map under those names.
		/// </summary>
		internal void Update()
		{
			// Nothing changed, so no write and no state change.
			if (!IsDirty)
				return;

			if (IsSelfDirty)
			{
				EventMessageCollection eventMessages = (EventMessageCollection)Parent;
				DataMap dataMap = new DataMap {
					{ nameof(eventMessages.IDOwner), eventMessages.IDOwner },
					{ nameof(eventMessages.IDProject), eventMessages.IDProject }
				};
				// Writes through the "pEventMessage_IU" procedure with the parent IDs in the map.
				Update("pEventMessage_IU", dataMap, -1, true);
			}

			// Runs whenever the object was dirty, even if only child objects changed, so the whole
			// object counts as saved afterwards.
			MarkOld();
		}
		#endregion
	}
}
