/*
 * Checks ThemePalette contrast correction and the ThemePresetStore life cycle: create, update,
 * rename, export, delete and import, plus the operations the store must refuse. NewStore opens a
 * new store on the same file each time, so reading through it shows what was actually persisted
 * rather than what is held in memory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace BackupStart
{
    public sealed class ThemeTests
    {
        private static string NewPresetFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BackupStartTest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "BackupStart.theme-presets.json");
        }

        private static ThemePresetStore NewStore(string path)
        {
            // Load(null) fills the store from the file at the given path, which does not exist yet
            // on first use.
            ThemePresetStore store = new ThemePresetStore(path);
            store.Load(null);
            return store;
        }

        [Fact]
        public void ContrastCorrectionReachesTheMinimumForEveryPair()
        {
            ThemePalette palette = ThemePalette.Defaults();
            // Every colour is set to the same grey, so no pair starts out with enough contrast and
            // correction is forced.
            foreach (string key in ThemePalette.Keys) palette.Set(key, Color.FromArgb(90, 90, 90));
            List<string> corrected;
            palette.EnsureAccessible(out corrected);

            Assert.NotEmpty(corrected);
            // Text, muted and error colours are checked on all four surfaces, accent on background
            // and header, and button text on accent, each against a minimum ratio of 4.5.
            Color[] surfaces = { palette.Background, palette.Header, palette.Panel, palette.SecondarySurface };
            foreach (Color surface in surfaces)
            {
                Assert.True(ThemePalette.Contrast(palette.Text, surface) >= 4.5);
                Assert.True(ThemePalette.Contrast(palette.Muted, surface) >= 4.5);
                Assert.True(ThemePalette.Contrast(palette.Error, surface) >= 4.5);
            }
            Assert.True(ThemePalette.Contrast(palette.Accent, palette.Background) >= 4.5);
            Assert.True(ThemePalette.Contrast(palette.Accent, palette.Header) >= 4.5);
            Assert.True(ThemePalette.Contrast(palette.ButtonText, palette.Accent) >= 4.5);
        }

        [Fact]
        public void PresetIsSavedUpdatedRenamedExportedDeletedAndImportedAgain()
        {
            string path = NewPresetFile();
            ThemePresetStore store = NewStore(path);
            ThemePalette orange = ThemePalette.Defaults();
            orange.Accent = Color.FromArgb(255, 128, 64);
            ThemePreset preset = store.Create("Orange", orange);

            // Changing the palette after Create only reaches the preset through Update. 150 is
            // 0x96, so the error colour is expected to read #FF9696 after reloading.
            orange.Error = Color.FromArgb(255, 150, 150);
            store.Update(preset.Id, orange);
            store.Rename(preset.Id, "Sunset");
            // A new store reading the file shows that both the update and the rename were saved.
            ThemePreset reloaded = NewStore(path).Find(preset.Id);
            Assert.Equal("Sunset", reloaded.Name);
            Assert.Equal("#FF9696", reloaded.Palette.ToValues()["error"]);

            string exported = Path.Combine(Path.GetDirectoryName(path), "Sunset.json");
            store.Export(preset.Id, exported);
            store.Delete(preset.Id);
            Assert.Null(NewStore(path).Find(preset.Id));

            // The store no longer holds the preset, so importing the exported file must restore
            // its name and colours as a preset that is not built in.
            ThemePreset imported = store.Import(exported);
            Assert.Equal("Sunset", imported.Name);
            Assert.Equal(reloaded.Palette.ToValues(), imported.Palette.ToValues());
            Assert.Contains(NewStore(path).All(), p => p.Name == "Sunset" && !p.IsBuiltIn);
        }

        [Fact]
        public void PresetStoreRefusesWhatItMustNotDo()
        {
            string path = NewPresetFile();
            ThemePresetStore store = NewStore(path);
            store.Create("Mine", ThemePalette.Defaults());

            // A name that differs from Mine only in letter case is refused, as are dark and a name
            // made only of spaces.
            Assert.Throws<ThemePresetException>(delegate { store.Create("mine", ThemePalette.Defaults()); });
            Assert.Throws<ThemePresetException>(delegate { store.Create("dark", ThemePalette.Defaults()); });
            Assert.Throws<ThemePresetException>(delegate { store.Create("   ", ThemePalette.Defaults()); });
            // The standard preset cannot be updated, and the built-in dark and light presets
            // cannot be renamed or deleted.
            Assert.Throws<ThemePresetException>(delegate { store.Update(ThemePresetStore.StandardId, ThemePalette.Defaults()); });
            Assert.Throws<ThemePresetException>(delegate { store.Rename("builtin-dark", "Other"); });
            Assert.Throws<ThemePresetException>(delegate { store.Delete("builtin-light"); });

            // The store's own preset file is refused as an import source, and so is a file that is
            // not JSON.
            Assert.Throws<ThemePresetException>(delegate { store.Import(path); });
            string notJson = Path.Combine(Path.GetDirectoryName(path), "note.json");
            File.WriteAllText(notJson, "not a preset");
            Assert.Throws<ThemePresetException>(delegate { store.Import(notJson); });
            // After all these refusals the saved file still holds only Mine among the presets that
            // are not built in.
            Assert.Equal(new[] { "Mine" }, NewStore(path).All().Where(p => !p.IsBuiltIn).Select(p => p.Name).ToArray());
        }
    }
}
