using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace BackupStart
{
    internal sealed class ThemePresetException : Exception { public ThemePresetException(string message) : base(message) { } }

    internal sealed class ThemePreset
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsBuiltIn { get; set; }
        public ThemePalette Palette { get; set; }
        public override string ToString() { return Name ?? string.Empty; }
    }
}
