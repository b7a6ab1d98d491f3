/*
 * Grants the single fixed role "ProjectCustomer" to every contact, ignoring both arguments.
 */
using AvalancheX.Security;

namespace VELVITO.Library.Common {
	public sealed class ProjectCustomerIdentityRoleFetcher : IIdentityRoleFetcher {
		public string[] Fetch(int idContact, int idStock) {
			return new string[] { "ProjectCustomer" };
		}
	}
}
