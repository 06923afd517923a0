/*
 * Entry point. It reads the --auto and --selftest switches, loads settings from the executable's
 * folder, and applies the stored language and theme. An optional startup-info dialog may show
 * first. Then it runs the self-test, a windowless automatic backup or the main window. The
 * returned int becomes the process exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BackupStart
{
    internal static class Program
    {
        /// <summary>
        /// Used both to find the settings folder and to build the autostart command line.
        /// </summary>
        public static string ExecutablePath { get { return typeof(Program).Assembly.Location; } }

        [STAThread]
        private static int Main(string[] args)
        {
            // Arguments must match the whole switch but ignore case, so --AUTO is also accepted.
            bool auto = args.Contains("--auto", StringComparer.OrdinalIgnoreCase);
            bool selftest = args.Contains("--selftest", StringComparer.OrdinalIgnoreCase);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            BackupSettings settings = BackupSettings.Load(Path.GetDirectoryName(ExecutablePath));
            L.SetLanguage(settings.Language);
            Theme.Current = ThemePalette.FromValues(settings.ThemeValues);

            if (BackupLogic.ShouldShowStartupInfo(auto, selftest, settings.ShowStartupInfo))
            {
                using (StartupInfoForm info = new StartupInfoForm())
                {
                    info.ShowDialog();
                    if (info.DoNotShowAgain) { settings.ShowStartupInfo = false; settings.Save(); }
                }
            }
            if (selftest)
            {
                using (StartupInfoForm info = new StartupInfoForm())
                using (ThemeSettingsForm themeForm = new ThemeSettingsForm(settings, Theme.Current))
                {
                    // Both self-tests are run before being combined, so the second runs even if
                    // the first fails; 0 means both passed.
                    bool infoPassed = info.RunSelfTest(), themePassed = themeForm.RunSelfTest();
                    return infoPassed && themePassed ? 0 : 1;
                }
            }
            if (auto)
            {
                // Runs synchronously on the main thread, with no window shown until it finishes.
                BackupResult result = BackupProcess.Run(settings);
                if (!result.Success)
                {
                    MessageBox.Show(result.Message, "BackupStart (by Allador)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 1;
                }
                Application.Run(new AutoBackupSuccessForm());
                return 0;
            }
            Application.Run(new MainForm(settings));
            return 0;
        }
    }
}
