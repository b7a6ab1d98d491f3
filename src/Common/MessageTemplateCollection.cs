/*
 * Loads all message templates as a dial, expands their includes and saves them. A fetch with the
 * FETCHDIRECT code reads the raw rows, so the include placeholders stay in the texts; any other
 * code goes through the base dial fetch and then prepares every template. Update saves the
 * templates and runs a change-log step, and DataPortalUpdate does this inside a transaction and
 * then drops the cached dial.
 */
using AvalancheX;
using AvalancheX.Caching;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library.Core;

namespace VELVITO.Library.Common {
	[Serializable]
	public sealed class MessageTemplateCollection : DialBase<MessageTemplateCollection, MessageTemplate> {

		#region State Fields

		public const string FETCHDIRECT = nameof(FETCHDIRECT);

		#endregion

		#region Model properties

		public override IDialEntry GetNewEntry()
		{
			MessageTemplate messageTemplate = MessageTemplate.New();
			Add(messageTemplate);
			return messageTemplate;
		}

		protected override Func<DataMap, MessageTemplate> GetGetChildMethod() => MessageTemplate.Get;

		#endregion

		#region Private Methods

		private void Prepare()
		{
			// A template already expanded as an include of an earlier one returns at once because
			// of its own flag.
			foreach (MessageTemplate item in this) item.Prepare();
		}

		#endregion

		#region Factory Methods

		public static Task<MessageTemplateCollection> GetObjAsync() => GetObjAsync(new DialBase<MessageTemplateCollection, MessageTemplate>.Criteria(FETCHDIRECT));

		private static Task<MessageTemplateCollection> GetObjAsync(DialBase<MessageTemplateCollection, MessageTemplate>.Criteria criteria)
		{
			// On the server the fetch runs on a thread-pool task; elsewhere it goes through the
			// asynchronous data portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) return System.Threading.Tasks.Task.Run(() =>
			{
				MessageTemplateCollection obj = new MessageTemplateCollection();
				obj.Fetch(criteria);
				return obj;
			});
			return AvalancheX.Transport.Client.DataPortal.FetchAsync<MessageTemplateCollection>(criteria);
		}

		public static MessageTemplateCollection Get(string code)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				MessageTemplateCollection obj = new MessageTemplateCollection();
				obj.Fetch(new DialBase<MessageTemplateCollection, MessageTemplate>.Criteria(code));
				return obj;
			}
			return AvalancheX.Transport.Client.DataPortal.Fetch<MessageTemplateCollection>(new DialBase<MessageTemplateCollection, MessageTemplate>.Criteria(code));
		}

		#endregion

		#region Constructors

		private MessageTemplateCollection() { /* Use factory method to create new object */ }

		private MessageTemplateCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		#region Data Access

		protected override void Fetch(DialBase<MessageTemplateCollection, MessageTemplate>.Criteria criteria)
		{
			// This direct path does not call Prepare, so the texts keep their placeholders.
			if (criteria.Code == FETCHDIRECT) Fetch("pMessageTemplate_S", MessageTemplate.Get);
			else
			{
				base.Fetch(criteria);
				Prepare();
			}
		}

		internal void Update()
		{
			using (CollectionChangedBatch())
			{
				// Deleted templates go first, each removing its attachments, and then the
				// remaining templates are saved.
				foreach (MessageTemplate item in DeletedList) item.DeleteSelf();
				DeletedList.Clear();
				foreach (MessageTemplate item in this) item.Update();
			}
			ToolChangeLog.Execute("MessageTemplateDialX", null);
		}

		protected override void DataPortalUpdate()
		{
			using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create()) {
				Update();
				transactionScope.Complete();
			}
			// The cache entry is dropped only after the scope is disposed, and only if Update did
			// not throw.
			DialCache.RemoveDial("MessageTemplateDialX");
		}

		#endregion

	}
}
