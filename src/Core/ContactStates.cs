namespace VELVITO.Library.Core
{
    /// <summary>
    /// Contact states (Contact.IDState).
    /// </summary>
    public enum ContactStates
    {
        /// <summary>A registered, active contact: the state every new contact starts with (1).</summary>
        Registered = 1
    }
}
