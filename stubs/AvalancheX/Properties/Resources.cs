// Stand-in for the AvalancheX framework's own message texts (not available): readable English texts,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10). Each format string
// has exactly the placeholders its callers pass.
namespace AvalancheX.Properties
{
    public static class Resources
    {
        /// <summary>Display text of the empty ("none") entry of a list.</summary>
        public static string NullValueItemName => "(none)";

        /// <summary>{0} = property name.</summary>
        public static string ValueRequiredRule => "{0} is required.";

        /// <summary>{0} = property name, {1} = lowest allowed value.</summary>
        public static string MinValueRule => "{0} must be at least {1}.";

        /// <summary>{0} = property name, {1} = highest allowed value.</summary>
        public static string MaxValueRule => "{0} must be at most {1}.";

        /// <summary>{0} = property name.</summary>
        public static string RegExMatchRule => "{0} does not have the required format.";

        /// <summary>{0} = property name.</summary>
        public static string UniqueInListRule => "{0} must be unique in the list.";
    }
}
