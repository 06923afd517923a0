/*
 * Runs one versioned backup of a source folder into a destination folder and then prunes old
 * versions. Run checks the settings and copies the source with robocopy into a new timestamped
 * folder that carries an ".incomplete" suffix. Only after a successful copy does it write the
 * set's marker and rename the folder to its final name. ApplyRetention then keeps the newest
 * versions that carry this set's marker. Problems are returned as a BackupResult with a localized
 * message rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BackupStart {
    /// <summary>
    /// Success is true only on the completed path; VersionPath is set only then, while Message is
    /// filled in either case.
    /// </summary>
    internal sealed class BackupResult { public bool Success; public string Message; public string VersionPath; }

    /// <summary>
    /// Deleted counts this set's versions removed; Unmanaged counts version-named folders without
    /// this set's marker, which are left untouched.
    /// </summary>
    internal sealed class RetentionResult { public int Deleted; public int Unmanaged; }

    internal static class BackupProcess {
        public static BackupResult Run(BackupSettings settings) {
            string source = settings.SourceFolder, destination = settings.DestinationFolder;
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(destination))
                return Failed(L.T("Bitte Quell- und Zielordner auswählen.", "Please select a source and a destination folder."));
            if (!Directory.Exists(source))
                return Failed(L.T("Der Quellordner existiert nicht: ", "The source folder does not exist: ") + source);
            if (BackupLogic.IsSameOrChildPath(destination, source))
                return Failed(L.T("Der Zielordner darf nicht der Quellordner sein oder in ihm liegen.", "The destination folder must not be the source folder or inside it."));
            try {
                Directory.CreateDirectory(destination);
                DateTime now = DateTime.Now;
                // The invariant-culture, fixed-width timestamp makes ordinal name order match
                // chronological order, which the sorting in ApplyRetention depends on.
                string finalPath = Path.Combine(destination, "Backup_" + now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture));
                // The wildcard matches any folder that starts with this name, including an
                // ".incomplete" or "-fff" folder from a run in the same second; in that case
                // milliseconds are appended.
                if (Directory.GetDirectories(destination, Path.GetFileName(finalPath) + "*").Length > 0)
                    finalPath += now.ToString("-fff", CultureInfo.InvariantCulture);
                string incomplete = finalPath + ".incomplete";
                Directory.CreateDirectory(incomplete);

                // Trailing backslashes are doubled because, under Windows argument rules, a
                // backslash before the closing quote would escape it: a source of D:\ becomes
                // "D:\\", which robocopy reads as D:\. /E includes empty subdirectories, and /R:1
                // /W:1 allows one retry after one second.
                ProcessStartInfo start = new ProcessStartInfo("robocopy", "\"" + Regex.Replace(source, @"(\\+)$", "$1$1") + "\" \"" + incomplete + "\" /E /R:1 /W:1") { UseShellExecute = false, CreateNoWindow = true };
                int exitCode;
                // Blocks until robocopy exits, with no timeout.
                using (Process robocopy = Process.Start(start)) { robocopy.WaitForExit(); exitCode = robocopy.ExitCode; }
                // Robocopy codes below 8 report copied, extra or mismatched files without failure;
                // 8 and above mean some copy failed.
                if (exitCode >= 8)
                    return Failed(L.T("Robocopy ist fehlgeschlagen (Exit-Code ", "Robocopy failed (exit code ") + exitCode + L.T("). Die unvollständige Version bleibt erhalten: ", "). The incomplete version is kept: ") + incomplete);

                // The marker is written while the folder still has its ".incomplete" name, so the
                // final name appears only after the marker is in place.
                BackupLogic.WriteVersionMarker(incomplete, settings.BackupSetId);
                Directory.Move(incomplete, finalPath);
                // Retention runs after the rename so the new version is counted and, as the newest
                // name, kept first.
                RetentionResult retention = ApplyRetention(destination, settings.BackupSetId, settings.RetentionCount);
                return new BackupResult {
                    Success = true, VersionPath = finalPath,
                    Message = L.T("Backup erstellt: ", "Backup created: ") + Path.GetFileName(finalPath) + "\r\n"
                        + L.T("Aufbewahrung: ", "Retention: ") + retention.Deleted + L.T(" alte Version(en) gelöscht, ", " old version(s) deleted, ")
                        + retention.Unmanaged + L.T(" nicht verwaltete Ordner behalten.", " unmanaged folder(s) kept.")
                };
            } catch (Exception ex) {
                // Exceptions raised during retention also end here, so a failed prune reports
                // failure even though the new version was already renamed into place.
                return Failed(L.T("Backup fehlgeschlagen: ", "Backup failed: ") + ex.Message);
            }
        }

        /// <summary>
        /// Keeps the newest keep managed versions. For example, with 5 managed versions and keep =
        /// 3, the two oldest are deleted recursively and Deleted becomes 2.
        /// </summary>
        private static RetentionResult ApplyRetention(string destination, string backupSetId, int keep) {
            RetentionResult result = new RetentionResult();
            string[] versions = Directory.GetDirectories(destination).Where(d => BackupLogic.IsVersionFolderName(Path.GetFileName(d))).ToArray();
            // A name with a "-fff" suffix sorts just after its base name from the same second, so
            // it counts as newer.
            string[] managed = versions.Where(d => BackupLogic.IsManagedVersionFolder(d, backupSetId)).OrderByDescending(d => Path.GetFileName(d), StringComparer.Ordinal).ToArray();
            result.Unmanaged = versions.Length - managed.Length;
            // If a delete throws, the loop stops, and the deletions already done remain.
            foreach (string old in managed.Skip(keep)) { Directory.Delete(old, true); result.Deleted++; }
            return result;
        }

        private static BackupResult Failed(string message) { return new BackupResult { Success = false, Message = message }; }
    }
}
