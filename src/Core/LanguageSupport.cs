using System;
using System.Threading;
using System.Threading.Tasks;
using AvalancheX.Components;

namespace VELVITO.Library.Core
{
    public static class LanguageSupport
    {
        /// <summary>Returns language code (two letter ISO name, upper case) of the last set GUI language</summary>
        public static string GetLanguageCode()
        {
            // ToUpper uses the current culture, so "en" becomes "EN".
            return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();
        }

        /// <summary>Returns language ID of the last set GUI language</summary>
        public static int GetIDLanguage()
        {
            return GetIDLanguage(GetLanguageCode());
        }

        /// <summary>
        /// Looks up the "Code" column of the LanguageX list. Returns int.MinValue when no entry
        /// matches, so callers must check for that value rather than for zero.
        /// </summary>
        public static int GetIDLanguage(string languageCode)
        {
            return ToolSupport.GetDial("LanguageX").GetEntry("Code", languageCode)?.ID ?? int.MinValue;
        }

        /// <summary>Asynchronously returns language ID of the last set GUI language</summary>
        public static Task<int> GetIDLanguageAsync()
        {
            return GetIDLanguageAsync(GetLanguageCode());
        }

        /// <summary>Asynchronously returns language ID of the given language code</summary>
        public static async Task<int> GetIDLanguageAsync(string languageCode)
        {
            // Same lookup as the synchronous overload, also giving int.MinValue when no entry
            // matches.
            return (await ToolSupport.GetDialAsync("LanguageX")).GetEntry("Code", languageCode)?.ID ?? int.MinValue;
        }
    }
}
