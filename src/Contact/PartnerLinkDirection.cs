/*
 * None is int.MinValue, well away from the two real direction values.
 */
namespace VELVITO.Library.Contact
{
    public enum PartnerLinkDirection
    {
        None = int.MinValue,
        To2From = -1,
        From2To = 0,
    }
}
