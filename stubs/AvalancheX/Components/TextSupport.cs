// Stand-in for the AvalancheX framework (not available): text helpers,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.9).
using System.Globalization;
using System.Text;

namespace AvalancheX.Components
{
    public static class TextSupport
    {
        /// <summary>The text without accents ("Škoda" -> "Skoda"); null stays null.</summary>
        public static string RemoveDiacritics(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            string decomposed = s.Normalize(NormalizationForm.FormD);
            var result = new StringBuilder(decomposed.Length);
            foreach (char c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) result.Append(c);
            }
            return result.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>The text with non-breaking spaces (also the narrow one that number formatting uses) turned into plain spaces; null stays null.</summary>
        public static string ReplaceNonBreakingSpace(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Replace('\u00A0', ' ').Replace('\u202F', ' ');
        }
    }
}
