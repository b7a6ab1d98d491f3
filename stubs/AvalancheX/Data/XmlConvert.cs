// Stand-in for the AvalancheX framework (not available): XML-safe text, written from the callers in src/
// (see ../shared/reference/avalanchex-api.md §4.5; only ToXmlCharsString is used).
using System.Text;

namespace AvalancheX.Data
{
    public static class XmlConvert
    {
        /// <summary>The text without the characters XML cannot hold; null or empty gives null.</summary>
        public static string ToXmlCharsString(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            var result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (char.IsHighSurrogate(c) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    result.Append(c).Append(value[++i]);
                }
                else if (System.Xml.XmlConvert.IsXmlChar(c))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
