// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library
{
    /// <summary>
    /// Where a rule runs; src/ passes the value cast to int as the priority of ValidationRules.AddRule.
    /// (The spelling "Validaton" is the one src/ uses.)
    /// </summary>
    public enum ValidatonStages
    {
        OnLocal = 1,
        OnLocalAndServer = 2
    }
}
