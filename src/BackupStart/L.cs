using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Windows.Forms;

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
