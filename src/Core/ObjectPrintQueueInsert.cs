using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// Prida cislo objektu <see cref="IDObject"/> na konec fronty tisku. Cislo fronty je vraceno property <see cref="IDObjectPrintQueue"/>.
	/// </summary>
	/// <remarks>
	/// Property <see cref="IDObject"/> predstavuje id libovolneho objektu IS VECTON. Z techto dat je sestavovan tisk specificky pro dany typ
	/// objektu.
	/// </remarks>
	[Serializable]
	public sealed class ObjectPrintQueueInsert : CommandBase<ObjectPrintQueueInsert>
	{
		#region Business Methods

		private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(o => o.IDObject);
		/// <summary>
		/// Id objektu pro ktery byl pozadovan tisk.
		/// </summary>
		public int IDObject
		{
			get { return ReadProperty(IDObjectProperty); }
			private set { LoadProperty(IDObjectProperty, value); }
		}

		private static IPropertyInfo<string> PrintTemplateCodeProperty = RegisterProperty<string>(o => o.PrintTemplateCode);
		/// <summary>
		/// Kod sablony, ktera ma byt pouzita pro tisk objektu.
		/// </summary>
		public string PrintTemplateCode
		{
			get { return ReadProperty(PrintTemplateCodeProperty); }
			private set { LoadProperty(PrintTemplateCodeProperty, value); }
		}

		private static IPropertyInfo<int> IDObjectPrintQueueProperty = RegisterProperty<int>(o => o.IDObjectPrintQueue);
		/// <summary>
		/// Vraci id fronty, do ktere je tisk objektu zarazen.
		/// </summary>
		public int IDObjectPrintQueue
		{
			get { return ReadProperty(IDObjectPrintQueueProperty); }
			private set { LoadProperty(IDObjectPrintQueueProperty, value); }
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Prida cislo objektu <see cref="IDObject"/> na konec fronty tisku. Cislo fronty je vraceno property <see cref="IDObjectPrintQueue"/>.
		/// </summary>
		/// <param name="idObject">Id objektu pro ktery byl pozadovan tisk.</param>
		/// <param name="printTemplateCode">Kod sablony, ktera ma byt pouzita pro tisk objektu.</param>
		/// <returns><see cref="IDObjectPrintQueue"/></returns>
		public static int Execute(int idObject, string printTemplateCode)
		{
			var cmd = new ObjectPrintQueueInsert(idObject, printTemplateCode);
			// On the server the command runs in-process without a data portal round trip;
			// elsewhere the data portal carries it across and returns a new instance, so cmd is
			// reassigned before the id is read.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
				cmd.Execute();
			else
				cmd = DataPortal.Execute(cmd);
			// Reads from the returned instance, because only that copy holds the id written by the
			// stored procedure.
			return cmd.IDObjectPrintQueue;
		}

		/// <summary>
		/// Prida cislo objektu <see cref="IDObject"/> na konec fronty tisku. Cislo fronty je vraceno property <see cref="IDObjectPrintQueue"/>.
		/// </summary>
		/// <param name="idObject">Id objektu pro ktery byl pozadovan tisk.</param>
		/// <param name="printTemplateCode">Kod sablony, ktera ma byt pouzita pro tisk objektu.</param>
		/// <returns><see cref="IDObjectPrintQueue"/></returns>
		public static async System.Threading.Tasks.Task<int> ExecuteAsync(int idObject, string printTemplateCode)
		{
			// Always goes through the data portal, even on the server, unlike the synchronous
			// Execute.
			var cmd = await DataPortal.ExecuteAsync(new ObjectPrintQueueInsert(idObject, printTemplateCode));
			return cmd.IDObjectPrintQueue;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Private so that instances are only made through Execute or ExecuteAsync, which always
		/// supply both values.
		/// </summary>
		private ObjectPrintQueueInsert(int idObject, string printTemplateCode)
		{
			IDObject = idObject;
			PrintTemplateCode = printTemplateCode;
		}

		/// <summary>
		/// Needed by the serializer when the command is sent through the data portal.
		/// </summary>
		private ObjectPrintQueueInsert(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		#endregion

		#region Data Access

		private void Execute()
		{
			var persister = ServiceProvider.GetService<IPersister>();
			// The first entry is keyed with a type and a null value, so the stored procedure can
			// fill it as an int output. The other entries are input values, and the branch and
			// user are taken from the current identity rather than from the caller.
			var map = new DataMap
			{
			    { (nameof (IDObjectPrintQueue), typeof (int)), null},
			    {nameof (IDObject), IDObject},
			    {nameof (PrintTemplateCode), PrintTemplateCode},
			    {"IDBranch", ApplicationContext.User.Identity.IDBranch},
			    {"IDUserCreate", ApplicationContext.User.Identity.IDUser},
			    {"CreateTime", DateTimeSupport.CESTNow},
			    {"IDPrintQueueState", 4}
			};

			// The map keys must match the parameter names of pObjectPrintQueue_I.
			persister.Execute("pObjectPrintQueue_I", map);
			// The cast fails if the procedure leaves the output null, so the procedure must always
			// return the new queue id.
			IDObjectPrintQueue = (int)map[nameof(IDObjectPrintQueue)];
		}

		protected override void DataPortalExecute()
		{
			Execute();
		}
		#endregion
	}
}
