/*
 * Shows the main window where the user sets the source folder, destination folder, retention
 * count, language and startup option. Each change is written straight into the shared
 * BackupSettings and saved. Build creates every control from scratch and runs again after a
 * language change or after the settings dialog closes, so all captions and colors are reread.
 * Starting a backup saves the settings, disables the start button and runs BackupProcess.Run on a
 * thread-pool thread, then shows the result. Autostart is stored in the current user's Run
 * registry key as this executable with --auto.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BackupStart
{
    internal sealed class MainForm : Form
    {
        /// <summary>
        /// Path under HKEY_CURRENT_USER whose values are command lines Windows runs when the user
        /// logs on.
        /// </summary>
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Every control handler changes this object and then calls Save, so the settings on disk
        /// follow each edit.
        /// </summary>
        private readonly BackupSettings _settings;
        /// <summary>
        /// Kept as fields because StartBackup updates them; Build replaces them on every rebuild,
        /// so they always point at the visible controls.
        /// </summary>
        private Button _start;
        private Label _status;

        public MainForm(BackupSettings settings)
        {
            _settings = settings;
            Text = "BackupStart (by Allador)";
            ClientSize = new Size(640, 470);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Build();
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it if it is missing. The path is quoted so spaces
        /// in it survive, and --auto makes Program run the backup without the main window. Passing
        /// false to DeleteValue means a missing value is not an error.
        /// </summary>
        public static void SetAutostart(bool enabled)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                if (enabled) key.SetValue("BackupStart", "\"" + Program.ExecutablePath + "\" --auto");
                else key.DeleteValue("BackupStart", false);
            }
        }

        private void Build()
        {
            SuspendLayout();
            // Build runs more than once, so the previous controls must be removed before new ones
            // are added.
            Controls.Clear();
            Theme.Apply(this);

            Panel header = new Panel { Dock = DockStyle.Top, Height = 76, BackColor = Theme.Header };
            header.Controls.Add(new Label { Text = "BackupStart (by Allador)", ForeColor = Theme.Accent, Font = new Font("Segoe UI Semibold", 16), AutoSize = true, Location = new Point(22, 12) });
            header.Controls.Add(new Label { Text = "v" + typeof(MainForm).Assembly.GetName().Version.ToString(3), ForeColor = Theme.Text, AutoSize = true, Location = new Point(24, 46) });
            Button settingsButton = Theme.Button(L.T("EINSTELLUNGEN", "SETTINGS"), 140, false);
            settingsButton.Location = new Point(478, 21);
            settingsButton.Click += delegate { OpenSettings(); };
            header.Controls.Add(settingsButton);

            Panel panel = new Panel { Location = new Point(20, 96), Size = new Size(600, 300), BackColor = Theme.Panel };
            panel.Controls.Add(new Label { Text = L.T("Backup-Einstellungen", "Backup settings"), ForeColor = Theme.Text, Font = new Font("Segoe UI Semibold", 10), AutoSize = true, Location = new Point(16, 13) });
            // The delegate only stores the path; FolderRow calls Save after invoking it.
            FolderRow(panel, 44, L.T("Quellordner", "Source folder"), _settings.SourceFolder, delegate(string path) { _settings.SourceFolder = path; });
            FolderRow(panel, 106, L.T("Zielordner", "Destination folder"), _settings.DestinationFolder, delegate(string path) { _settings.DestinationFolder = path; });

            panel.Controls.Add(new Label { Text = L.T("Aufzubewahrende Versionen", "Versions to retain"), ForeColor = Theme.Muted, AutoSize = true, Location = new Point(16, 168) });
            // Value must lie between 1 and 10, or the assignment throws
            // ArgumentOutOfRangeException.
            NumericUpDown retention = new NumericUpDown { Minimum = 1, Maximum = 10, Value = _settings.RetentionCount, Location = new Point(16, 190), Width = 80, BackColor = Theme.Secondary, ForeColor = Theme.Text };
            retention.ValueChanged += delegate { _settings.RetentionCount = (int)retention.Value; _settings.Save(); };
            panel.Controls.Add(retention);

            panel.Controls.Add(new Label { Text = L.T("Sprache", "Language"), ForeColor = Theme.Muted, AutoSize = true, Location = new Point(250, 168) });
            ComboBox language = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(250, 190), Width = 140, BackColor = Theme.Secondary, ForeColor = Theme.Text };
            language.Items.AddRange(new object[] { "Deutsch", "English" });
            // Set before the handler is attached, so choosing the initial item does not trigger a
            // rebuild.
            language.SelectedIndex = L.IsEnglish ? 1 : 0;
            language.SelectedIndexChanged += delegate
            {
                L.SetLanguage(language.SelectedIndex == 1 ? "en" : "de");
                _settings.Language = L.Language; _settings.Save();
                // BeginInvoke delays Build until this handler has returned, because Build clears
                // the controls, including this combo box, whose event is still running.
                BeginInvoke((MethodInvoker)Build);
            };
            panel.Controls.Add(language);

            CheckBox startup = new CheckBox { Text = L.T("Automatisches Backup beim Windows-Start", "Automatic backup at Windows startup"), ForeColor = Theme.Text, AutoSize = true, Location = new Point(16, 238), Checked = _settings.RunAtStartup };
            // The registry entry is changed first, and the flag is saved after it.
            startup.CheckedChanged += delegate { SetAutostart(startup.Checked); _settings.RunAtStartup = startup.Checked; _settings.Save(); };
            panel.Controls.Add(startup);

            _start = Theme.Button(L.T("BACKUP STARTEN", "START BACKUP"), 150, true);
            _start.Location = new Point(434, 250);
            _start.Click += delegate { StartBackup(); };
            panel.Controls.Add(_start);

            _status = new Label { ForeColor = Theme.Muted, Location = new Point(20, 410), Size = new Size(600, 50) };
            Controls.Add(_status);
            Controls.Add(panel);
            Controls.Add(header);
            ResumeLayout();
        }

        /// <summary>
        /// Adds a caption, a text box and a browse button starting at the given offset. For top 44,
        /// the box sits at y 68 and the button at y 64.
        /// </summary>
        private void FolderRow(Panel panel, int top, string caption, string value, Action<string> store)
        {
            panel.Controls.Add(new Label { Text = caption, ForeColor = Theme.Muted, AutoSize = true, Location = new Point(16, top) });
            TextBox box = Theme.TextBox(true);
            box.Location = new Point(16, top + 24);
            box.Width = 438;
            box.Text = value ?? "";
            Button browse = Theme.Button(L.T("DURCHSUCHEN", "BROWSE"), 120, false);
            browse.Location = new Point(464, top + 20);
            browse.Click += delegate
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = box.Text, ShowNewFolderButton = true })
                {
                    // Cancelling leaves both the box and the settings unchanged; only a path
                    // chosen in the dialog reaches store.
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    box.Text = dialog.SelectedPath;
                    store(dialog.SelectedPath); _settings.Save();
                }
            };
            panel.Controls.Add(box);
            panel.Controls.Add(browse);
        }

        /// <summary>
        /// On OK, ShowStartupInfo is always copied back, but the theme is replaced only when the
        /// dialog reports a change.
        /// </summary>
        private void OpenSettings()
        {
            using (ThemeSettingsForm form = new ThemeSettingsForm(_settings, Theme.Current))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                _settings.ShowStartupInfo = form.ShowStartupInfo;
                if (form.Changed)
                {
                    Theme.Current = form.SelectedTheme;
                    _settings.ThemeValues = form.SelectedTheme.ToValues();
                }
                _settings.Save();
            }
            // Runs even after cancel, so the form is rebuilt with whatever theme is current.
            Build();
        }

        /// <summary>
        /// Saving first makes the stored settings match what the background run reads.
        /// </summary>
        private async void StartBackup()
        {
            _settings.Save();
            // Disabled while the await is pending, so a second click cannot start a concurrent
            // run.
            _start.Enabled = false;
            _status.ForeColor = Theme.Muted;
            _status.Text = L.T("Backup läuft …", "Backup running …");
            BackupResult result = await Task.Run(delegate { return BackupProcess.Run(_settings); });
            // After the await, execution resumes on the UI thread through the WinForms
            // synchronization context, so these control updates are allowed.
            _start.Enabled = true;
            _status.ForeColor = result.Success ? Theme.Accent : Theme.Error;
            _status.Text = result.Message;
        }
    }
}
