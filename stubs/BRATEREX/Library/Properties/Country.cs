// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Country IDs; src/ compares IDCountry with 53 (Czech Republic) and 185 (Slovakia).
    /// </summary>
    public enum Country
    {
        CzechRepublic = 53,
        Slovakia = 185
    }
}
