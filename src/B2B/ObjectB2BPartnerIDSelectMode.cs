/*
 * Chooses whether a B2B partner is selected by partner ID or by object ID.
 */
#nullable disable
namespace VELVITO.Library.B2B
{
    using AvalancheX;
    using AvalancheX.Library;
    using VELVITO.Library.Contact;
    using VELVITO.Library.Core;

    public enum ObjectB2BPartnerIDSelectMode
    {
        PARTNERID,
        OBJECTID
    }
}
