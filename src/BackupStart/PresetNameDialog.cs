/*
 * Modal dialog that asks for a theme preset name, starts with a given current name, and hands the
 * trimmed result back through PresetName. Save closes with OK only when the trimmed name is not
 * empty. Cancel or Escape close with Cancel. The dialog does not check for control characters or
 * duplicate names; ThemePresetStore.ValidateName and NameExists apply those rules.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackupStart {
    internal sealed class PresetNameDialog : Form {
        private readonly TextBox _name;

        public string PresetName {
            // The value is trimmed on every read, so a name of only spaces yields an empty string
            // and outer blanks never reach the caller.
            get { return _name.Text.Trim(); }
        }

        public PresetNameDialog(string title, string currentName) {
            Text = title;
            ClientSize = new Size(470, 185);
            // Setting both limits to the current Size, which already includes the border after
            // ClientSize was set, makes the window non-resizable.
            MinimumSize = MaximumSize = Size;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            Theme.Apply(this);

            Controls.Add(new Label {
                Text = L.T("Name des Theme-Presets", "Theme preset name"),
                ForeColor = Theme.Muted,
                AutoSize = true,
                Location = new Point(24, 24)
            });

            _name = Theme.TextBox(false);
            _name.Location = new Point(24, 50);
            _name.Size = new Size(422, 27);
            // This matches the 50-character limit in ThemePresetStore.ValidateName; MaxLength
            // counts the untrimmed text, so surrounding spaces use up room.
            _name.MaxLength = 50;
            _name.Text = currentName ?? "";
            Controls.Add(_name);

            Button cancelButton = Theme.Button(L.T("ABBRECHEN", "CANCEL"), 120, false);
            cancelButton.Location = new Point(194, 118);
            cancelButton.DialogResult = DialogResult.Cancel;

            Button saveButton = Theme.Button(L.T("SPEICHERN", "SAVE"), 120, true);
            saveButton.Location = new Point(326, 118);
            saveButton.Click += SaveButton_Click;

            Controls.Add(cancelButton);
            Controls.Add(saveButton);
            // Enter runs the validating click handler instead of closing at once, because
            // saveButton has no DialogResult of its own.
            AcceptButton = saveButton;
            CancelButton = cancelButton;
            // Focus and selection are set once the form is visible, so typing replaces the
            // prefilled name straight away.
            Shown += OnDialogShown;
        }

        private void SaveButton_Click(object sender, EventArgs e) {
            if (PresetName.Length == 0) {
                MessageBox.Show(this, L.T("Bitte einen Presetnamen eingeben.", "Please enter a preset name."), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnDialogShown(object sender, EventArgs e) {
            _name.Focus();
            _name.SelectAll();
        }
    }
}
