/*
 * Logs the use of a tool by passing a tool code, and optionally an object ID, to the stored
 * procedure pToolChangeLog_IU. The static Execute builds the command and chooses where it runs: on
 * the client it calls the private Execute directly; anywhere else it goes through
 * DataPortal.Execute, whose DataPortalExecute override calls the same private Execute. Nothing is
 * returned to the caller.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Resources;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System.Linq;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using System.Runtime.Serialization;
using VECTON.Library.Properties;
using System.ComponentModel.DataAnnotations;
using AvalancheX.Tools;

namespace VELVITO.Library.Core
{
	/// <summary>CommandBase ToolChangeLog</summary>
	[Serializable]
	public sealed class ToolChangeLog : CommandBase<ToolChangeLog>

	{

		#region [Properties]
		private static readonly IPropertyInfo<string> ToolCodeProperty = RegisterProperty<string>(p => p.ToolCode);
		public string ToolCode
		{
			get { return ReadProperty(ToolCodeProperty); }
			private set { LoadProperty(ToolCodeProperty, value); }
		}

		private static readonly IPropertyInfo<string> IDObjectProperty = RegisterProperty<string>(p => p.IDObject);
		public string IDObject
		{
			get { return ReadProperty(IDObjectProperty); }
			private set { LoadProperty(IDObjectProperty, value); }
		}

		#endregion

		#region [Actions]

		/// <summary>
		/// Runs the logging command in place when the execution location is Client, and through the
		/// data portal in any other location.
		/// </summary>
		public static void Execute(string toolCode, string idObject)
		{
			var cmd = new ToolChangeLog(toolCode, idObject);
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				cmd.Execute();
			}
			else
			{
				// The command carries no result fields, so the object the portal returns holds
				// nothing new.
				cmd = DataPortal.Execute<ToolChangeLog>(cmd);
			}
		}
		#endregion

		#region [Constructor]

		private ToolChangeLog(string toolCode, string idObject) 
		{
			this.ToolCode = toolCode;
			this.IDObject = idObject;
		}

		#endregion

		#region [Serialization]

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolChangeLog"/> class, initializing it from serialized data.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> object that contains the data.</param>
		/// <param name="context">The source for this deserialization.</param>
		private ToolChangeLog(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			/* Prevence proti primemu vytvareni instanci tridy 'ToolChangeLog' */
		}

		#endregion

		#region [Child data portal methods]

		private void Execute()
		{
			// The persister comes from the service provider at call time, so it must be registered
			// wherever this command actually runs.
			var persister = ServiceProvider.GetService<IPersister>();
			var parameters = new DataMap() { { "ToolCode", this.ToolCode } };
			// A null or empty IDObject leaves the IDObject parameter out of the call, so the
			// procedure receives only ToolCode.
			if (!string.IsNullOrEmpty(this.IDObject)) parameters.Add("IDObject", this.IDObject);

			persister.Execute("pToolChangeLog_IU", parameters);
		}

		protected override void DataPortalExecute()
		{
			this.Execute();
		}
		#endregion
	}

}
