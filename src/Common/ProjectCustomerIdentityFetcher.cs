/*
 * Builds the identity record for a project customer at sign-in. Fetch first resolves the project
 * ID from the configured ProjectCode. It then authenticates by login and password or by token,
 * depending on IdentityType. On success it inserts a session row, reads owner, branch and user
 * name for the customer, and returns an authenticated IdentityData. Token sign-ins also attach an
 * IDVehicle value in CustomData. Every failure path returns a default IdentityData.
 */
using System.Linq;

using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;

namespace VELVITO.Library.Common {
	public sealed class ProjectCustomerIdentityFetcher : IIdentityFetcher {
		private ProjectCustomerAuthenticator _projectCustomerAuthenticator;

		public ProjectCustomerIdentityFetcher(ProjectCustomerAuthenticator projectCustomerAuthenticator) =>
			_projectCustomerAuthenticator = projectCustomerAuthenticator;

		public IdentityData Fetch(IdentityParams identityParams) {
			string projectCode = ApplicationContext.ConfigurationManager.GetValue<string>("ProjectCode");
			// GetEntry finds the entry whose Code equals the configured project code; its ID
			// scopes every later query.
			int idProject = ToolSupport.GetDial("ProjectX").GetEntry("Code", projectCode).ID;

			// Identity types other than Login and Token fall to the default arm and are never
			// authenticated.
			var (isAuthenticated, idContact) = identityParams.IdentityType switch {
				IdentityType.Login => AuthenticateByLogin(idProject, identityParams),
				IdentityType.Token => AuthenticateByToken(idProject, identityParams),
				_ => (false, int.MinValue),
			};

			if (isAuthenticated) {
				var persister = ServiceProvider.GetService<IPersister>();
				var insertDataMap = new DataMap {
					{ "IDUser", idContact },
					{ "IP", identityParams.IP },
					{ "HostName", identityParams.HostName },
					{ "SystemInfo", identityParams.SystemInfo },
					{ ("IDSession", typeof(int)), null },
				};

				// The session is inserted before the identity lookup. It is created even when that
				// lookup returns no rows and the default IdentityData is returned.
				persister.Execute("pSession_I", insertDataMap);

				int idSession = (int)insertDataMap["IDSession"];
				DataMap primaryKeyDataMap = new DataMap {
					{ "IDProject", idProject },
					{ "IDCustomer", idContact }
				};

				DataMap[] data = persister.Fetch(
					commandText: "pProjectCustomerIdentity_S",
					selectColumns : new DataMapping[] { ("IDOwner", typeof(int)), ("IDBranch", typeof(int)), ("UserName", typeof(string)) },
					primaryKeyDataMap: primaryKeyDataMap
				);

				// Only the first row is used when the procedure returns several.
				if (data.Length > 0) {
					return new IdentityData {
						IsAuthenticated = true,
						IDUser = idContact,
						IDSession = idSession,
						IDOwner = (int)data[0]["IDOwner"],
						IDBranch = (int)data[0]["IDBranch"],
						UserName = (string)data[0]["UserName"],
						CustomData = GetCustomData(idProject, idContact, identityParams),
					};
				}
			}

			return new IdentityData();
		}

		private (bool IsAuthenticated, int IDContact) AuthenticateByLogin(int idProject, IdentityParams identityParams) {
			var result = _projectCustomerAuthenticator.Authentication(idProject, identityParams.FirstParam, identityParams.SecondParam);
			return (result.IsAuthenticated, result.IDCustomer);
		}

		/// <summary>
		/// FirstParam carries the token and SecondParam the login. Success requires a login match
		/// and a ProjectCustomerTokenClose call that does not throw. Any exception from that call
		/// is swallowed and turns the result into not authenticated.
		/// </summary>
		private (bool IsAuthenticated, int IDContact) AuthenticateByToken(int idProject, IdentityParams identityParams) {
			string token = identityParams.FirstParam;
			int idContact = ProjectCustomerByLoginSelect.Execute(idProject, identityParams.SecondParam);
			bool isAuthenticated = idContact != int.MinValue;
			if (isAuthenticated) {
				try {
					ProjectCustomerTokenClose.Execute(idProject, idContact, token);
				} catch {
					isAuthenticated = false;
				}
			}
			return (isAuthenticated, idContact);
		}

		private ParameterMap GetCustomData(int idProject, int idCustomer, IdentityParams identityParams) =>
			identityParams.IdentityType == IdentityType.Token ?
				new ParameterMap { { "IDVehicle", GetIDVehicle(idProject, idCustomer, identityParams) } } :
				new ParameterMap();

		/// <summary>
		/// Compares logins with OrdinalIgnoreCase, so "ABC" matches "abc". It returns int.MinValue
		/// when no entry matches.
		/// </summary>
		private int GetIDVehicle(int idProject, int idContact, IdentityParams identityParams) {
			string login = identityParams.SecondParam;
			return ProjectCustomerAuthenticationCollection.Get(idProject, idContact)
				.FirstOrDefault(i => string.Equals(i.Login, login, System.StringComparison.OrdinalIgnoreCase))?.IDContact ?? int.MinValue;
		}
	}
}
