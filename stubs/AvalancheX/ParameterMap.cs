// Stand-in for the AvalancheX framework (not available): a name -> value bag, written from the callers in src/
// (see ../shared/reference/avalanchex-api.md §4.1).
using System;
using System.Collections.Generic;
using AvalancheX.Data;

namespace AvalancheX
{
    [Serializable]
    public class ParameterMap : Dictionary<string, object>
    {
        public ParameterMap()
        {
        }

        /// <summary>The value converted to T, or <paramref name="defaultValue"/> when the name is missing or null.</summary>
        public T GetValue<T>(string name, T defaultValue)
        {
            return TryGetValue(name, out object value) && value != null && !(value is DBNull) ? (T)ValueConverter.To(value, typeof(T)) : defaultValue;
        }
    }
}
