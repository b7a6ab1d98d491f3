/*
 * Checks a customer's login and password for a project, given either its code, which is first
 * turned into an ID through the ProjectX dial, or its ID. It loads the candidate rows and accepts
 * only when exactly one matches, returning the customer and hash algorithm IDs.
 */
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
	/// <summary>
	///   Tento objekt slúži na overenie zadaných prihlasovacích údajov zákazníka.
	/// </summary>
	public sealed class ProjectCustomerAuthenticator
	{
		public ProjectCustomerAuthenticatorResult Authentication(string projectCode, string login, string password)
		{
			ProjectDial projectDial = (ProjectDial)ToolSupport.GetDial("ProjectX");
			int idProject = projectDial.GetEntry("Code", projectCode).ID;
			return Authentication(idProject, login, password);
		}

		public ProjectCustomerAuthenticatorResult Authentication(int idProject, string login, string password)
		{
			ProjectCustomerAuthenticationCheckSaltCollection collection = ProjectCustomerAuthenticationCheckSaltCollection.Get(idProject, login, password);
			ProjectCustomerAuthenticationCheckSalt item = collection.GetAuthenticated();
			if (item == null)
			{
				// A failed check carries int.MinValue for both IDs, so IsAuthenticated, not the
				// IDs, tells success.
				return new ProjectCustomerAuthenticatorResult(false, int.MinValue, int.MinValue);
			}
			return new ProjectCustomerAuthenticatorResult(true, item.IDCustomer, item.IDHashAlgo);
		}
	}

	/// <summary>
	/// The setters are private, so a result cannot change after construction.
	/// </summary>
	public sealed class ProjectCustomerAuthenticatorResult
	{
		public bool IsAuthenticated { get; private set; }

		public int IDCustomer { get; private set; }

		public int IDHashAlgo { get; private set; }

		public ProjectCustomerAuthenticatorResult(bool isAuthenticated, int idCustomer, int idHashAlgo)
		{
			IsAuthenticated = isAuthenticated;
			IDCustomer = idCustomer;
			IDHashAlgo = idHashAlgo;
		}
	}
}
