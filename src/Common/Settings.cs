/*
 * Turns the application mode and configuration values from AvalancheX ApplicationContext into
 * static flags, reading them again on every access. String comparisons are exact and
 * case-sensitive.
 */
namespace VELVITO.Library.Common
{
    public static class Settings
    {
        public static bool GPDMode
        {
            get
            {
                var applicationMode = AvalancheX.ApplicationContext.ApplicationMode;
                // A null or empty mode counts as GPD mode, so this is the default.
                return string.IsNullOrEmpty(applicationMode) || applicationMode.Equals("GPDMODE");
            }
        }

        public static bool TyreServiceMode
        {
            get
            {
                var applicationMode = AvalancheX.ApplicationContext.ApplicationMode;
                // True only for the exact value TYRESERVICEMODE. An empty mode never qualifies.
                return !string.IsNullOrEmpty(applicationMode) && applicationMode.Equals("TYRESERVICEMODE");
            }
        }

        public static string Env
        {
            // Falls back to TESTENV when ApplicationEnv is not configured, so TESTEnv is true by
            // default.
            get { return AvalancheX.ApplicationContext.ConfigurationManager.GetValue("ApplicationEnv", "TESTENV"); }
        }

        public static bool TESTEnv
        {
            get { return Env.Equals("TESTENV"); }
        }

        public static bool PRODEnv
        {
            get { return Env.Equals("PRODENV"); }
        }

        public static int UskladneniIDItem
        {
            get
            {
                var value = AvalancheX.ApplicationContext.ConfigurationManager.GetValue<string>("UskladneniIDItem");

                // Returns 110 when the setting is missing or empty. A value that isn't a number,
                // or that is out of the int range, makes int.Parse throw.
                return string.IsNullOrEmpty(value)
                    ? 110
                    : int.Parse(value);
            }
        }
    }
}
