/*
 * Represents one attachment URL of a message template and writes or deletes its own row. New
 * assigns a temporary negative key and the owning template's ID, Get loads a stored row, and the
 * attachment collection calls Update and DeleteSelf.
 */
using System;
using AvalancheX.Serialization;
using AvalancheX.Data;
using BRATEREX.Library.Properties;
using AvalancheX.Services;
using AvalancheX;
using AvalancheX.Caching;
using AvalancheX.Validation;
using AvalancheX.Business.FieldManager;
using System.Runtime.Serialization;

namespace VELVITO.Library.Common {

	[Serializable]
	public sealed class MessageTemplateAttachment : BusinessBase<MessageTemplateAttachment> {

		#region Static fields
		/// <summary>
		/// This counter is shared by every attachment in the process and is separate from the
		/// template counter; each Create decrements it, so new attachments get keys -1, -2 and so
		/// on.
		/// </summary>
		private static int _lastNewIDMessageTemplateAttachment;
		#endregion

		#region State Fields

		private static readonly IPropertyInfo<int> IDMessageTemplateAttachmentProperty = RegisterProperty<int>(p => p.IDMessageTemplateAttachment, new PropertyMetadata.Key());
		private static readonly IPropertyInfo<int> IDMessageTemplateProperty = RegisterProperty<int>(p => p.IDMessageTemplate);
		private static readonly IPropertyInfo<string> UrlProperty = RegisterProperty<string>(p => p.Url, Resources.MessageTemplateAttachment_Url);

		#endregion

		#region Model properties

		public int IDMessageTemplateAttachment => ReadProperty(IDMessageTemplateAttachmentProperty);

		public int IDMessageTemplate
		{
			get => ReadProperty(IDMessageTemplateProperty);
			// The collection uses this internal setter to replace a template's negative temporary
			// ID with its saved one.
			internal set => SetProperty(IDMessageTemplateProperty, value);
		}

		public string Url
		{
			get => ReadProperty(UrlProperty);
			set => SetProperty(UrlProperty, value);
		}

		#endregion

		#region Business Rules

		protected override void AddBusinessRules()
		{
			ValidationRules.AddRule(CommonRules.StringRequired, new RuleArgs(UrlProperty), 0);
			// A URL must be present and at most 2048 characters long.
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(UrlProperty, 2048), 1);
		}

		#endregion

		#region Factory Methods

		internal static MessageTemplateAttachment New(int idMessageTemplate)
		{
			MessageTemplateAttachment item = new MessageTemplateAttachment();
			item.Create(new Criteria(idMessageTemplate));
			return item;
		}

		internal static MessageTemplateAttachment Get(DataMap map) => new MessageTemplateAttachment(map);

		#endregion


		#region Constructors

		private MessageTemplateAttachment(DataMap map) : this() => Fetch(map);

		private MessageTemplateAttachment() { }
		private MessageTemplateAttachment(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion

		#region Data Access

		private void Create(Criteria criteria)
		{
			// The counter is decremented before use, so the first new attachment gets -1.
			LoadProperty(IDMessageTemplateAttachmentProperty, _lastNewIDMessageTemplateAttachment = _lastNewIDMessageTemplateAttachment - 1);
			LoadProperty(IDMessageTemplateProperty, criteria.IDMessageTemplate);
			ValidationRules.CheckRules();
		}

		private void Fetch(DataMap map)
		{
			FetchValues(map);
			MarkOld();
		}

		internal void Update()
		{
			if (!IsDirty) return;
			// Only a changed attachment is written, through the inherited Update with the
			// insert-or-update procedure, and MarkOld runs in either case.
			if (IsSelfDirty) Update("pMessageTemplateAttachment_IU");
			MarkOld();
		}

		internal void DeleteSelf()
		{
			// Deletion runs only for a changed attachment that is already stored, because a new
			// one has no row yet.
			if (!IsDirty || IsNew) return;

			IPersister persister = ServiceProvider.GetService<IPersister>();
			DataMap data = new DataMap(1) { { nameof(IDMessageTemplateAttachment), IDMessageTemplateAttachment } };
			persister.Execute("pMessageTemplateAttachment_D", data);
			MarkNew();
		}

		#endregion

		#region Supported classes

		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria> {

			#region Properties

			private static readonly IPropertyInfo<int> IDMessageTemplateProperty = RegisterProperty<int>(p => p.IDMessageTemplate);

			public int IDMessageTemplate
			{
				get => ReadProperty(IDMessageTemplateProperty);
				private set => LoadProperty(IDMessageTemplateProperty, value);
			}

			#endregion

			#region Constructors

			public Criteria(int idMessageTemplate) => IDMessageTemplate = idMessageTemplate;

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }

			#endregion

		}

		#endregion

	}
}
