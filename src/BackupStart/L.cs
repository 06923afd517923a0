/*
 * Process-wide language switch that holds "de" or "en". T returns the German or English text for
 * the current setting, and German is the default.
 */
using System;

namespace BackupStart
{
    internal static class L
    {
        private static string _language = "de";

        public static string Language { get { return _language; } }
        public static bool IsEnglish { get { return _language == "en"; } }

        public static void SetLanguage(string value)
        {
            _language = string.Equals(value, "en", StringComparison.OrdinalIgnoreCase) ? "en" : "de";
        }

        public static string T(string german, string english)
        {
            return IsEnglish ? english : german;
        }
    }
}
