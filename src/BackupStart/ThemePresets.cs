/*
 * Preset record pairing an id, a display name, a built-in flag and a palette. ToString returns the
 * name, or empty when it is null.
 */
using System;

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
