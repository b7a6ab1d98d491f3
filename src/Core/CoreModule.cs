namespace VELVITO.Library.Core
{
    /// <summary>
    /// Fixed contacts of the contact module.
    /// </summary>
    public static class CoreModule
    {
        /// <summary>
        /// The anonymous customer: contact 4, with its defaults in the dial "PartnerAnonymousX"
        /// (Sale/OrderOut.cs reads the same contact as 4).
        /// </summary>
        public const int PartnerIDAnonymous = 4;
    }
}
