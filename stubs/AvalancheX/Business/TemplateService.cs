// Stand-in for the AvalancheX framework (not available): the default ITemplateService, which fills a message
// template's placeholders from an object's properties; written from the callers in src/ (see
// ../shared/reference/avalanchex-api.md §4.2; placeholder syntax from src/Common/MessageTemplate.cs).
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AvalancheX.Business
{
    /// <summary>
    /// Replaces each placeholder <c>[@Name@]</c> or <c>[@Path.To.Name@]</c> by the value of that public property
    /// (path) of the data object, formatted with the current culture; a null value gives an empty text.
    /// A placeholder whose property the object does not have stays as it is, so a later object can fill it.
    /// Markers starting with '#' (e.g. <c>[@#Include Footer@]</c>, expanded by MessageTemplate) are left alone.
    /// </summary>
    public class TemplateService : ITemplateService
    {
        private static readonly Regex _placeholder = new Regex(@"\[@\s*(?<path>[A-Za-z_]\w*(?:\.[A-Za-z_]\w*)*)\s*@\]", RegexOptions.Compiled);

        public string Apply(string template, object data)
        {
            if (string.IsNullOrEmpty(template) || data == null) return template;
            return _placeholder.Replace(template, m =>
            {
                return TryGetValue(data, m.Groups["path"].Value, out object value)
                    ? Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty
                    : m.Value;
            });
        }

        /// <summary>Follows the dotted path through public instance properties; false when a name on the path is not a property.</summary>
        private static bool TryGetValue(object data, string path, out object value)
        {
            value = data;
            foreach (string name in path.Split('.'))
            {
                if (value == null) return true;
                PropertyInfo property = FindProperty(value.GetType(), name);
                if (property == null) return false;
                value = property.GetValue(value);
            }
            return true;
        }

        /// <summary>The readable, non-indexed public property of that name: an exact match first, else one differing only in case.</summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            PropertyInfo caseInsensitive = null;
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0) continue;
                if (property.Name == name) return property;
                if (caseInsensitive == null && string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase)) caseInsensitive = property;
            }
            return caseInsensitive;
        }
    }
}
