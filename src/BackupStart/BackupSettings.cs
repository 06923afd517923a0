/*
 * Holds the app settings as public fields with defaults and persists them as key=value lines in a
 * settings file inside one directory. Load starts from the defaults and overwrites only the keys
 * it recognises and can parse. Lines without '=', unknown keys and read errors are ignored. Save
 * writes every field plus the theme entries named in ThemePalette.Keys, replacing the file through
 * a temporary copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BackupStart
{
    internal sealed class BackupSettings
    {
        private readonly string _directory;
        public string SettingsPath { get { return Path.Combine(_directory, "BackupStart.settings.ini"); } }
        public string ThemePresetsPath { get { return Path.Combine(_directory, "BackupStart.theme-presets.json"); } }
        public string SourceFolder = "";
        public string DestinationFolder = "";
        public bool RunAtStartup;
        public int RetentionCount = 10;
        public string Language = "de";
        public bool ShowStartupInfo = true;
        /// <summary>
        /// Each new instance gets a random id. If the file lacks a valid BackupSetId, the loaded
        /// settings keep this fresh id, and the next Save persists it.
        /// </summary>
        public string BackupSetId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Keys ignore case, so "Theme_Accent" and "Theme_accent" lines write to the same entry.
        /// </summary>
        public Dictionary<string, string> ThemeValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The directory is resolved to a full path once, against the current directory at
        /// construction time.
        /// </summary>
        private BackupSettings(string directory) { _directory = Path.GetFullPath(directory); }

        public static BackupSettings Load(string directory)
        {
            var s = new BackupSettings(directory);
            try
            {
                // A missing file yields the defaults unchanged.
                if (!File.Exists(s.SettingsPath)) return s;
                foreach (string raw in File.ReadAllLines(s.SettingsPath, Encoding.UTF8))
                {
                    // The line is split at the first '=', so values may themselves contain '='.
                    // Key matching is case-sensitive except for the "Theme_" prefix, and a later
                    // duplicate key overrides an earlier one.
                    int pos = raw.IndexOf('=');
                    if (pos < 0) continue;
                    string key = raw.Substring(0, pos).Trim(), value = raw.Substring(pos + 1).Trim();
                    // Retention is clamped to 1..10 (25 becomes 10, 0 becomes 1), and a
                    // non-numeric value keeps the current count. Startup is true only for "1",
                    // ShowStartupInfo is false only for "0", and any language other than "en"
                    // becomes "de".
                    if (key == "Source") s.SourceFolder = value;
                    else if (key == "Destination") s.DestinationFolder = value;
                    else if (key == "Startup") s.RunAtStartup = value == "1";
                    else if (key == "Retention") { int count; if (int.TryParse(value, out count)) s.RetentionCount = Math.Max(1, Math.Min(10, count)); }
                    else if (key == "Language") s.Language = string.Equals(value, "en", StringComparison.OrdinalIgnoreCase) ? "en" : "de";
                    else if (key == "ShowStartupInfo") s.ShowStartupInfo = value != "0";
                    else if (key == "BackupSetId" && IsValidSetId(value)) s.BackupSetId = value.ToLowerInvariant();
                    else if (key.StartsWith("Theme_", StringComparison.OrdinalIgnoreCase)) s.ThemeValues[key.Substring(6)] = value;
                }
            }
            catch { }
            // If reading throws, the catch still returns the instance with the defaults.
            return s;
        }

        public void Save()
        {
            // Language is written as "en" or "de" only, and null folders are written as empty
            // values.
            var lines = new List<string> {
                "Source=" + (SourceFolder ?? ""), "Destination=" + (DestinationFolder ?? ""), "Startup=" + (RunAtStartup ? "1" : "0"),
                "Retention=" + RetentionCount.ToString(System.Globalization.CultureInfo.InvariantCulture), "Language=" + (Language == "en" ? "en" : "de"),
                "ShowStartupInfo=" + (ShowStartupInfo ? "1" : "0"), "BackupSetId=" + BackupSetId };
            string value;
            // Only keys listed in ThemePalette.Keys are written, in that order, so extra Theme_
            // entries read from the file are dropped on the next save.
            foreach (var key in ThemePalette.Keys) if (ThemeValues.TryGetValue(key, out value)) lines.Add("Theme_" + key + "=" + value);
            AtomicWrite(SettingsPath, string.Join("\r\n", lines.ToArray()) + "\r\n");
        }
        private static bool IsValidSetId(string value) { return Regex.IsMatch(value ?? "", @"^[a-fA-F0-9]{32}$", RegexOptions.CultureInvariant); }
        /// <summary>
        /// Writes the content to "&lt;path&gt;.tmp" first. If the target exists, File.Replace swaps
        /// the new content in and the ".bak" copy it makes is deleted afterwards. Otherwise the
        /// temp file is moved into place. The outer finally removes a leftover temp file if any
        /// step fails.
        /// </summary>
        private static void AtomicWrite(string path, string content)
        {
            string tempPath = path + ".tmp";
            try
            {
                File.WriteAllText(tempPath, content, new UTF8Encoding(false));
                if (File.Exists(path))
                {
                    string backupPath = path + ".bak";
                    try { File.Replace(tempPath, path, backupPath, true); }
                    finally { if (File.Exists(backupPath)) File.Delete(backupPath); }
                }
                else File.Move(tempPath, path);
            }
            finally { if (File.Exists(tempPath)) { try { File.Delete(tempPath); } catch { } } }
        }
    }
}
