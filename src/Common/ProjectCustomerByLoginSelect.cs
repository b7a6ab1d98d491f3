/*
 * Resolves a customer ID within a project from a login name by running one stored procedure and
 * returning its output value. Execute and ExecuteAsync create the command, run it in process on
 * the server or through DataPortal elsewhere, and read IDCustomer from the resulting instance.
 * ProjectCustomerIdentityFetcher calls Execute during token sign-in and treats an int.MinValue
 * result as no matching login.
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
	public sealed class ProjectCustomerByLoginSelect : CommandBase<ProjectCustomerByLoginSelect>
	{
		#region Business Methods

		private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		public int IDProject
		{
			get { return ReadProperty<int>(IDProjectProperty); }
			private set { LoadProperty<int>(IDProjectProperty, value); }
		}

		private static readonly IPropertyInfo<string> LoginProperty = RegisterProperty<string>(p => p.Login);
		public string Login
		{
			get { return ReadProperty<string>(LoginProperty); }
			private set { LoadProperty<string>(LoginProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty<int>(IDCustomerProperty); }
			private set { LoadProperty<int>(IDCustomerProperty, value); }
		}

		#endregion // Business Methods

		#region Factory Methods

		public static int Execute(int idProject, string login)
		{
			var cmd = new ProjectCustomerByLoginSelect(idProject, login);
			// The in-process branch mutates cmd directly. The portal branch reassigns cmd because
			// the returned instance carries the filled IDCustomer.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
				cmd.Execute();
			else
				cmd = DataPortal.Execute(cmd);
			return cmd.IDCustomer;
		}

		public static async Task<int> ExecuteAsync(int idProject, string login)
		{
			var cmd = new ProjectCustomerByLoginSelect(idProject, login);
			// There is no server check here, so even server-side callers go through
			// DataPortal.ExecuteAsync.
			cmd = await DataPortal.ExecuteAsync(cmd);
			return cmd.IDCustomer;
		}

		private ProjectCustomerByLoginSelect(int idProject, string login)
		{
			IDProject = idProject;
			Login = login;
		}

		#endregion // Factory Methods

		#region Data Access Methods

		private ProjectCustomerByLoginSelect(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		private void Execute()
		{
			var persister = ServiceProvider.GetService<IPersister>();
			// The tuple key declares IDCustomer by name and int type with a null value, so the
			// procedure can fill it. The value is read back out of this same map after Execute.
			var importData = new DataMap {
				{ "IDProject", IDProject },
				{ "Login", Login },
				{ ("IDCustomer", typeof(int)), null },
			};

			persister.Execute("pProjectCustomerByLogin_S", importData);

			IDCustomer = (int)importData["IDCustomer"];
		}

		protected override void DataPortalExecute() => Execute();

        #endregion // Data Access Methods
	}
}
