// Stand-in for the AvalancheX framework (not available): conversion of row and parameter values to property types,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §5c).
using System;
using System.Globalization;

namespace AvalancheX.Data
{
    /// <summary>Converts a database value (int, long, decimal, string...) to a property type.</summary>
    internal static class ValueConverter
    {
        /// <summary>The value as <paramref name="type"/>; null and DBNull give null (value types: their default).</summary>
        internal static object To(object value, Type type)
        {
            if (value is DBNull) value = null;
            if (type == null || type == typeof(object)) return value;
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum)
            {
                return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target == typeof(bool) && value is string text)
            {
                text = text.Trim();
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }
            if (target == typeof(Guid) && value is string guid) return Guid.Parse(guid);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
