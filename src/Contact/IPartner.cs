/*
 * Marks an object that exposes a collection of its partners.
 */
#nullable disable
namespace VELVITO.Library.Contact
{
    public interface IPartner
    {
        PartnerCollection PartnerCollection { get; }
    }
}
