// Stand-in for the AvalancheX framework (not available): helpers over name -> value parameter bags,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.9).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AvalancheX.Components
{
    public static class DictionarySupport
    {
        /// <summary>The value as text; null when the name is missing or its value is null.</summary>
        public static string GetParameterStringValue(IDictionary<string, object> parameters, string name)
        {
            if (!parameters.TryGetValue(name, out object value) || value == null) return null;
            return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value converted to T; default(T) when the name is missing or its value is null.</summary>
        public static T GetParameterValue<T>(this IDictionary<string, object> parameters, string name)
        {
            return GetParameterValueOrDefault(parameters, name, default(T));
        }

        /// <summary>The value converted to T; <paramref name="defaultValue"/> when the name is missing or its value is null.</summary>
        public static T GetParameterValueOrDefault<T>(this IDictionary<string, object> parameters, string name, T defaultValue = default(T))
        {
            if (!parameters.TryGetValue(name, out object value) || value == null || value is DBNull) return defaultValue;
            if (value is T typed) return typed;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>Throws an ArgumentException naming the first of <paramref name="names"/> that has no value.</summary>
        public static void CheckParameters(IDictionary<string, object> parameters, params string[] names)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            foreach (string name in names)
            {
                if (!parameters.TryGetValue(name, out object value) || value == null)
                {
                    throw new ArgumentException($"The parameter '{name}' is required.", name);
                }
            }
        }
    }
}
