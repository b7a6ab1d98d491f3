// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Which price a rounding rule is asked for (first argument of PriceRoundDial.GetRule).
    /// </summary>
    public enum PriceRoundRoleID
    {
        InclVAT = 1
    }
}
