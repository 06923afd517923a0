/*
 * Static helpers that decide whether a folder is a backup version this tool manages, whether one
 * path lies inside another, and whether startup info should show. A folder counts as managed only
 * if its name matches the timestamped version pattern and it holds a marker file.
 * WriteVersionMarker writes that marker with the marker version and the lowercased set id, and
 * IsManagedVersionFolder reads it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BackupStart
{
    internal static class BackupLogic
    {
        public const string MarkerFileName = ".BackupStart.version";

        /// <summary>
        /// Shows startup info only when the feature is enabled and neither an automatic backup nor
        /// test mode was requested.
        /// </summary>
        public static bool ShouldShowStartupInfo(bool autoBackupRequested, bool testMode, bool enabled)
        {
            return enabled && !autoBackupRequested && !testMode;
        }

        public static bool IsSameOrChildPath(string candidate, string parent)
        {
            // If GetFullPath throws on a malformed path, the result is true, so an unresolvable
            // path counts as inside the parent.
            try
            {
                // A single trailing separator is added after trimming, so "C:\Data2" is not
                // treated as a child of "C:\Data": "c:\data2\" does not start with "c:\data\",
                // while "c:\data\x\" does.
                string child = Path.GetFullPath(candidate).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string root = Path.GetFullPath(parent).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return child.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch { return true; }
        }
        /// <summary>
        /// Matches names of the form Backup_YYYY-MM-DD_hh-mm-ss with an optional "-nnn" three-digit
        /// suffix. A null name is tested as empty and fails.
        /// </summary>
        public static bool IsVersionFolderName(string name) { return Regex.IsMatch(name ?? "", @"^Backup_\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}(-\d{3})?$", RegexOptions.CultureInvariant); }
        public static void WriteVersionMarker(string versionFolder, string backupSetId)
        {
            if (!Directory.Exists(versionFolder)) throw new DirectoryNotFoundException(versionFolder);
            // The id must be exactly 32 hex digits, the shape of Guid.ToString("N"). It is stored
            // lowercased, and any existing marker is overwritten.
            if (!Regex.IsMatch(backupSetId ?? "", @"^[a-fA-F0-9]{32}$")) throw new ArgumentException("backupSetId");
            File.WriteAllText(Path.Combine(versionFolder, MarkerFileName), "BackupStartManagedVersion=1\r\nBackupSetId=" + backupSetId.ToLowerInvariant() + "\r\n", new UTF8Encoding(false));
        }
        public static bool IsManagedVersionFolder(string path, string backupSetId)
        {
            // Any I/O or parse error yields false, so an unreadable marker makes the folder
            // unmanaged.
            try
            {
                if (!Directory.Exists(path) || !IsVersionFolderName(Path.GetFileName(path))) return false;
                string marker = Path.Combine(path, MarkerFileName);
                if (!File.Exists(marker)) return false;
                // Lines are trimmed and compared case-insensitively, and may appear in any order.
                // Both the version line and the set-id line must be present.
                string expected = "BackupSetId=" + (backupSetId ?? "").ToLowerInvariant();
                var lines = File.ReadAllLines(marker, Encoding.UTF8);
                return lines.Any(delegate(string line){ return string.Equals(line.Trim(), "BackupStartManagedVersion=1", StringComparison.OrdinalIgnoreCase); })
                    && lines.Any(delegate(string line){ return string.Equals(line.Trim(), expected, StringComparison.OrdinalIgnoreCase); });
            }
            catch { return false; }
        }
    }
}
