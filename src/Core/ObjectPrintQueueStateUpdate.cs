using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System.Runtime.Serialization;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// Aktualizace stavu prvku fronty tisku.
	/// </summary>
	[Serializable]
	public sealed class ObjectPrintQueueStateUpdate : CommandBase<ObjectPrintQueueStateUpdate>
	{
		#region Business Methods

		private static IPropertyInfo<int> IDObjectPrintQueueProperty = RegisterProperty<int>(p => p.IDObjectPrintQueue);
		/// <summary>
		/// Id polozky fronty tisku.
		/// </summary>
		public int IDObjectPrintQueue
		{
			get { return ReadProperty(IDObjectPrintQueueProperty); }
			private set { LoadProperty(IDObjectPrintQueueProperty, value); }
		}

		private static IPropertyInfo<int> IDPrintQueueStateProperty = RegisterProperty<int>(p => p.IDPrintQueueState);
		/// <summary>
		/// Id stavu, ktery bude aktualizovan u polozky fronty tisku.
		/// </summary>
		public int IDPrintQueueState
		{
			get { return ReadProperty(IDPrintQueueStateProperty); }
			private set { LoadProperty(IDPrintQueueStateProperty, value); }
		}

		private static IPropertyInfo<string> StateNoteProperty = RegisterProperty<string>(p => p.StateNote);
		/// <summary>
		/// Poznamka, ktera bude ku stavu prirazena.
		/// </summary>
		public string StateNote
		{
			get { return ReadProperty(StateNoteProperty); }
			private set { LoadProperty(StateNoteProperty, value); }
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Aktualizace stavu prvku fronty <see cref="IDObjectPrintQueue"/>.
		/// </summary>
		/// <param name="callback">Referencni odkaz na metodu volanou po skonceni vzdaleneho volani, tj. dotazu na databazi.</param>
		/// <param name="idObjectPrintQueue">Id fronty, u ktere ma byt aktualizovan stav.</param>
		/// <param name="idPrintQueueState">Id noveho stavu, ktery je polozce fronty tisku priraden.</param>
		/// <param name="stateNote">Poznamka, ktera bude ku stavu prirazena.</param>
		public static void Execute(EventHandler<DataPortalResult<ObjectPrintQueueStateUpdate>> callback, int idObjectPrintQueue, int idPrintQueueState, string stateNote)
		{
			// Returns at once; the callback receives the result or the error when the remote call
			// finishes.
			DataPortal.BeginExecute(new ObjectPrintQueueStateUpdate(idObjectPrintQueue, idPrintQueueState, stateNote), callback);
		}

		/// <summary>
		/// Aktualizace stavu prvku fronty <see cref="IDObjectPrintQueue"/>.
		/// </summary>
		/// <param name="idObjectPrintQueue">Id fronty, u ktere ma byt aktualizovan stav.</param>
		/// <param name="idPrintQueueState">Id noveho stavu, ktery je polozce fronty tisku priraden.</param>
		/// <param name="stateNote">Poznamka, ktera bude ku stavu prirazena.</param>
		public static void Execute(int idObjectPrintQueue, int idPrintQueueState, string stateNote)
		{
			var cmd = new ObjectPrintQueueStateUpdate(idObjectPrintQueue, idPrintQueueState, stateNote);
			// On the server the update runs in-process; elsewhere it goes through the data portal.
			// The returned instance is not used because the command sends nothing back.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
				cmd.Execute();
			else
				cmd = DataPortal.Execute(cmd);
		}

		/// <summary>
		/// Aktualizace stavu prvku fronty <see cref="IDObjectPrintQueue"/>.
		/// </summary>
		/// <param name="idObjectPrintQueue">Id fronty, u ktere ma byt aktualizovan stav.</param>
		/// <param name="idPrintQueueState">Id noveho stavu, ktery je polozce fronty tisku priraden.</param>
		/// <param name="stateNote">Poznamka, ktera bude ku stavu prirazena.</param>
		public static async System.Threading.Tasks.Task ExecuteAsync(int idObjectPrintQueue, int idPrintQueueState, string stateNote)
		{
			var cmd = new ObjectPrintQueueStateUpdate(idObjectPrintQueue, idPrintQueueState, stateNote);
			await DataPortal.ExecuteAsync(cmd);
		}

		#endregion

		#region Constructors

		private ObjectPrintQueueStateUpdate(int idObjectPrintQueue, int idPrintQueueState, string stateNote)
		{
			IDObjectPrintQueue = idObjectPrintQueue;
			IDPrintQueueState = idPrintQueueState;
			StateNote = stateNote;
		}

		/// <summary>
		/// Needed by the serializer when the command is sent through the data portal.
		/// </summary>
		private ObjectPrintQueueStateUpdate(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion

		#region Data Access

		private void Execute()
		{
			var persister = ServiceProvider.GetService<IPersister>();
			// The keys must match the parameter names of pObjectPrintQueue_State_U. StateNote is
			// passed as given, including null.
			var map = new DataMap
			{
			    {nameof (IDObjectPrintQueue), IDObjectPrintQueue},
			    {nameof (IDPrintQueueState), IDPrintQueueState},
			    {nameof (StateNote), StateNote}
			};

			persister.Execute("pObjectPrintQueue_State_U", map);
		}

		protected override void DataPortalExecute()
		{
			Execute();
		}
		#endregion
	}
}
