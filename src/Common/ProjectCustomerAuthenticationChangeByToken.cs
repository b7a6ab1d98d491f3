using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
	/// <summary>
	///   Reprezentuje operáciu (príkaz), ktorý mení heslo zákazníka na základe tokenu.
	/// </summary>
	[Serializable]
	public sealed class ProjectCustomerAuthenticationChangeByToken : CommandBase<ProjectCustomerAuthenticationChangeByToken>
	{
		private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		public int IDProject
		{
			get { return ReadProperty<int>(IDProjectProperty); }
			private set { LoadProperty<int>(IDProjectProperty, value); }
		}

		private static readonly IPropertyInfo<string> TokenProperty = RegisterProperty<string>(p => p.Token);
		public string Token
		{
			get { return ReadProperty<string>(TokenProperty); }
			private set { LoadProperty<string>(TokenProperty, value); }
		}

		private static readonly IPropertyInfo<string> PasswordNewProperty = RegisterProperty<string>(p => p.PasswordNew);
		public string PasswordNew
		{
			get { return ReadProperty<string>(PasswordNewProperty); }
			private set { LoadProperty<string>(PasswordNewProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty<int>(IDCustomerProperty); }
			private set { LoadProperty<int>(IDCustomerProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDHashAlgoProperty = RegisterProperty<int>(p => p.IDHashAlgo);
		public int IDHashAlgo
		{
			get { return ReadProperty<int>(IDHashAlgoProperty); }
			private set { LoadProperty<int>(IDHashAlgoProperty, value); }
		}

		private static readonly IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email);
		public string Email
		{
			get { return ReadProperty<string>(EmailProperty); }
			private set { LoadProperty<string>(EmailProperty, value); }
		}

		private static readonly IPropertyInfo<string> SaltProperty = RegisterProperty<string>(p => p.Salt);
		public string Salt
		{
			get { return ReadProperty<string>(SaltProperty); }
			private set { LoadProperty<string>(SaltProperty, value); }
		}

		//! static point

		/// <summary>
		///   Metóda zmení heslo zákazníka na základe tokenu.
		/// </summary>
		/// <param name="projectCode">Kód projektu.</param>
		/// <param name="token">Token.</param>
		/// <param name="passwordNew">Nové heslo.</param>
		/// <returns>
		///   Vráti tuple s dvoma hodnotami. Prvá hodnota je ID zákazníka a druhá je e-mail zákazníka, ktoré vrátila databáza.
		/// </returns>
		public static (int IDCustomer, string Email) Execute(string projectCode, string token, string passwordNew)
		{
			// int.MinValue means "no project ID given", so the inner overload looks the project up
			// by projectCode instead of by ID.
			return Execute(int.MinValue, projectCode, token, passwordNew);
		}

		private static (int IDCustomer, string Email) Execute(int idProject, string token, string passwordNew)
		{
			return Execute(idProject, string.Empty, token, passwordNew);
		}

		private static (int IDCustomer, string Email) Execute(int idProject, string projectCode, string token, string passwordNew)
		{
			ProjectDial projectDial = (ProjectDial)ToolSupport.GetDial("ProjectX");
			// The project is found by ID when idProject is anything other than int.MinValue, and
			// by Code otherwise. The project's IDHashAlgo then picks the algorithm for the new
			// hash.
			ProjectEntry project = idProject != int.MinValue ? projectDial.GetEntry("ID", idProject) : projectDial.GetEntry("Code", projectCode);

			(int IDHashAlgo, string Hash, string Salt) passwordHash = ProjectCustomerAuthentication.PasswordHash(project.ID, passwordNew, project.IDHashAlgo);

			// The hash is computed before the command is built. The PasswordNew field therefore
			// carries the computed hash, not the plain password, together with the salt and the
			// algorithm ID that were actually used.
			ProjectCustomerAuthenticationChangeByToken cmd = new ProjectCustomerAuthenticationChangeByToken(project.ID, token, passwordHash.IDHashAlgo, passwordHash.Hash, passwordHash.Salt);
			// On the server the command runs in place. Anywhere else it goes through the data
			// portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				cmd.Execute();
			}
			else
			{
				// The data portal returns a different instance carrying the output values. cmd
				// must be reassigned, or IDCustomer and Email would be read from the local copy
				// that was never executed.
				cmd = DataPortal.Execute(cmd);
			}
			// If the procedure matched no token, both outputs keep their unset values, because the
			// checks in Execute() skip non-matching types.
			return (cmd.IDCustomer, cmd.Email);
		}

		/// <summary>
		///   Metóda zmení heslo zákazníka na základe tokenu asynchrónne.
		/// </summary>
		/// <param name="projectCode">Kód projektu.</param>
		/// <param name="token">Token.</param>
		/// <param name="passwordNew">Nové heslo.</param>
		/// <returns>
		///   Vráti tuple s dvoma hodnotami. Prvá hodnota je ID zákazníka a druhá je e-mail zákazníka, ktoré vrátila databáza.
		/// </returns>
		public static Task<(int IDCustomer, string Email)> ExecuteAsync(string projectCode, string token, string passwordNew)
		{
			return ExecuteAsync(int.MinValue, projectCode, token, passwordNew);
		}

		/// <summary>
		///   Metóda zmení heslo zákazníka na základe tokenu asynchrónne.
		/// </summary>
		/// <param name="idProject">ID projektu.</param>
		/// <param name="token">Token.</param>
		/// <param name="passwordNew">Nové heslo.</param>
		/// <returns>
		///   Vráti tuple s dvoma hodnotami. Prvá hodnota je ID zákazníka a druhá je e-mail zákazníka, ktoré vrátila databáza.
		/// </returns>
		public static Task<(int IDCustomer, string Email)> ExecuteAsync(int idProject, string token, string passwordNew)
		{
			return ExecuteAsync(idProject, string.Empty, token, passwordNew);
		}

		private static async Task<(int IDCustomer, string Email)> ExecuteAsync(int idProject, string projectCode, string token, string passwordNew)
		{
			ProjectDial projectDial = (ProjectDial)await ToolSupport.GetDialAsync("ProjectX");
			ProjectEntry project = idProject != int.MinValue ? projectDial.GetEntry("ID", idProject) : projectDial.GetEntry("Code", projectCode);

			(int IDHashAlgo, string Hash, string Salt) passwordHash = await ProjectCustomerAuthentication.PasswordHashAsync(project.ID, passwordNew, project.IDHashAlgo);

			ProjectCustomerAuthenticationChangeByToken cmd = new ProjectCustomerAuthenticationChangeByToken(project.ID, token, passwordHash.IDHashAlgo, passwordHash.Hash, passwordHash.Salt);
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// Task.Run moves the blocking database call off the calling thread. The outputs
				// are read from the same instance afterwards.
				await System.Threading.Tasks.Task.Run(cmd.Execute);
			}
			else
			{
				cmd = await DataPortal.ExecuteAsync(cmd);
			}
			return (cmd.IDCustomer, cmd.Email);
		}

		//! server side

		/// <summary>
		///   Konštruktor.
		/// </summary>
		/// <param name="idProject">ID projektu.</param>
		/// <param name="token">Token.</param>
		/// <param name="idHashAlgo">ID algoritmu.</param>
		/// <param name="passwordNew">Prepočítaný hash.</param>
		/// <param name="salt">Salt.</param>
		private ProjectCustomerAuthenticationChangeByToken(int idProject, string token, int idHashAlgo, string passwordNew, string salt)
		{
			IDProject = idProject;
			Token = token;
			IDHashAlgo = idHashAlgo;
			PasswordNew = passwordNew;
			Salt = salt;
		}

		private ProjectCustomerAuthenticationChangeByToken(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		private void Execute()
		{
			IPersister persister = ServiceProvider.GetService<IPersister>();

			// IDCustomer and Email are output parameters, so they start as null. The Email output
			// is declared with a size of 50, which caps how long the returned e-mail can be.
			DataMap map = new DataMap
			{
				{ "IDProject", IDProject },
				{ "Token", Token },
				{ "PasswordNew", PasswordNew },
				{ ("IDCustomer", typeof(int)), null },
				{ ("Email", (OutputMapping)(typeof(string), 50)), null },
				{ "Salt", Salt },
				{ "IDHashAlgo", IDHashAlgo },
			};

			persister.Execute("pProjectCustomer_Authentication_ChangeByToken", map, -1, true);

			// The type patterns skip null or database-null outputs. In that case IDCustomer and
			// Email are left unset and no exception is thrown.
			object o = map["IDCustomer"];
			if (o is int v)
			{
				IDCustomer = v;
			}

			if (map["Email"] is string s)
			{
				Email = s;
			}
		}

		/// <summary>
		/// This is the data portal entry point. It runs the same Execute() as the direct server
		/// path.
		/// </summary>
		protected override void DataPortalExecute()
		{
			Execute();
		}
	}
}
