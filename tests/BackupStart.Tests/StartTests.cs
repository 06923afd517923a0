/*
 * Covers the program's start-up behaviour: the built executable's --selftest exit code, the rule
 * for showing startup information, and writing and removing the autostart entry under the current
 * user's Run key.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace BackupStart
{
    public sealed class StartTests
    {
        [Fact]
        public void SelfTestOfTheBuiltProgramExitsZero()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackupStart.exe");
            // The presence of the Mono.Runtime type shows the test is running on Mono, where the
            // executable has to be started through the mono host, with its path quoted as the
            // first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            using (Process process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--selftest") { UseShellExecute = false }))
            {
                // WaitForExit returns false after 60 seconds, which fails the test instead of
                // letting it hang.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void StartupInformationOnlyAtAManualStartWhenEnabled()
        {
            // The result is true only when the first two arguments are false and the third is
            // true. Each of the following lines flips exactly one of those arguments.
            Assert.True(BackupLogic.ShouldShowStartupInfo(false, false, true));
            Assert.False(BackupLogic.ShouldShowStartupInfo(false, false, false));
            Assert.False(BackupLogic.ShouldShowStartupInfo(true, false, true));
            Assert.False(BackupLogic.ShouldShowStartupInfo(false, true, true));
        }

        [Fact]
        public void AutostartValueIsWrittenAndRemoved()
        {
            MainForm.SetAutostart(true);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Equal("\"" + Program.ExecutablePath + "\" --auto", key.GetValue("BackupStart"));
            MainForm.SetAutostart(false);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Null(key.GetValue("BackupStart"));
        }
    }
}
