/*
 * Turns the engine's system language into the Accept-Language value for requests by a lookup in a
 * fixed table, with an empty string for any language the table lacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.PCubed.AppIntegration
{
    /// <summary>
    /// Accept-Language values for the engine's system languages; empty (no header) for the others.
    /// </summary>
    public static class SystemLanguageHeaderMappings
    {
        /// <summary>
        /// Chinese and ChineseSimplified both give "zh-CN"; Portuguese gives "pt-BR" and Norwegian
        /// "nb-NO". Each key may appear only once, as the collection initialiser throws on a
        /// duplicate key.
        /// </summary>
        private static readonly Dictionary<SystemLanguage, string> s_headers = new Dictionary<SystemLanguage, string>
        {
            { SystemLanguage.English, "en-US" }, { SystemLanguage.French, "fr-FR" }, { SystemLanguage.German, "de-DE" }, { SystemLanguage.Spanish, "es-ES" },
            { SystemLanguage.Italian, "it-IT" }, { SystemLanguage.Portuguese, "pt-BR" }, { SystemLanguage.Dutch, "nl-NL" }, { SystemLanguage.Russian, "ru-RU" },
            { SystemLanguage.Japanese, "ja-JP" }, { SystemLanguage.Korean, "ko-KR" }, { SystemLanguage.Chinese, "zh-CN" }, { SystemLanguage.ChineseSimplified, "zh-CN" },
            { SystemLanguage.ChineseTraditional, "zh-TW" }, { SystemLanguage.Swedish, "sv-SE" }, { SystemLanguage.Danish, "da-DK" }, { SystemLanguage.Norwegian, "nb-NO" },
            { SystemLanguage.Finnish, "fi-FI" }, { SystemLanguage.Polish, "pl-PL" }, { SystemLanguage.Turkish, "tr-TR" },
        };

        public static string GetHeaderStringFromSystemLanguage(SystemLanguage language)
        {
            string header;
            // A language not in the table, such as SystemLanguage.Greek, gives string.Empty, never
            // null.
            return s_headers.TryGetValue(language, out header) ? header : string.Empty;
        }
    }
}
