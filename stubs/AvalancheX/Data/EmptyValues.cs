// Stand-in for the AvalancheX framework (not available): the 'no value' sentinel of each type,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.5).
using System;

namespace AvalancheX.Data
{
    /// <summary>
    /// The value that means "not entered": int.MinValue, decimal.MinValue, DateTime.MinValue... for numbers and dates,
    /// string.Empty for strings, null for other reference and nullable types. A database NULL loads as this value.
    /// </summary>
    public static class EmptyValues
    {
        public static object Get(Type type)
        {
            if (type == null || Nullable.GetUnderlyingType(type) != null) return null;
            if (type == typeof(string)) return string.Empty;
            if (type == typeof(int)) return int.MinValue;
            if (type == typeof(long)) return long.MinValue;
            if (type == typeof(short)) return short.MinValue;
            if (type == typeof(decimal)) return decimal.MinValue;
            if (type == typeof(double)) return double.MinValue;
            if (type == typeof(float)) return float.MinValue;
            if (type == typeof(DateTime)) return DateTime.MinValue;
            if (type == typeof(Guid)) return Guid.Empty;
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>True for null, DBNull, an empty or blank string and the empty value of the value's type.</summary>
        internal static bool IsEmpty(object value)
        {
            if (value == null || value is DBNull) return true;
            if (value is string text) return string.IsNullOrWhiteSpace(text);
            Type type = value.GetType();
            bool hasSentinel = type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(decimal)
                || type == typeof(double) || type == typeof(float) || type == typeof(DateTime) || type == typeof(Guid);
            return hasSentinel && value.Equals(Get(type));
        }
    }
}
