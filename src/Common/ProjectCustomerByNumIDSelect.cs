/*
 * Resolves a customer ID within a project from a country ID plus an identification number by
 * calling one stored procedure. The static factories build the command from the three inputs and
 * return IDCustomer. Both factories branch on ApplicationContext.ExecutionLocation: on the server
 * they invoke the private Execute directly, and elsewhere they hand the command to DataPortal and
 * keep the returned instance. The private Execute sends the inputs in a DataMap that also declares
 * the int IDCustomer output. It then copies that output into the property.
 */
using System;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common {
	[Serializable]
	public sealed class ProjectCustomerByNumIDSelect : CommandBase<ProjectCustomerByNumIDSelect>
	{
		#region Business Methods

		private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		public int IDProject
		{
			get { return ReadProperty<int>(IDProjectProperty); }
			private set { LoadProperty<int>(IDProjectProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
		public int IDCountry
		{
			get { return ReadProperty<int>(IDCountryProperty); }
			private set { LoadProperty<int>(IDCountryProperty, value); }
		}

		private static readonly IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID);
		public string NumID
		{
			get { return ReadProperty<string>(NumIDProperty); }
			private set { LoadProperty<string>(NumIDProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty<int>(IDCustomerProperty); }
			private set { LoadProperty<int>(IDCustomerProperty, value); }
		}

		#endregion // Business Methods

		#region Factory Methods

		public static int Execute(int idProject, int idCountry, string numID)
		{
			var cmd = new ProjectCustomerByNumIDSelect(idProject, idCountry, numID);
			// The synchronous path runs Execute on the calling thread when already on the server.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
				cmd.Execute();
			else
				cmd = DataPortal.Execute(cmd);
			return cmd.IDCustomer;
		}

		public static async Task<int> ExecuteAsync(int idProject, int idCountry, string numID)
		{
			var cmd = new ProjectCustomerByNumIDSelect(idProject, idCountry, numID);
			// On the server, Execute runs on a thread-pool thread via Task.Run and cmd itself
			// receives the result. Off the server, cmd is swapped for the instance
			// DataPortal.ExecuteAsync returns.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
				await System.Threading.Tasks.Task.Run(new Action(cmd.Execute));
			else
				cmd = await DataPortal.ExecuteAsync(cmd);
			return cmd.IDCustomer;
		}

		private ProjectCustomerByNumIDSelect(int idProject, int idCountry, string numID)
		{
			IDProject = idProject;
			IDCountry = idCountry;
            NumID = numID;
		}

		#endregion // Factory Methods

		#region Data Access Methods

		private ProjectCustomerByNumIDSelect(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		private void Execute()
		{
			var persister = ServiceProvider.GetService<IPersister>();
			// IDCountry travels alongside NumID, so the same number under different country IDs is
			// a separate lookup.
			var importData = new DataMap {
				{ "IDProject", IDProject },
				{ "IDCountry", IDCountry },
				{ "NumID", NumID },
				{ ("IDCustomer", typeof(int)), null },
			};

			persister.Execute("pProjectCustomerByNumID_S", importData);

			// The unboxing cast throws if the procedure leaves the output entry null.
			IDCustomer = (int)importData["IDCustomer"];
		}

		protected override void DataPortalExecute() => Execute();

        #endregion // Data Access Methods
	}
}
