/*
 * Checks the end-to-end backup run against real folders under a fresh temporary root, which is
 * deleted again in Dispose. Each test builds the same small source tree with NewSettings, changes
 * one thing (the source path, the retention count, the destination, or the robocopy found on
 * PATH), and then inspects both the BackupResult and what is left on disk. The tests pin down four
 * things: a successful run leaves exactly one marked version folder; retention deletes only marked
 * folders of its own set; an unsafe or missing folder is refused before anything is created; and a
 * failing copy is left as an unmarked .incomplete folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BackupStart
{
    public sealed class BackupProcessTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root, and Dispose
        /// removes it along with everything the run wrote.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "BackupStartTest_" + Guid.NewGuid().ToString("N"));

        public void Dispose() { if (Directory.Exists(_root)) Directory.Delete(_root, true); }

        /// <summary>
        /// Builds a tree with a file at the top, a file two levels down and an empty folder, so the
        /// tests can check that depth and empty directories both survive the copy.
        /// </summary>
        private BackupSettings NewSettings()
        {
            string source = Path.Combine(_root, "source");
            Directory.CreateDirectory(Path.Combine(source, "docs", "sub"));
            Directory.CreateDirectory(Path.Combine(source, "empty"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "docs", "sub", "c.txt"), "c");
            // Settings are loaded from the temporary root, so any settings file or generated set
            // id stays inside the test folder.
            BackupSettings settings = BackupSettings.Load(_root);
            settings.SourceFolder = source;
            settings.DestinationFolder = Path.Combine(_root, "backup");
            return settings;
        }

        [Fact]
        public void BackupCopiesTheTreeIntoAFinalizedVersion()
        {
            BackupSettings settings = NewSettings();
            BackupResult result = BackupProcess.Run(settings);

            Assert.True(result.Success, result.Message);
            // The version folder must sit directly in the destination, not in some deeper folder.
            Assert.Equal(settings.DestinationFolder, Path.GetDirectoryName(result.VersionPath));
            Assert.True(BackupLogic.IsVersionFolderName(Path.GetFileName(result.VersionPath)));
            // The marker must carry this settings' BackupSetId, which is what retention later uses
            // to decide ownership.
            Assert.True(BackupLogic.IsManagedVersionFolder(result.VersionPath, settings.BackupSetId));
            Assert.Equal("c", File.ReadAllText(Path.Combine(result.VersionPath, "docs", "sub", "c.txt")));
            Assert.True(File.Exists(Path.Combine(result.VersionPath, "a.txt")));
            Assert.True(Directory.Exists(Path.Combine(result.VersionPath, "empty")));
            // Exactly one folder is left in the destination, so no working folder remains next to
            // the finished version.
            Assert.Single(Directory.GetDirectories(settings.DestinationFolder));
        }

        [Fact]
        public void SourceEndingInABackslashReachesRobocopyIntact()
        {
            BackupSettings settings = NewSettings();
            // A trailing backslash right before a closing quote is read as an escaped quote under
            // the Windows argument rules, so finding a.txt afterwards shows the path was passed
            // along whole.
            string source = settings.SourceFolder + "\\";   // as a drive root such as C:\ ends
            Directory.Move(settings.SourceFolder, source);
            settings.SourceFolder = source;
            BackupResult result = BackupProcess.Run(settings);

            Assert.True(result.Success, result.Message);
            Assert.True(File.Exists(Path.Combine(result.VersionPath, "a.txt")));
        }

        [Fact]
        public void RetentionKeepsTheNewestManagedVersionsAndNeverTouchesOthers()
        {
            BackupSettings settings = NewSettings();
            settings.RetentionCount = 2;
            // Both folders have a Backup_ name with a date and time, so only the marker tells them
            // apart: legacy has none, and otherSet has one with a fresh, foreign set id.
            string legacy = Path.Combine(settings.DestinationFolder, "Backup_2020-01-01_00-00-00");
            string otherSet = Path.Combine(settings.DestinationFolder, "Backup_2020-01-02_00-00-00");
            Directory.CreateDirectory(legacy);
            Directory.CreateDirectory(otherSet);
            BackupLogic.WriteVersionMarker(otherSet, Guid.NewGuid().ToString("N"));

            // Three runs, collected oldest first. The third run already deletes versions[0],
            // because it leaves three managed versions with a limit of 2.
            string[] versions = Enumerable.Range(0, 3).Select(delegate(int i) { return BackupProcess.Run(settings).VersionPath; }).ToArray();
            BackupResult last = BackupProcess.Run(settings);

            Assert.True(last.Success, last.Message);
            Assert.False(Directory.Exists(versions[0]));
            Assert.False(Directory.Exists(versions[1]));
            Assert.True(Directory.Exists(versions[2]));
            Assert.True(Directory.Exists(last.VersionPath));
            Assert.True(Directory.Exists(legacy));
            Assert.True(Directory.Exists(otherSet));
            // On the fourth run the managed versions are versions[1], versions[2] and last, so
            // only versions[1] goes (1 deleted), while legacy and otherSet are counted as the 2
            // unmanaged folders.
            Assert.Contains(L.T("1 alte Version(en) gelöscht, 2 nicht verwaltete", "1 old version(s) deleted, 2 unmanaged"), last.Message);
        }

        [Fact]
        public void UnsafeOrMissingFoldersAreRefusedAndNothingIsCreated()
        {
            BackupSettings settings = NewSettings();
            // A destination equal to the source and one nested inside it must both be refused.
            foreach (string destination in new[] { settings.SourceFolder, Path.Combine(settings.SourceFolder, "docs", "backup") })
            {
                settings.DestinationFolder = destination;
                Assert.False(BackupProcess.Run(settings).Success);
            }
            // The nested destination must not have been created, so the refusal happens before any
            // folder is made.
            Assert.False(Directory.Exists(Path.Combine(settings.SourceFolder, "docs", "backup")));
            Assert.Empty(Directory.GetDirectories(settings.SourceFolder, "Backup_*"));

            // A missing source must also be refused, and the destination, which does not exist
            // yet, must stay absent.
            settings.SourceFolder = Path.Combine(_root, "missing");
            settings.DestinationFolder = Path.Combine(_root, "backup");
            Assert.False(BackupProcess.Run(settings).Success);
            Assert.False(Directory.Exists(settings.DestinationFolder));
        }

        [Fact]
        public void FailedRobocopyLeavesTheIncompleteFolderUnfinalized()
        {
            BackupSettings settings = NewSettings();
            string fakeFolder = Path.Combine(_root, "failing-robocopy");
            Directory.CreateDirectory(fakeFolder);
            string fake = Path.Combine(fakeFolder, "robocopy");
            // A shell script named robocopy that only exits with code 8 stands in for the copy
            // tool, so the run sees a failure code.
            File.WriteAllText(fake, "#!/bin/sh\nexit 8\n");
            Process.Start("chmod", "+x \"" + fake + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The script's folder is put in front of PATH so it is found first. PATH is
            // process-wide, so the finally block restores it even if Run throws, and later tests
            // are not affected.
            Environment.SetEnvironmentVariable("PATH", fakeFolder + Path.PathSeparator + path);
            BackupResult result;
            try { result = BackupProcess.Run(settings); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }

            Assert.False(result.Success);
            Assert.Contains("8", result.Message);
            // Single also proves that no second folder was created next to the failed one.
            string incomplete = Directory.GetDirectories(settings.DestinationFolder).Single();
            Assert.EndsWith(".incomplete", incomplete);
            // Without the marker file, the failed folder is not treated as a finished version.
            Assert.False(File.Exists(Path.Combine(incomplete, BackupLogic.MarkerFileName)));
        }
    }
}
