/*
 * Holds the attachments of one message template, remembering that template's ID and giving it to
 * each attachment it creates. New and Get build the collection in process on the server and
 * otherwise go through the client data portal, which ends in DataPortalCreate or DataPortalFetch.
 * Update deletes removed attachments and then saves the rest. The owning template calls Update
 * during its own save, and DataPortalUpdate wraps it in a transaction. The template ID is a plain
 * field, so the serialization overrides carry it by hand.
 */
using AvalancheX;
using System;
using System.Runtime.Serialization;
using AvalancheX.Serialization;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;

namespace VELVITO.Library.Common {
	[Serializable]
	[RunLocal]
	public sealed class MessageTemplateAttachmentCollection : BusinessListBase<MessageTemplateAttachmentCollection, MessageTemplateAttachment> {

		#region State Fields

		/// <summary>
		/// The field stays int.MinValue until Create, Fetch, the setter or deserialization sets it;
		/// a collection from Empty keeps that value and gives it to any attachment added to it.
		/// </summary>
		private int _idMessageTemplate = int.MinValue;

		#endregion

		#region Model properties

		public int IDMessageTemplate
		{
			get => _idMessageTemplate;
			internal set
			{
				// Children are rewritten only when the value changes; for example, after a
				// template insert turns -1 into 42, every attachment's IDMessageTemplate becomes
				// 42.
				if (_idMessageTemplate != value)
				{
					_idMessageTemplate = value;
					foreach (MessageTemplateAttachment messageTemplateAttachment in this) messageTemplateAttachment.IDMessageTemplate = _idMessageTemplate;
				}
			}
		}

		#endregion

		#region Public Methods

		public MessageTemplateAttachment AddNew()
		{
			// The new attachment takes the current template ID, which is still negative for an
			// unsaved template.
			MessageTemplateAttachment messageTemplateAttachment = MessageTemplateAttachment.New(_idMessageTemplate);
			Add(messageTemplateAttachment);
			return messageTemplateAttachment;
		}

		#endregion

		#region Factory Methods

		public static MessageTemplateAttachmentCollection Empty() => new MessageTemplateAttachmentCollection();

		public static MessageTemplateAttachmentCollection New(int idMessageTemplate) => New(new Criteria(idMessageTemplate));

		private static MessageTemplateAttachmentCollection New(Criteria criteria)
		{
			// On the server the collection is built here; anywhere else the data portal creates it
			// and reaches DataPortalCreate.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
				MessageTemplateAttachmentCollection obj = new MessageTemplateAttachmentCollection();
				obj.Create(criteria);
				return obj;
			}
			return AvalancheX.Transport.Client.DataPortal.Create<MessageTemplateAttachmentCollection>(criteria);
		}

		/// <summary>
		/// Asynchronously fetches the collection from the database through the data portal
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="idMessageTemplate"></param>
		public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<MessageTemplateAttachmentCollection>> callback, int idMessageTemplate) => AvalancheX.Transport.Client.DataPortal.BeginFetch<MessageTemplateAttachmentCollection>(new Criteria(idMessageTemplate), callback);

		public static MessageTemplateAttachmentCollection Get(int idMessageTemplate) => Get(new Criteria(idMessageTemplate));

		private static MessageTemplateAttachmentCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
				MessageTemplateAttachmentCollection obj = new MessageTemplateAttachmentCollection();
				obj.Fetch(criteria);
				return obj;
			}
			return AvalancheX.Transport.Client.DataPortal.Fetch<MessageTemplateAttachmentCollection>(criteria);
		}

		#endregion

		#region Constructors

		private MessageTemplateAttachmentCollection() { /* Use factory method to create new object */ }

		private MessageTemplateAttachmentCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		#region OnSerialize Overrides

		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
			// The template ID is not a registered property, so it is added to the serialized state
			// under its field name.
			info.AddValue(nameof(_idMessageTemplate), _idMessageTemplate);
		}

		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			// If the state has no such entry, the field keeps int.MinValue.
			if (info.GetNameSet().Contains(nameof(_idMessageTemplate))) _idMessageTemplate = info.GetValue<int>(nameof(_idMessageTemplate));
		}
		#endregion

		#region Data Access

		private void Create(Criteria criteria) => _idMessageTemplate = criteria.IDMessageTemplate;

		private void Fetch(Criteria criteria)
		{
			_idMessageTemplate = criteria.IDMessageTemplate;
			// Runs the select procedure with the criteria and builds one attachment from each
			// returned row through MessageTemplateAttachment.Get.
			Fetch("pMessageTemplateAttachment_S", criteria, MessageTemplateAttachment.Get);
		}

		internal void Update()
		{
			using (CollectionChangedBatch()) {
				// Removed attachments are deleted first, and the list is cleared so they are not
				// deleted again on a later Update; the remaining items are then saved.
				foreach (MessageTemplateAttachment messageTemplateAttachment in DeletedList) messageTemplateAttachment.DeleteSelf();
				DeletedList.Clear();
				foreach (MessageTemplateAttachment messageTemplateAttachment in this) messageTemplateAttachment.Update();
			}
		}

		#endregion

		#region DataPortal Methods

		protected override void DataPortalCreate(object criteria) => Create((Criteria)criteria);

		protected override void DataPortalFetch(object criteria) => Fetch((Criteria)criteria);

		protected override void DataPortalUpdate()
		{
			// Complete is reached only when Update returns normally, so an exception leaves the
			// scope uncompleted when it is disposed.
			using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create()) {
				Update();
				transactionScope.Complete();
			}
		}

		#endregion

		#region Supported classes

		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria> {

			#region Properties

			private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDMessageTemplateProperty = RegisterProperty<int>(p => p.IDMessageTemplate);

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
