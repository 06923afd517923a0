/*
 * Modal settings dialog that edits a private copy of the theme palette, manages saved theme
 * presets through ThemePresetStore, and shows an info page with a startup-info checkbox. Every
 * color change goes through EnsureAccessible, which can adjust colors to keep the minimum
 * contrast, and then through RefreshColors, which redraws the buttons and both previews. Two flags
 * track state: _themeDirty records that the theme changed, and _presetDirty records that the
 * colors no longer match the preset in _selectedPresetId. APPLY runs the contrast check once more,
 * saves the active preset id, and closes with OK. The caller then reads SelectedTheme, Changed and
 * ShowStartupInfo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace BackupStart {
    internal sealed class ThemeSettingsForm : Form {
        /// <summary>
        /// The preset store is read from settings.ThemePresetsPath and is used for every preset
        /// operation and for saving the active preset.
        /// </summary>
        private readonly BackupSettings _settings; private readonly ThemePresetStore _presetStore;
        private Panel _preview;
        private Panel _presetPreview; private Label _colorInfo; private Label _presetInfo;
        private ComboBox _presetCombo; private Button _presetUpdate; private Button _presetRename; private Button _presetDelete; private Button _presetExport;
        private CheckBox _showStartupInfo;
        /// <summary>
        /// _selectedPresetId is the preset the current colors came from; null means no preset.
        /// _presetDirty says the colors differ from it, and _themeDirty feeds Changed.
        /// </summary>
        private string _selectedPresetId; private bool _presetDirty; private bool _themeDirty;
        public ThemePalette SelectedTheme { get; private set; }
        public bool Changed { get { return _themeDirty; } }
        /// <summary>
        /// Reads the checkbox created in BuildInfo, so it is valid only after the constructor has
        /// run.
        /// </summary>
        public bool ShowStartupInfo { get { return _showStartupInfo.Checked; } }

        public ThemeSettingsForm(BackupSettings settings, ThemePalette current) {
            // Cloning keeps edits away from the caller's palette until the caller reads
            // SelectedTheme.
            _settings = settings; SelectedTheme = current.Clone();
            _presetStore = new ThemePresetStore(settings.ThemePresetsPath);
            // The store is loaded before ActivePresetId is read on the next line.
            _presetStore.Load(settings.ThemeValues);
            _selectedPresetId = _presetStore.ActivePresetId;
            Text = L.T("Einstellungen – BackupStart (by Allador)", "Settings – BackupStart (by Allador)");
            // Setting minimum and maximum to the size that follows from ClientSize fixes the
            // window size.
            ClientSize = new Size(760, 650); MinimumSize = MaximumSize = Size;
            MaximizeBox = MinimizeBox = false; ShowInTaskbar = false;
            Theme.Apply(this);
            Controls.Add(new Label { Text = "BackupStart (by Allador)", ForeColor = Theme.Accent, Font = new Font("Segoe UI Semibold", 16), AutoSize = true, Location = new Point(22, 17) });
            var tabs = new TabControl { Location = new Point(20, 58), Size = new Size(720, 510) };
            var colors = Page(L.T("Farben & Kontrast", "Colors & contrast")); var presets = Page(L.T("Theme-Presets", "Theme presets")); var info = Page("Info");
            // BuildColors runs before BuildPresets, so its RefreshColors call meets null preset
            // controls, which BuildPresetPreview and UpdatePresetButtons skip over.
            BuildColors(colors); BuildPresets(presets); BuildInfo(info);
            tabs.TabPages.Add(colors); tabs.TabPages.Add(presets); tabs.TabPages.Add(info); Controls.Add(tabs);
            var apply = Theme.Button(L.T("ÜBERNEHMEN", "APPLY"), 135, true); apply.Location = new Point(605, 582);
            apply.Click += delegate { ApplyAndClose(); }; Controls.Add(apply); AcceptButton = apply;
            CancelButton = new Button { DialogResult = DialogResult.Cancel };
        }
        private static TabPage Page(string text) { return new TabPage(text) { BackColor = Theme.Background, ForeColor = Theme.Text }; }
        /// <summary>
        /// Maps each palette key, case-insensitively, to its color button so RefreshColors can
        /// repaint all of them.
        /// </summary>
        private readonly Dictionary<string, Button> _colorButtons = new Dictionary<string, Button>(StringComparer.OrdinalIgnoreCase);
        private void BuildColors(TabPage tab) {
            // One row per palette key, 43 px apart; each button's Tag carries the key for
            // ChooseColor.
            for (int i = 0; i < ThemePalette.Keys.Length; i++) {
                string key = ThemePalette.Keys[i];
                tab.Controls.Add(new Label { Text = ThemePalette.DisplayName(i), ForeColor = Theme.Text, AutoSize = true, Location = new Point(22, 23 + i * 43) });
                Button b = Theme.Button(L.T("AUSWÄHLEN", "SELECT"), 115, false); b.Location = new Point(187, 17 + i * 43);
                b.Tag = key; b.Click += ChooseColor; _colorButtons[key] = b; tab.Controls.Add(b);
            }
            _preview = new Panel { Location = new Point(330, 18), Size = new Size(350, 300), BorderStyle = BorderStyle.FixedSingle };
            tab.Controls.Add(_preview);
            tab.Controls.Add(new Label {
                Text = L.T("Die Vorschau verwendet bereits automatisch korrigierte Farben.\r\nMindestkontrast für normale Schrift: 4,5:1.",
                    "The preview already uses automatically corrected colors.\r\nMinimum contrast for normal text: 4.5:1."),
                ForeColor = Theme.Muted, Location = new Point(330, 330), Size = new Size(350, 55)
            });
            Button def = Theme.Button(L.T("STANDARDFARBEN", "DEFAULT COLORS"), 160, false); def.Location = new Point(330, 395);
            // The message is set after ApplyPreset, which writes only _presetInfo and leaves
            // _colorInfo alone.
            def.Click += delegate {
                ApplyPreset(ThemePresetStore.StandardId);
                _colorInfo.Text = L.T("Standardfarben wiederhergestellt.", "Default colors restored.");
            };
            tab.Controls.Add(def);
            _colorInfo = new Label { Text = L.T("Alle Farbpaarungen erfüllen den Mindestkontrast.", "All color pairs meet the minimum contrast."), ForeColor = Theme.Accent, Location = new Point(330, 438), Size = new Size(350, 40) };
            tab.Controls.Add(_colorInfo); RefreshColors();
        }
        /// <summary>
        /// Closing the dialog without OK changes nothing. After a pick, EnsureAccessible may
        /// correct this color or others and lists the corrected ones in changed, which is shown to
        /// the user.
        /// </summary>
        private void ChooseColor(object sender, EventArgs e) {
            Button b = sender as Button; string key = b == null ? null : b.Tag as string; if (key == null) return;
            using (ColorDialog d = new ColorDialog { Color = SelectedTheme.Get(key), FullOpen = true, AnyColor = true }) {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                SelectedTheme.Set(key, d.Color);
            }
            List<string> changed; SelectedTheme.EnsureAccessible(out changed);
            // Any pick marks the colors as no longer matching the selected preset, even if the
            // chosen color is the same as before.
            _themeDirty = true; _presetDirty = true;
            _colorInfo.Text = changed.Count == 0 ? L.T("Farbe übernommen – alle Kontraste sind gültig.", "Color applied – all contrast ratios are valid.") : L.T("Automatisch korrigiert: ", "Automatically corrected: ") + string.Join(", ", changed.ToArray());
            RefreshColors(); UpdatePresetButtons();
        }
        /// <summary>
        /// Each button shows its current color, with BestText choosing a readable text color on top
        /// of it; both previews are then rebuilt from SelectedTheme.
        /// </summary>
        private void RefreshColors() {
            foreach (KeyValuePair<string,Button> pair in _colorButtons) {
                pair.Value.BackColor = SelectedTheme.Get(pair.Key);
                pair.Value.ForeColor = ThemePalette.BestText(pair.Value.BackColor);
                pair.Value.Text = L.T("AUSWÄHLEN", "SELECT");
            }
            BuildPreview(_preview, SelectedTheme); BuildPresetPreview();
        }
        /// <summary>
        /// Builds a small mock of the main window in the given palette. The panel is at least 280
        /// px wide, or the host width minus 32; with a 350 px host it is 318 px wide and the start
        /// button sits at x = 160.
        /// </summary>
        private static void BuildPreview(Panel host, ThemePalette palette) {
            if (host == null) return;
            host.SuspendLayout(); host.Controls.Clear(); host.BackColor = palette.Background;
            Panel header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = palette.Header };
            header.Controls.Add(new Label { Text = "BackupStart (by Allador)", ForeColor = palette.Accent, Font = new Font("Segoe UI Semibold", 12), AutoSize = true, Location = new Point(14, 11) });
            header.Controls.Add(new Label { Text = L.T("Vorschau", "Preview"), ForeColor = palette.Text, AutoSize = true, Location = new Point(15, 38) });
            Panel panel = new Panel { Location = new Point(15, 86), Size = new Size(Math.Max(280, host.Width - 32), 128), BackColor = palette.Panel };
            panel.Controls.Add(new Label { Text = L.T("Backup-Einstellungen", "Backup settings"), ForeColor = palette.Text, Font = new Font("Segoe UI Semibold", 10), AutoSize = true, Location = new Point(14, 13) });
            panel.Controls.Add(new Label { Text = L.T("Aufzubewahrende Versionen", "Versions to retain"), ForeColor = palette.Muted, AutoSize = true, Location = new Point(14, 44) });
            Button start = new Button { Text = L.T("BACKUP STARTEN", "START BACKUP"), BackColor = palette.Accent, ForeColor = palette.ButtonText, FlatStyle = FlatStyle.Flat, Location = new Point(Math.Max(130, panel.Width - 158), 78), Size = new Size(140, 34) };
            start.FlatAppearance.BorderSize = 0; panel.Controls.Add(start);
            host.Controls.Add(panel);
            host.Controls.Add(new Label { Text = L.T("Beispiel für eine Fehlermeldung", "Example error message"), ForeColor = palette.Error, AutoSize = true, Location = new Point(16, 239) });
            host.Controls.Add(header);
            host.ResumeLayout();
        }

        private void BuildPresets(TabPage tab) {
            tab.Controls.Add(new Label { Text = L.T("Gespeichertes Theme-Preset", "Saved theme preset"), ForeColor = Theme.Muted, AutoSize = true, Location = new Point(24, 24) });
            _presetCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(24, 48), Size = new Size(430, 28), BackColor = Theme.Secondary, ForeColor = Theme.Text, Font = new Font("Segoe UI", 10) };
            // Changing the selection only updates the buttons and the info text; colors change
            // only through LOAD PRESET.
            _presetCombo.SelectedIndexChanged += delegate { UpdatePresetButtons(); };
            tab.Controls.Add(_presetCombo);
            Button load = Theme.Button(L.T("PRESET LADEN", "LOAD PRESET"), 145, true); load.Location = new Point(470, 45);
            load.Click += delegate { ThemePreset p = SelectedPreset(); if (p != null) ApplyPreset(p.Id); };
            tab.Controls.Add(load);

            Button save = Theme.Button(L.T("ALS NEUES SPEICHERN", "SAVE AS NEW"), 165, false); save.Location = new Point(24, 102);
            save.Click += delegate { SaveAsNew(); }; tab.Controls.Add(save);
            _presetUpdate = Theme.Button(L.T("PRESET AKTUALISIEREN", "UPDATE PRESET"), 175, false); _presetUpdate.Location = new Point(199, 102);
            _presetUpdate.Click += delegate { UpdatePreset(); }; tab.Controls.Add(_presetUpdate);
            _presetRename = Theme.Button(L.T("UMBENENNEN", "RENAME"), 130, false); _presetRename.Location = new Point(384, 102);
            _presetRename.Click += delegate { RenamePreset(); }; tab.Controls.Add(_presetRename);
            _presetDelete = Theme.Button(L.T("LÖSCHEN", "DELETE"), 115, false); _presetDelete.Location = new Point(524, 102);
            _presetDelete.Click += delegate { DeletePreset(); }; tab.Controls.Add(_presetDelete);
            Button import = Theme.Button(L.T("PRESET IMPORTIEREN", "IMPORT PRESET"), 165, false); import.Location = new Point(24, 151);
            import.Click += delegate { ImportPreset(); }; tab.Controls.Add(import);
            _presetExport = Theme.Button(L.T("PRESET EXPORTIEREN", "EXPORT PRESET"), 165, false); _presetExport.Location = new Point(199, 151);
            _presetExport.Click += delegate { ExportPreset(); }; tab.Controls.Add(_presetExport);
            _presetInfo = new Label { ForeColor = Theme.Muted, Location = new Point(24, 205), Size = new Size(615, 45) }; tab.Controls.Add(_presetInfo);
            _presetPreview = new Panel { Location = new Point(24, 265), Size = new Size(615, 145), BackColor = Theme.Panel, BorderStyle = BorderStyle.FixedSingle }; tab.Controls.Add(_presetPreview);
            tab.Controls.Add(new Label { Text = L.T("Eingebaute Presets sind geschützt. Eigene Presets können bearbeitet und als portable JSON-Datei ausgetauscht werden.", "Built-in presets are protected. Custom presets can be edited and exchanged as portable JSON files."), ForeColor = Theme.Muted, Location = new Point(24, 425), Size = new Size(630, 42) });
            RefreshPresetList(_selectedPresetId);
            // While a load warning exists, UpdatePresetButtons leaves _presetInfo alone, so the
            // warning stays visible.
            if (!string.IsNullOrWhiteSpace(_presetStore.LoadWarning)) _presetInfo.Text = _presetStore.LoadWarning;
        }
        private ThemePreset SelectedPreset() { return _presetCombo == null ? null : _presetCombo.SelectedItem as ThemePreset; }
        /// <summary>
        /// Rebuilds the list from the store and selects the preset whose id matches, ignoring case.
        /// A null or unknown id leaves nothing selected, which the info text reports as a custom
        /// theme without a preset.
        /// </summary>
        private void RefreshPresetList(string id) {
            List<ThemePreset> presets = _presetStore.All(); _presetCombo.BeginUpdate(); _presetCombo.Items.Clear();
            foreach (ThemePreset p in presets) _presetCombo.Items.Add(p);
            _presetCombo.EndUpdate(); _presetCombo.SelectedItem = presets.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
            UpdatePresetButtons(); BuildPresetPreview();
        }
        /// <summary>
        /// Update, rename and delete are enabled only for custom presets; export works for any
        /// selected preset. The info text checks, in order: load warning, dirty colors, no
        /// selection, built-in preset, custom preset.
        /// </summary>
        private void UpdatePresetButtons() {
            ThemePreset p = SelectedPreset(); bool custom = p != null && !p.IsBuiltIn;
            if (_presetUpdate != null) _presetUpdate.Enabled = custom;
            if (_presetRename != null) _presetRename.Enabled = custom;
            if (_presetDelete != null) _presetDelete.Enabled = custom;
            if (_presetExport != null) _presetExport.Enabled = p != null;
            if (_presetInfo != null && string.IsNullOrWhiteSpace(_presetStore.LoadWarning)) _presetInfo.Text = _presetDirty ? L.T("Farben geändert – noch nicht in einem Preset gespeichert.", "Colors changed – not yet saved in a preset.") : p == null ? L.T("Benutzerdefiniertes Theme ohne Preset.", "Custom theme without a preset.") : p.IsBuiltIn ? L.T("Eingebautes, schreibgeschütztes Preset.", "Built-in, read-only preset.") : L.T("Eigenes Preset – Änderungen können gespeichert werden.", "Custom preset – changes can be saved.");
        }
        /// <summary>
        /// Draws one swatch and label per palette key in a grid of 5 columns spaced 117 px apart,
        /// with rows 58 px apart. For example, i = 7 falls in column 2 of row 1, at (248, 74).
        /// </summary>
        private void BuildPresetPreview()
        {
            if (_presetPreview == null) return;
            _presetPreview.SuspendLayout(); _presetPreview.Controls.Clear(); _presetPreview.BackColor = SelectedTheme.Background;
            for (int i = 0; i < ThemePalette.Keys.Length; i++)
            {
                string key = ThemePalette.Keys[i];
                Panel swatch = new Panel
                {
                    BackColor = SelectedTheme.Get(key),
                    Location = new Point(14 + (i % 5) * 117, 16 + (i / 5) * 58), Size = new Size(105, 25),
                    BorderStyle = BorderStyle.FixedSingle
                };
                Label label = new Label { Text = ThemePalette.DisplayName(i), ForeColor = SelectedTheme.Text, AutoEllipsis = true, Location = new Point(swatch.Left, swatch.Bottom + 2), Size = new Size(108, 20), Font = new Font("Segoe UI", 7.5f) };
                _presetPreview.Controls.Add(swatch); _presetPreview.Controls.Add(label);
            }
            _presetPreview.ResumeLayout();
        }
        /// <summary>
        /// An unknown id is ignored. The preset's palette is cloned so later edits never change the
        /// stored preset, and loading always counts as a theme change.
        /// </summary>
        private void ApplyPreset(string id) {
            ThemePreset preset = _presetStore.Find(id); if (preset == null) return;
            SelectedTheme = preset.Palette.Clone(); _selectedPresetId = preset.Id; _presetDirty = false; _themeDirty = true;
            RefreshColors(); RefreshPresetList(preset.Id);
            if (_presetInfo != null) _presetInfo.Text = L.T("Preset geladen. Mit ÜBERNEHMEN anwenden.", "Preset loaded. Select APPLY to use it.");
        }
        private void SaveAsNew() {
            using (PresetNameDialog dialog = new PresetNameDialog(L.T("Neues Theme-Preset", "New theme preset"), "")) {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // The new preset stores the current colors, so they match it again and
                // _presetDirty is cleared; any store error is shown through PresetError.
                try { ThemePreset p = _presetStore.Create(dialog.PresetName, SelectedTheme); _selectedPresetId = p.Id; _presetDirty = false; RefreshPresetList(p.Id); }
                catch (Exception ex) { PresetError(ex.Message); }
            }
        }
        private void UpdatePreset() {
            // The same custom-only rule as the button state is checked again before writing.
            ThemePreset p = SelectedPreset(); if (p == null || p.IsBuiltIn) return;
            if (MessageBox.Show(this, L.T("Das ausgewählte Preset mit den aktuellen Farben überschreiben?", "Overwrite the selected preset with the current colors?"), L.T("Preset aktualisieren", "Update preset"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            try { _presetStore.Update(p.Id, SelectedTheme); _presetDirty = false; RefreshPresetList(p.Id); }
            catch (Exception ex) { PresetError(ex.Message); }
        }
        private void RenamePreset() {
            ThemePreset p = SelectedPreset(); if (p == null || p.IsBuiltIn) return;
            using (PresetNameDialog dialog = new PresetNameDialog(L.T("Theme-Preset umbenennen", "Rename theme preset"), p.Name)) {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try { _presetStore.Rename(p.Id, dialog.PresetName); RefreshPresetList(p.Id); }
                catch (Exception ex) { PresetError(ex.Message); }
            }
        }
        private void DeletePreset() {
            ThemePreset p = SelectedPreset(); if (p == null || p.IsBuiltIn) return;
            if (MessageBox.Show(this, L.T("Das Preset dauerhaft löschen?", "Permanently delete this preset?"), L.T("Preset löschen", "Delete preset"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            // After a delete nothing is selected. _presetDirty is set so that ApplyAndClose saves
            // no active preset id.
            try { _presetStore.Delete(p.Id); _selectedPresetId = null; _presetDirty = true; RefreshPresetList(null); }
            catch (Exception ex) { PresetError(ex.Message); }
        }
        private void ImportPreset() {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = L.T("Allador Theme-Preset importieren", "Import Allador theme preset"), Filter = L.T("Allador Theme-Preset (*.json)|*.json|Alle Dateien (*.*)|*.*", "Allador theme preset (*.json)|*.json|All files (*.*)|*.*"), CheckFileExists = true }) {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // An imported preset replaces the current colors and becomes the selected, clean
                // preset, just as if it had been loaded.
                try { ThemePreset p = _presetStore.Import(dialog.FileName); SelectedTheme = p.Palette.Clone(); _selectedPresetId = p.Id; _presetDirty = false; _themeDirty = true; RefreshColors(); RefreshPresetList(p.Id); }
                catch (Exception ex) { PresetError(ex.Message); }
            }
        }
        private void ExportPreset() {
            ThemePreset p = SelectedPreset(); if (p == null) return;
            using (SaveFileDialog dialog = new SaveFileDialog { Title = L.T("Allador Theme-Preset exportieren", "Export Allador theme preset"), Filter = "JSON (*.json)|*.json", FileName = SafeName(p.Name), DefaultExt = "json", AddExtension = true, OverwritePrompt = true }) {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try { _presetStore.Export(p.Id, dialog.FileName); _presetInfo.Text = L.T("Preset erfolgreich exportiert.", "Preset exported successfully."); }
                catch (Exception ex) { PresetError(ex.Message); }
            }
        }
        /// <summary>
        /// Replaces invalid file-name characters with '_' and uses a default name for null; for
        /// example, "Dark/Blue" becomes "Dark_Blue.json".
        /// </summary>
        private static string SafeName(string name) {
            string result = name ?? "BackupStart_Theme";
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) result = result.Replace(c, '_');
            return result.Trim() + ".json";
        }
        /// <summary>
        /// Shows the message both in the info label, colored with the theme's error color, and in a
        /// warning box.
        /// </summary>
        private void PresetError(string message) { _presetInfo.Text = message; _presetInfo.ForeColor = SelectedTheme.Error; MessageBox.Show(this, message, L.T("Theme-Preset", "Theme preset"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }

        private void BuildInfo(TabPage tab) {
            // Shows only the first three parts of the assembly version, for example 1.2.3.
            string version = typeof(ThemeSettingsForm).Assembly.GetName().Version.ToString(3);
            tab.Controls.Add(new Label { Text = "BackupStart (by Allador) – v" + version, ForeColor = Theme.Accent, Font = new Font("Segoe UI Semibold", 14), AutoSize = true, Location = new Point(24, 22) });
            tab.Controls.Add(new Label { Text = BackupStartInfo.Summary(), ForeColor = Theme.Text, Location = new Point(24, 64), Size = new Size(650, 78) });
            tab.Controls.Add(new Label { Text = BackupStartInfo.Safety(), ForeColor = Theme.Muted, Location = new Point(24, 150), Size = new Size(650, 120), BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(10) });
            tab.Controls.Add(new Label { Text = BackupStartInfo.Notice(), ForeColor = Theme.Muted, Location = new Point(24, 284), Size = new Size(650, 74) });
            _showStartupInfo = new CheckBox { Text = L.T("Info beim manuellen Programmstart anzeigen", "Show information at manual application startup"), ForeColor = Theme.Text, AutoSize = true, Location = new Point(24, 382), Checked = _settings.ShowStartupInfo };
            tab.Controls.Add(_showStartupInfo);
            tab.Controls.Add(new Label { Text = L.T("Automatische Backups werden durch diesen Hinweis niemals blockiert.", "Automatic backups are never blocked by this notice."), ForeColor = Theme.Muted, AutoSize = true, Location = new Point(44, 412) });
        }
        /// <summary>
        /// Contrast is enforced once more before closing. The active preset id is saved only if the
        /// colors still match that preset, and null otherwise. If saving throws, the dialog stays
        /// open.
        /// </summary>
        private void ApplyAndClose() {
            List<string> changed; SelectedTheme.EnsureAccessible(out changed);
            try {
                _presetStore.SaveActive(_presetDirty ? null : _selectedPresetId);
            }
            catch (Exception ex) { PresetError(ex.Message); return; }
            DialogResult = DialogResult.OK; Close();
        }
        /// <summary>
        /// Sets every color to the same gray so that every pair fails the contrast check. It then
        /// verifies that corrections happened, that text on background reaches 4.5:1, that there is
        /// one button per key, that the preview and preset list are filled, and that the checkbox
        /// exists. It replaces SelectedTheme as a side effect.
        /// </summary>
        public bool RunSelfTest() {
            ThemePalette bad = ThemePalette.Defaults();
            Color lowContrast = Color.FromArgb(90, 90, 90);
            foreach (string key in ThemePalette.Keys) bad.Set(key, lowContrast);
            List<string> changed; bad.EnsureAccessible(out changed);
            // DoEvents lets pending window messages run before the controls are counted.
            SelectedTheme = bad; RefreshColors(); Application.DoEvents();
            return changed.Count > 0 && ThemePalette.Contrast(bad.Text, bad.Background) >= 4.5 && _colorButtons.Count == ThemePalette.Keys.Length && _preview.Controls.Count >= 3 && _presetCombo.Items.Count >= 4 && _showStartupInfo != null;
        }
    }
}
