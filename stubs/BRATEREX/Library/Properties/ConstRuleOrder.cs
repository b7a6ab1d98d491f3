// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Rule priorities, passed as the int priority of ValidationRules.AddRule (lower runs first;
    /// 0 is the default priority).
    /// </summary>
    public static class ConstRuleOrder
    {
        public const int FirstExecution = 0;
        public const int SecondExecution = 1;
    }
}
