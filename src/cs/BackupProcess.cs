namespace BackupStart {
    internal sealed class BackupResult { public bool Success; public string Message; public string VersionPath; }

    internal sealed class RetentionResult { public int Deleted; public int Unmanaged; }
}
