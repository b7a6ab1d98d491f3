/*
 * Represents one message template, holding its SMS and email texts, language, usage count and
 * attachment collection, and saves it together with those attachments. The template collection
 * creates templates through New for fresh entries and Get for stored rows; Empty gives a read-only
 * blank. Prepare replaces include placeholders in the four message texts with the same text from a
 * sibling template, so Parent must be a MessageTemplateCollection. Update writes the template row
 * and then its attachments, while DeleteSelf removes the attachments first and the row after.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Caching;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using BRATEREX.Library.Properties;
using VELVITO.Library.Core;

namespace VELVITO.Library.Common {
	[Serializable]
	public sealed class MessageTemplate : DialEntryBase<MessageTemplate> {

		#region Static fields

		/// <summary>
		/// This counter is shared by every template in the process, and Create decrements it, so
		/// new templates get temporary IDs -1, -2, -3 and so on until Update replaces them.
		/// </summary>
		private static int _lastNewIDMessageTemplate;

		/// <summary>
		/// Matches a placeholder such as [@#Include Footer@] and captures Footer as name; the name
		/// runs up to the next @, so spaces before @] stay in it and must match TemplateName
		/// exactly.
		/// </summary>
		private static Regex _rgInclude = new Regex(@"\[@#Include\s+(?<name>[^@]+)@]", RegexOptions.Compiled);

		#endregion

		#region State Fields

		private static readonly IPropertyInfo<string> TemplateNameProperty = RegisterProperty<string>(p => p.TemplateName, Resources.MessageTemplate_Name, new PropertyMetadata.Mapping("Name"));
		private static readonly IPropertyInfo<string> SmsMessageProperty = RegisterProperty<string>(p => p.SmsMessage, Resources.MessageTemplate_SmsMessage);
		private static readonly IPropertyInfo<string> EmailSubjectProperty = RegisterProperty<string>(p => p.EmailSubject, Resources.MessageTemplate_EmailSubject);
		private static readonly IPropertyInfo<string> EmailHtmlMessageProperty = RegisterProperty<string>(p => p.EmailHtmlMessage, Resources.MessageTemplate_EmailHtmlMessage);
		private static readonly IPropertyInfo<string> EmailTextMessageProperty = RegisterProperty<string>(p => p.EmailTextMessage, Resources.MessageTemplate_EmailTextMessage);
		private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage, Resources.MessageTemplate_IDLanguage);
		private static readonly IPropertyInfo<int> UsageCountProperty = RegisterProperty<int>(p => p.UsageCount, Resources.MessageTemplate_UsageCount, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		private static readonly IPropertyInfo<MessageTemplateAttachmentCollection> MessageTemplateAttachmentCollectionProperty = RegisterProperty<MessageTemplateAttachmentCollection>(p => p.MessageTemplateAttachmentCollection);
		[NonSerialized]
		private bool _prepared = false;

		#endregion


		#region Model properties

		public string TemplateName
		{
			get => ReadProperty(TemplateNameProperty);
			set => SetProperty(TemplateNameProperty, value);
		}

		public string SmsMessage
		{
			get => ReadProperty(SmsMessageProperty);
			set => SetProperty(SmsMessageProperty, value);
		}

		public string EmailSubject
		{
			get => ReadProperty(EmailSubjectProperty);
			set => SetProperty(EmailSubjectProperty, value);
		}

		public string EmailHtmlMessage
		{
			get => ReadProperty(EmailHtmlMessageProperty);
			set => SetProperty(EmailHtmlMessageProperty, value);
		}

		public string EmailTextMessage
		{
			get => ReadProperty(EmailTextMessageProperty);
			set => SetProperty(EmailTextMessageProperty, value);
		}

		public int IDLanguage
		{
			get => ReadProperty(IDLanguageProperty);
			set => SetProperty(IDLanguageProperty, value);
		}

		public int UsageCount => ReadProperty(UsageCountProperty);

		public MessageTemplateAttachmentCollection MessageTemplateAttachmentCollection => ReadProperty(MessageTemplateAttachmentCollectionProperty);

		public override bool IsReadOnly
		{
			get => base.IsReadOnly;
			set
			{
				base.IsReadOnly = value;
				// The flag is pushed down to the attachment collection, so that collection must
				// already be loaded when this runs; Empty loads it before setting IsReadOnly.
				MessageTemplateAttachmentCollection.IsReadOnly = IsReadOnly;
			}
		}

		#endregion

		#region Public Methods

		public bool CanBeDeleted() => UsageCount == 0;

		#endregion

		#region Internal Members

		internal void Prepare()
		{
			// The flag is set before any expansion, so in a cycle (A includes B, B includes A) the
			// second visit to A returns at once and B receives A's text unexpanded, instead of
			// recursing forever.
			if (_prepared) return;
			_prepared = true;
			foreach (IPropertyInfo<string> propertyInfo in new IPropertyInfo<string>[] {
				SmsMessageProperty,
				EmailSubjectProperty,
				EmailHtmlMessageProperty,
				EmailTextMessageProperty
			}) Prepare(propertyInfo);
		}

		/// <summary>
		/// Each placeholder is replaced by the same property of the first sibling whose
		/// TemplateName equals the captured name, after that sibling is prepared itself, so nested
		/// includes resolve depth first; an unknown name leaves the placeholder text as it was.
		/// </summary>
		private void Prepare(IPropertyInfo<string> propertyInfo)
		{
			string text = ReadProperty(propertyInfo);
			text = _rgInclude.Replace(text, m =>
			{
				string templateName = m.Groups["name"].Value;
				MessageTemplate included = ((MessageTemplateCollection)Parent).FirstOrDefault(i => i.TemplateName == templateName);
				if (included == null) return m.Value;
				included.Prepare();
				return included.ReadProperty(propertyInfo);
			});
			LoadProperty(propertyInfo, text);
		}

		protected override void AddBusinessRules()
		{
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.StringRequired, new AvalancheX.Validation.RuleArgs(TemplateNameProperty), 0);
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.StringMaxLength, new AvalancheX.Validation.CommonRules.MaxLengthRuleArgs(TemplateNameProperty, 255), 1);
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<int>, new AvalancheX.Validation.RuleArgs(IDLanguageProperty));
		}

		public static MessageTemplate Empty()
		{
			MessageTemplate template = new MessageTemplate();
			template.LoadProperty(MessageTemplateAttachmentCollectionProperty, MessageTemplateAttachmentCollection.Empty());
			template.IsReadOnly = true;
			return template;
		}

		internal static MessageTemplate New()
		{
			MessageTemplate item = new MessageTemplate();
			item.Create();
			return item;
		}

		internal static MessageTemplate Get(DataMap map) => new MessageTemplate(map);

		#endregion

		#region Constructors

		private MessageTemplate(DataMap map) : this() => Fetch(map);

		private MessageTemplate() { }

		private MessageTemplate(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		#region Data Access

		/// <summary>
		/// For example, the first two new templates get IDs -1 and -2, and each attachment
		/// collection is created with that negative ID.
		/// </summary>
		private void Create()
		{
			ID = _lastNewIDMessageTemplate = _lastNewIDMessageTemplate - 1;
			LoadProperty(UsageCountProperty, 0);
			LoadProperty(MessageTemplateAttachmentCollectionProperty, MessageTemplateAttachmentCollection.New(ID));
			ValidationRules.CheckRules();
		}

		private void Fetch(DataMap map)
		{
			// FetchValues must set ID first, because the attachments are fetched by that ID.
			FetchValues(map);
			LoadProperty(MessageTemplateAttachmentCollectionProperty, MessageTemplateAttachmentCollection.Get(ID));
			MarkOld();
		}

		internal void Update()
		{
			// Nothing is written when neither the template nor its attachments changed; if only
			// attachments changed, the template row is skipped but the collection is still
			// updated.
			if (!IsDirty) return;
			if (IsSelfDirty)
			{
				IPersister persister = ServiceProvider.GetService<IPersister>();
				// A capacity of 7 covers the largest set of entries added below: the ID, Name, the
				// four texts and IDLanguage.
				DataMap data = new DataMap(7);
				// A new template sends a null typed as int, and after Execute the generated ID is
				// read back from the same map; empty texts are left out of the map.
				if (IsNew) data.Add(("IDMessageTemplate", typeof(int)), null);
				else data.Add("IDMessageTemplate", ID);
				data.Add("Name", TemplateName);
				if (!string.IsNullOrEmpty(SmsMessage)) data.Add(nameof(SmsMessage), SmsMessage);
				if (!string.IsNullOrEmpty(EmailSubject)) data.Add(nameof(EmailSubject), EmailSubject);
				if (!string.IsNullOrEmpty(EmailHtmlMessage)) data.Add(nameof(EmailHtmlMessage), EmailHtmlMessage);
				if (!string.IsNullOrEmpty(EmailTextMessage)) data.Add(nameof(EmailTextMessage), EmailTextMessage);
				data.Add(nameof(IDLanguage), IDLanguage);
				persister.Execute("pMessageTemplate_IU", data);
				if (IsNew)
				{
					// The saved ID reaches the attachments before their Update runs below,
					// replacing the negative ID they were created with.
					ID = (int)data["IDMessageTemplate"];
					MessageTemplateAttachmentCollection.IDMessageTemplate = ID;
				}
			}
			MessageTemplateAttachmentCollection.Update();
			MarkOld();
		}

		internal void DeleteSelf()
		{
			// Only a changed template that is already stored is deleted; a new one has no row to
			// remove.
			if (!IsDirty || IsNew) return;

			//Automatically delete all attachments
			MessageTemplateAttachmentCollection.Clear();
			MessageTemplateAttachmentCollection.Update();

			IPersister persister = ServiceProvider.GetService<IPersister>();
			DataMap data = new DataMap(1) { { "IDMessageTemplate", ID } };
			persister.Execute("pMessageTemplate_D", data);
			MarkNew();
		}

		#endregion

	}
}
