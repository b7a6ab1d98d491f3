// Stand-in for the AvalancheX framework (not available): dictionary helpers,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AvalancheX.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>The value of <paramref name="key"/> converted to TResult; <paramref name="defaultValue"/> when the key is missing or its value is null.</summary>
        public static TResult GetValue<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, TResult defaultValue)
        {
            if (!dictionary.TryGetValue(key, out TValue value)) return defaultValue;
            object boxed = value;
            if (boxed == null || boxed is DBNull) return defaultValue;
            if (boxed is TResult typed) return typed;
            Type target = Nullable.GetUnderlyingType(typeof(TResult)) ?? typeof(TResult);
            return (TResult)Convert.ChangeType(boxed, target, CultureInfo.InvariantCulture);
        }
    }
}
