/*
 * Loads and saves the list of EventMessage children for one owner, project and language. A
 * Criteria object carries the three IDs to the fetch, which keeps them in fields so each child can
 * read the owner and project IDs during its own Update. Fetching runs in-process when already on
 * the server and through the DataPortal otherwise. Saving walks every child inside one
 * transaction.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
	[Serializable]
	public sealed class EventMessageCollection:BusinessListBase<EventMessageCollection, EventMessage>
	{
		#region Parent Properties
		/// <summary>
		/// int.MinValue until a fetch or deserialization sets real values.
		/// </summary>
		private int _idOwner = int.MinValue, _idProject = int.MinValue, _idLanguage = int.MinValue;

		public int IDOwner
		{
			get { return this._idOwner; }
		}
		internal int IDProject
		{
			get { return _idProject; }
		}
		internal int IDLanguage
		{
			get { return _idLanguage; }
		}
		#endregion
		#region Factory Methods

		/// <summary>
		/// Callback form: the result or error arrives through the callback and not as a return
		/// value.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<EventMessageCollection>> callback, int idOwner, int idProject, int idLanguage)
		{
			DataPortal.BeginFetch(new Criteria(idOwner, idProject, idLanguage), callback);
		}

		public static EventMessageCollection Get(int idOwner, int idProject, int idLanguage)
		{
			return Get(new Criteria(idOwner, idProject, idLanguage));
		}
		private static EventMessageCollection Get(Criteria criteria)
		{
			// On the server the list is built and filled directly, without a DataPortal round
			// trip.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				EventMessageCollection result = new EventMessageCollection();
				result.Fetch(criteria);
				return result;
			}
			else
				return DataPortal.Fetch<EventMessageCollection>(criteria);
		}

		public static Task<EventMessageCollection> GetAsync(int idOwner, int idProject, int idLanguage)
		{
			return GetAsync(new Criteria(idOwner, idProject, idLanguage));
		}

		private static Task<EventMessageCollection> GetAsync(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// On the server the fetch runs on a thread-pool task so the caller still gets an
				// awaitable result.
				return System.Threading.Tasks.Task.Run(() =>
				{
					EventMessageCollection result = new EventMessageCollection();
					result.Fetch(criteria);
					return result;
				});
			}

			return DataPortal.FetchAsync<EventMessageCollection>(criteria);
		}
		#endregion

		#region Criteria

		/// <summary>
		/// Serializable carrier for the three IDs; the setters are private, so values are fixed at
		/// construction.
		/// </summary>
		[Serializable]
		private sealed class Criteria
			: CriteriaBase<Criteria>
		{
			#region IDOwner

			private static readonly IPropertyInfo<int> IDOwnerProperty =
				RegisterProperty<int>(p => p.IDOwner);
			public int IDOwner
			{
				get { return ReadProperty(IDOwnerProperty); }
				private set { LoadProperty(IDOwnerProperty, value); }
			}
			#endregion
			#region IDProject

			private static readonly IPropertyInfo<int> IDProjectProperty =
				RegisterProperty<int>(p => p.IDProject);
			public int IDProject
			{
				get { return ReadProperty(IDProjectProperty); }
				private set { LoadProperty(IDProjectProperty, value); }
			}
			#endregion
			#region IDLanguage

			private static readonly IPropertyInfo<int> IDLanguageProperty =
				RegisterProperty<int>(p => p.IDLanguage);
			public int IDLanguage
			{
				get { return ReadProperty(IDLanguageProperty); }
				private set { LoadProperty(IDLanguageProperty, value); }
			}
			#endregion

			#region Constructor

			public Criteria(int idOwner, int idProject, int idLanguage)
			{
				IDOwner = idOwner;
				IDProject = idProject;
				IDLanguage = idLanguage;
			}
			#endregion
			#region Deserialization Constructor

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
			{ }
			#endregion
		}
		#endregion

		#region Constructor(s)

		private EventMessageCollection() { }

		private EventMessageCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
		#endregion

		/// <summary>
		/// Saves the three IDs alongside the base state so they survive serialization, which
		/// children depend on when saving.
		/// </summary>
		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
			info.AddValue(nameof(_idOwner), _idOwner);
			info.AddValue(nameof(_idProject), _idProject);
			info.AddValue(nameof(_idLanguage), _idLanguage);
		}

		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			// Only IDs found in the saved state are restored; any missing one keeps int.MinValue.
			var names = info.GetNameSet();
			if (names.Contains(nameof(_idOwner))) _idOwner = info.GetValue<int>(nameof(_idOwner));
			if (names.Contains(nameof(_idProject))) _idProject = info.GetValue<int>(nameof(_idProject));
			if (names.Contains(nameof(_idLanguage))) _idLanguage = info.GetValue<int>(nameof(_idLanguage));
		}
		#region Fetch

		private void Fetch(Criteria criteria)
		{
			// The IDs are stored before the rows are loaded, so they are already set on the list
			// when the children are created.
			this._idOwner = criteria.IDOwner;
			this._idProject = criteria.IDProject;
			this._idLanguage = criteria.IDLanguage;
			// Reads rows through "pEventMessage_S" with the criteria and builds one child per row
			// with EventMessage.Get.
			Fetch("pEventMessage_S", criteria, EventMessage.Get);
		}
		#endregion

		#region DataPortal'internal' Methods

		internal void Update()
		{
			// Groups change notifications from the loop into one batch.
			using (CollectionChangedBatch())
			{
				foreach (EventMessage item in this)
					item.Update();
			}
		}
		#endregion
		#region DataPortal Overrides

		protected override void DataPortalFetch(object criteria)
		{
			this.Fetch((Criteria)criteria);
		}

		/// <summary>
		/// Every child's Update runs in one transaction; an exception from any of them skips
		/// Complete, so the transaction is not committed.
		/// </summary>
		protected override void DataPortalUpdate()
		{
			using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				transaction.Complete();
			}
		}
		#endregion
	}
}
