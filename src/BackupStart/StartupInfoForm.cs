/*
 * Fixed-size information window: a header with title and assembly version, the three
 * BackupStartInfo texts, a do-not-show-again checkbox and an OK button. The caller reads
 * DoNotShowAgain after the dialog closes. RunSelfTest lays the form out without showing it and
 * reports whether each top-level control fits inside the client area. A change to text or layout
 * that pushes a control off the window can therefore be caught without opening the dialog.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BackupStart {
    internal sealed class StartupInfoForm : Form {
        private readonly CheckBox _doNotShowAgain;

        public bool DoNotShowAgain {
            get { return _doNotShowAgain.Checked; }
        }

        public StartupInfoForm() {
            Text = L.T("Information – BackupStart (by Allador)", "Information – BackupStart (by Allador)");
            ClientSize = new Size(720, 505);
            MinimumSize = MaximumSize = Size;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            Theme.Apply(this);

            Panel header = new Panel { Dock = DockStyle.Top, Height = 82, BackColor = Theme.Header };
            header.Controls.Add(new Label {
                Text = L.T("WICHTIGE BACKUP-INFORMATION", "IMPORTANT BACKUP INFORMATION"),
                ForeColor = Theme.Accent,
                Font = new Font("Segoe UI Semibold", 16f),
                AutoSize = true,
                Location = new Point(24, 15)
            });
            header.Controls.Add(new Label {
                Text = "BackupStart (by Allador) · v" + typeof(StartupInfoForm).Assembly.GetName().Version.ToString(3),
                ForeColor = Theme.Text,
                AutoSize = true,
                Location = new Point(26, 50)
            });

            Label summary = new Label {
                Text = BackupStartInfo.Summary(),
                ForeColor = Theme.Text,
                Location = new Point(26, 104),
                Size = new Size(665, 68)
            };
            Label safety = new Label {
                Text = BackupStartInfo.Safety(),
                ForeColor = Theme.Muted,
                Location = new Point(26, 181),
                Size = new Size(665, 115),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(10)
            };
            Label notice = new Label {
                Text = BackupStartInfo.Notice(),
                ForeColor = Theme.Muted,
                Location = new Point(26, 310),
                Size = new Size(665, 68)
            };
            // This sits below the notice label, which ends at y=378. AutoSize lets the long text
            // set the width, and RunSelfTest checks that width against the 720-pixel client area.
            _doNotShowAgain = new CheckBox {
                Text = L.T("Diese Information beim manuellen Programmstart nicht mehr anzeigen", "Do not show this information again at manual startup"),
                ForeColor = Theme.Text,
                AutoSize = true,
                Location = new Point(26, 405)
            };
            Button okButton = Theme.Button("OK", 120, true);
            okButton.Location = new Point(571, 421);
            okButton.DialogResult = DialogResult.OK;

            Controls.AddRange(new Control[] { header, summary, safety, notice, _doNotShowAgain, okButton });
            AcceptButton = okButton;
            // Enter and Escape both close with OK, so the checkbox is read the same way however
            // the dialog is dismissed.
            CancelButton = okButton;
        }

        public bool RunSelfTest() {
            PerformLayout();
            // Pending messages run first, so AutoSize labels and the checkbox have their final
            // bounds before they are measured.
            Application.DoEvents();
            // Only direct children are checked; the two labels inside the header panel are not.
            // Example: the checkbox at x=26 passes only if its automatic width is at most 694
            // pixels.
            return _doNotShowAgain != null && Controls.Cast<Control>().All(c =>
                c.Left >= 0 && c.Top >= 0 && c.Right <= ClientSize.Width && c.Bottom <= ClientSize.Height);
        }
    }
}
