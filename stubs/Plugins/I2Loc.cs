// Stand-in for I2 Localization (I2.Loc.LocalizationManager): a term table per language and the
// current language. The game's language source is not here, so the host fills the table.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly Dictionary<string, Dictionary<string, string>> s_Terms = new Dictionary<string, Dictionary<string, string>>();

        static LocalizationManager() { Host.s_ResetHooks.Add(() => { s_Terms.Clear(); CurrentLanguageCode = "en"; }); }

        public static string CurrentLanguageCode { get; set; } = "en";

        public static void InitializeIfNeeded() { }

        /// <summary>Adds a term's translation for a language, as a language source holds it.</summary>
        public static void AddTerm(string languageCode, string term, string translation)
        {
            if (!s_Terms.TryGetValue(languageCode, out var terms)) s_Terms[languageCode] = terms = new Dictionary<string, string>();
            terms[term] = translation;
        }

        /// <summary>The term's translation in the current language; null when there is none.</summary>
        public static string GetTermTranslation(string Term)
        {
            return Term != null && s_Terms.TryGetValue(CurrentLanguageCode, out var terms) && terms.TryGetValue(Term, out string t) ? t : null;
        }
    }
}
