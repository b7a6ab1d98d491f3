// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Kind of an electronic address (ContactAddressNet.IDContactAddressNetType).
    /// </summary>
    public enum AddressNetTypes
    {
        Email = 1,
        Url = 2,
        Facebook = 3
    }
}
