/*
 * Tracks per-target scan progress for a batch and turns it into report rows. Acquire registers a
 * target under a normalized key and returns a handle; the handle's Record methods set hash, hex or
 * YARA flags on that entry; Snapshot converts every entry into a ScanReport. All reads and writes
 * of the entries happen under one lock, and the handle holds only the key, not the entry.
 */
using App.Resources;

namespace ActivationClient;

internal sealed record ScanReport(
    string TargetType,
    string DisplayName,
    int? ProcessId,
    string FilePath,
    string HexResult,
    string YaraResult,
    string Status,
    string FailureReason)
{
    /// <summary>
    /// Alias for the shared hash/hex column described on ToReport.
    /// </summary>
    public string HashResult => HexResult;
}

internal sealed partial class ResultCache
{
    private const int MaximumFailureReasonLength = 512;
    private readonly int maxEntries;
    private readonly object syncRoot = new object();
    /// <summary>
    /// Keys compare case-insensitively, so paths differing only in letter case share one entry.
    /// </summary>
    private readonly Dictionary<string, CacheEntry> entries = new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

    internal ResultCache(int maxEntries = 10_000)
    {
        // Zero or negative capacity is rejected; the default is 10,000 entries.
        if (maxEntries <= 0)
        {
            throw new ArgumentOutOfRangeException(EncryptedStrings.Lookup(9617));
        }
        this.maxEntries = maxEntries;
    }

    private sealed partial class CacheEntry
    {
        /// <summary>
        /// Flags only ever switch on through Apply, so a step once completed, disabled or failed
        /// stays so; the failed flag is shared by all three steps.
        /// </summary>
        private bool hashDisabled;
        private bool hashCompleted;
        private bool hexDisabled;
        private bool hexCompleted;
        private bool yaraDisabled;
        private bool yaraCompleted;
        private bool failed;
        private string failureReason = "";
        private readonly LaunchTarget target;

        internal CacheEntry(LaunchTarget target)
        {
            this.target = target;
        }

        private static string DescribeStatus(bool disabled, bool completed, bool failed)
        {
            // Order matters: completed outranks disabled, which outranks failed, so a disabled
            // step shows Disabled by user even when the shared failed flag is set.
            if (completed)
            {
                return "Completed";
            }
            if (disabled)
            {
                return "Disabled by user";
            }
            if (failed)
            {
                return "Failed";
            }
            return "Queued";
        }

        /// <summary>
        /// Hash and hex results share one column, since a batch runs in one of the two modes. The
        /// overall status is Failed once any step failed, Completed once any step was recorded,
        /// and Queued before that.
        /// </summary>
        internal ScanReport ToReport()
        {
            bool recorded = hashDisabled | hashCompleted | hexDisabled | hexCompleted | yaraDisabled | yaraCompleted;
            return new ScanReport(
                target.TargetType,
                target.DisplayName,
                target.ProcessId,
                target.FilePath,
                DescribeStatus(hashDisabled | hexDisabled, hashCompleted | hexCompleted, failed),
                DescribeStatus(yaraDisabled, yaraCompleted, failed),
                failed ? DescribeStatus(false, false, true) : DescribeStatus(false, recorded, false),
                failureReason);
        }

        internal void Apply(ScanKind kind, bool disabled, bool completed, bool failed, string reason)
        {
            switch (kind)
            {
                case ScanKind.Hash:
                    hashDisabled |= disabled;
                    hashCompleted |= completed;
                    break;
                case ScanKind.Hex:
                    hexDisabled |= disabled;
                    hexCompleted |= completed;
                    break;
                case ScanKind.Yara:
                    yaraDisabled |= disabled;
                    yaraCompleted |= completed;
                    break;
            }
            this.failed |= failed;
            // Empty reasons leave the stored one intact, so the last non-empty reason wins.
            if (reason.Length > 0)
            {
                failureReason = reason;
            }
        }
    }

    internal sealed class ResultHandle
    {
        private readonly string key;
        private readonly ResultCache cache;
        internal ResultHandle(ResultCache cache, string key)
        {
            this.cache = cache;
            this.key = key;
        }

        internal void RecordHash(bool disabled, bool completed, bool failed, string reason) => cache.Record(key, ScanKind.Hash, disabled, completed, failed, reason);
        internal void RecordHex(bool disabled, bool completed, bool failed, string reason) => cache.Record(key, ScanKind.Hex, disabled, completed, failed, reason);
        internal void RecordYara(bool disabled, bool completed, bool failed, string reason) => cache.Record(key, ScanKind.Yara, disabled, completed, failed, reason);
    }

    internal ResultHandle Acquire(LaunchTarget request)
    {
        ArgumentNullException.ThrowIfNull(request, "request");
        string key = BuildKey(request);
        object syncRoot = this.syncRoot;
        lock (syncRoot)
        {
            if (!entries.TryGetValue(key, out CacheEntry? evidence))
            {
                // Capacity is checked only for new keys; acquiring an existing target again
                // returns another handle to the same entry.
                if (entries.Count >= maxEntries)
                {
                    throw new InvalidOperationException($"Too many scan operations are active. Retry after existing scans complete. Maximum: {maxEntries.ToString(EncryptedStrings.Lookup(802))}.");
                }
                evidence = new CacheEntry(request);
                entries.Add(key, evidence);
            }
            return new ResultHandle(this, key);
        }
    }

    internal ScanReport[] Snapshot()
    {
        object syncRoot = this.syncRoot;
        lock (syncRoot)
        {
            // Reports are built inside the lock, so each row reflects one consistent state of its
            // entry.
            return entries.Values.Select((CacheEntry evidence) => evidence.ToReport()).ToArray();
        }
    }

    private void Record(string key, ScanKind kind, bool disabled, bool completed, bool failed, string reason)
    {
        object syncRoot = this.syncRoot;
        lock (syncRoot)
        {
            // Records for a key without an entry are ignored.
            if (entries.TryGetValue(key, out CacheEntry? evidence))
            {
                evidence.Apply(kind, disabled, completed, failed, NormalizeReason(reason));
            }
        }
    }

    private static string BuildKey(LaunchTarget request)
    {
        string text = request.FilePath?.Trim() ?? "";
        string text2;
        try
        {
            // If the path cannot be made absolute, the trimmed text is used as it is.
            text2 = Path.GetFullPath(text);
        }
        catch
        {
            text2 = text;
        }
        // Example: type File, no process id and path " C:\a.exe " give File||C:\a.exe.
        return request.TargetType + "|" + (request.ProcessId?.ToString() ?? "") + "|" + text2;
    }

    private static string NormalizeReason(string reason)
    {
        // Null becomes empty; trimmed reasons are capped at 512 characters, the value of
        // MaximumFailureReasonLength.
        string text = reason?.Trim() ?? "";
        if (text.Length > 512)
        {
            return text[..512];
        }
        return text;
    }

    private enum ScanKind
    {
        Hash,
        Hex,
        Yara
    }
}
