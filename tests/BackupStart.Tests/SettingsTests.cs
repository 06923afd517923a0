/*
 * Checks that BackupSettings survives a Save and Load round trip, and how Load repairs bad values
 * from a hand-written settings file. Every test uses its own fresh temporary folder.
 */
using System;
using System.IO;
using Xunit;

namespace BackupStart
{
    public sealed class SettingsTests
    {
        private static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "BackupStartTest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void SavedSettingsAreReadBack()
        {
            string folder = NewFolder();
            BackupSettings settings = BackupSettings.Load(folder);
            // These paths need not exist: saving and loading only stores the strings.
            settings.SourceFolder = "/data/source"; settings.DestinationFolder = "/data/backup";
            settings.RetentionCount = 3; settings.RunAtStartup = true; settings.Language = "en"; settings.ShowStartupInfo = false;
            // The theme starts from the default values with a single key overridden, so the
            // comparison shows that the override comes back.
            settings.ThemeValues = ThemePalette.Defaults().ToValues();
            settings.ThemeValues["accent"] = "#FF8040";
            settings.Save();

            BackupSettings loaded = BackupSettings.Load(folder);
            Assert.Equal("/data/source", loaded.SourceFolder);
            Assert.Equal("/data/backup", loaded.DestinationFolder);
            Assert.Equal(3, loaded.RetentionCount);
            Assert.True(loaded.RunAtStartup);
            Assert.Equal("en", loaded.Language);
            Assert.False(loaded.ShowStartupInfo);
            // A fresh folder has no id, so Load must have generated one, and Save must have
            // persisted it unchanged.
            Assert.Equal(settings.BackupSetId, loaded.BackupSetId);
            Assert.Equal("#FF8040", ThemePalette.FromValues(loaded.ThemeValues).ToValues()["accent"]);
        }

        [Theory]
        [InlineData("42", 10)]
        [InlineData("0", 1)]
        [InlineData("three", 10)]
        public void LoadAppliesItsRules(string retention, int expected)
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "BackupStart.settings.ini"),
                "Retention=" + retention + "\r\nLanguage=EN\r\nBackupSetId=not-an-id\r\nTheme_accent=#12\r\n");
            BackupSettings loaded = BackupSettings.Load(folder);
            // 42 and a non-number both come back as 10, while 0 comes back as 1.
            Assert.Equal(expected, loaded.RetentionCount);
            Assert.Equal("en", loaded.Language);
            // The invalid id is replaced by 32 lower-case hex characters.
            Assert.Matches("^[0-9a-f]{32}$", loaded.BackupSetId);
            // The unusable colour #12 leads to the same accent as a palette built from no values
            // at all.
            Assert.Equal(ThemePalette.FromValues(null).Accent, ThemePalette.FromValues(loaded.ThemeValues).Accent);
        }
    }
}
