/*
 * Resolves a customer ID within a project from an email address through one stored procedure. The
 * static Execute and ExecuteAsync build the command from the two inputs, run it in process or
 * through DataPortal, and return IDCustomer. The private Execute puts IDProject and Email into one
 * DataMap with a typed, null IDCustomer entry, and reads that entry back after the call as the
 * output.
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
	public sealed class ProjectCustomerByEmailSelect : CommandBase<ProjectCustomerByEmailSelect>
	{
		#region Business Methods

		private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		public int IDProject
		{
			get { return ReadProperty<int>(IDProjectProperty); }
			private set { LoadProperty<int>(IDProjectProperty, value); }
		}

		private static readonly IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email);
		public string Email
		{
			get { return ReadProperty<string>(EmailProperty); }
			private set { LoadProperty<string>(EmailProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty<int>(IDCustomerProperty); }
			private set { LoadProperty<int>(IDCustomerProperty, value); }
		}

		#endregion // Business Methods

		#region Factory Methods

		public static int Execute(int idProject, string email)
		{
			var cmd = new ProjectCustomerByEmailSelect(idProject, email);
			// On the server the command runs in place. Otherwise cmd is replaced by the instance
			// DataPortal returns, so the result is read from that returned object and not from the
			// one built above.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
				cmd.Execute();
			else
				cmd = DataPortal.Execute(cmd);
			return cmd.IDCustomer;
		}

		public static async Task<int> ExecuteAsync(int idProject, string email)
		{
			var cmd = new ProjectCustomerByEmailSelect(idProject, email);
			// Unlike Execute, this always goes through DataPortal.ExecuteAsync, even when already
			// on the server.
			cmd = await DataPortal.ExecuteAsync(cmd);
			return cmd.IDCustomer;
		}

		private ProjectCustomerByEmailSelect(int idProject, string email)
		{
			IDProject = idProject;
			Email = email;
		}

		#endregion // Factory Methods

		#region Data Access Methods

		private ProjectCustomerByEmailSelect(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		private void Execute()
		{
			var persister = ServiceProvider.GetService<IPersister>();
			var importData = new DataMap {
				{ "IDProject", IDProject },
				{ "Email", Email },
				{ ("IDCustomer", typeof(int)), null },
			};

			persister.Execute("pProjectCustomerByEmail_S", importData);

			// The unboxing cast needs a boxed int in the output entry; a null there throws
			// NullReferenceException.
			IDCustomer = (int)importData["IDCustomer"];
		}

		protected override void DataPortalExecute() => Execute();

        #endregion // Data Access Methods
	}
}
