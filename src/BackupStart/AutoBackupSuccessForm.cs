/*
 * Shows a fixed-size dialog confirming a successful automatic backup, which closes itself after a
 * ten-second countdown or when the close button is clicked. A one-second timer decrements the
 * shared seconds counter. On each tick it either refreshes the countdown label or closes the form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BackupStart
{
    internal sealed class AutoBackupSuccessForm : Form
    {
        private readonly Timer _timer = new Timer();
        private readonly Label _countdown = new Label();
        /// <summary>
        /// Remaining seconds shown in the label; it reads 10 at first, then 9 down to 1, and the
        /// tick that takes it to 0 closes the form.
        /// </summary>
        private int _seconds = 10;

        public AutoBackupSuccessForm()
        {
            Text = "BackupStart (by Allador)";
            ClientSize = new Size(440, 235);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = true;
            Theme.Apply(this);

            Panel header = new Panel { Dock = DockStyle.Top, Height = 76, BackColor = Theme.Header };
            header.Controls.Add(new Label { Text = "✓", Font = new Font("Segoe UI", 30, FontStyle.Bold), ForeColor = Theme.Accent, AutoSize = true, Location = new Point(24, 12) });
            header.Controls.Add(new Label { Text = L.T("Auto-Backup erfolgreich", "Automatic backup successful"), Font = new Font("Segoe UI Semibold", 15), ForeColor = Theme.Text, AutoSize = true, Location = new Point(82, 25) });
            Controls.Add(header);

            Controls.Add(new Label { Text = L.T("Ihre Backup-Version wurde erfolgreich erstellt.", "Your backup version was created successfully."), AutoSize = true, ForeColor = Theme.Text, Location = new Point(28, 103) });
            _countdown.AutoSize = true;
            _countdown.ForeColor = Theme.Muted;
            _countdown.Location = new Point(28, 132);
            Controls.Add(_countdown);

            Button close = Theme.Button(L.T("SCHLIESSEN", "CLOSE"), 115, true);
            close.Location = new Point(296, 177);
            close.Click += delegate { Close(); };
            Controls.Add(close);
            _timer.Interval = 1000;
            _timer.Tick += delegate {
                _seconds--;
                if (_seconds <= 0) Close();
                else UpdateCountdown();
            };
            // Starting here fills the label before it is visible and begins the countdown only
            // once the dialog is on screen.
            Shown += delegate { UpdateCountdown(); _timer.Start(); };
            // Stops ticking on every kind of close: button, countdown or window frame.
            FormClosed += delegate { _timer.Stop(); };
        }

        private void UpdateCountdown()
        {
            _countdown.Text = L.T("Fenster schließt in ", "Window closes in ") + _seconds + L.T(" Sek.", " sec.");
        }
    }
}
