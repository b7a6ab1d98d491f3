// Stand-in for the AvalancheX framework (not available): string helpers,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10).
using System.Text;

namespace AvalancheX.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The text without any white-space character; null stays null.</summary>
        public static string RemoveWhitespace(this string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var result = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (!char.IsWhiteSpace(c)) result.Append(c);
            }
            return result.ToString();
        }
    }
}
