// Stand-in for the AvalancheX framework (not available): the sign-in contracts a project implements
// (identity and role fetchers) and their data, written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10).
namespace AvalancheX.Security
{
    /// <summary>How a user signs in: which meaning IdentityParams.FirstParam and SecondParam have.</summary>
    public enum IdentityType
    {
        /// <summary>FirstParam = login, SecondParam = password.</summary>
        Login,
        /// <summary>FirstParam = token, SecondParam = login.</summary>
        Token,
        /// <summary>A customer card number.</summary>
        Card
    }

    /// <summary>What a sign-in request carries.</summary>
    public class IdentityParams
    {
        public IdentityType IdentityType { get; set; }
        public string FirstParam { get; set; }
        public string SecondParam { get; set; }
        public string IP { get; set; }
        public string HostName { get; set; }
        public string SystemInfo { get; set; }
    }

    /// <summary>The identity a fetcher builds; a new instance is the empty, unauthenticated identity.</summary>
    public class IdentityData
    {
        public bool IsAuthenticated { get; set; }
        public int IDUser { get; set; }
        public int IDSession { get; set; }
        public int IDOwner { get; set; }
        public int IDBranch { get; set; }
        public string UserName { get; set; }
        public ParameterMap CustomData { get; set; }
    }

    /// <summary>Authenticates a sign-in request and builds the identity.</summary>
    public interface IIdentityFetcher
    {
        IdentityData Fetch(IdentityParams identityParams);
    }

    /// <summary>The role names of a signed-in contact (for a stock).</summary>
    public interface IIdentityRoleFetcher
    {
        string[] Fetch(int idContact, int idStock);
    }
}
