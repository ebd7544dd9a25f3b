using App.Serialization;

namespace ActivationClient;

/// <summary>
/// Saved scan and look-up reports, one JSON document per report in one folder, bounded in count,
/// per-report size and total size.
/// </summary>
internal sealed class EvidenceArchive : IDisposable
{
    private readonly string directory;
    private readonly int maximumRecords;
    private readonly int maximumRecordBytes;
    private readonly int maximumTotalBytes;
    private readonly SemaphoreSlim gate = new(1, 1);
    private bool disposed;

    /// <summary>
    /// In a workspace the reports live in the application data folder.
    /// </summary>
    internal EvidenceArchive(Workspace workspace, int maximumRecords, int maximumRecordBytes, int maximumTotalBytes)
        : this(Path.Combine((workspace ?? throw new ArgumentNullException(nameof(workspace))).ApplicationDataPath, "reports"), maximumRecords, maximumRecordBytes, maximumTotalBytes)
    {
    }

    internal EvidenceArchive(string directory, int maximumRecords, int maximumRecordBytes, int maximumTotalBytes)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        if (maximumRecords < 1) throw new ArgumentOutOfRangeException(nameof(maximumRecords));
        if (maximumRecordBytes < 1) throw new ArgumentOutOfRangeException(nameof(maximumRecordBytes));
        if (maximumTotalBytes < maximumRecordBytes) throw new ArgumentOutOfRangeException(nameof(maximumTotalBytes));
        this.directory = Path.GetFullPath(directory);
        this.maximumRecords = maximumRecords;
        this.maximumRecordBytes = maximumRecordBytes;
        this.maximumTotalBytes = maximumTotalBytes;
    }

    /// <summary>
    /// A report holds a structurally sound result: defined states, no automatic response beyond
    /// an alert, and 1 to 256 real observations with unique ids and UTC times.
    /// </summary>
    internal static void ValidateRecord(ThreatAssessment result)
    {
        if (result is null || !Enum.IsDefined(result.OperationStatus) || !Enum.IsDefined(result.Coverage) || !Enum.IsDefined(result.Verdict)
            || !Enum.IsDefined(result.ResponseCeiling) || result.AutomaticResponseAuthorized
            || result.Evidence is null || result.Evidence.Count is < 1 or > 256
            || result.Evidence.Any(observation => observation is null || observation.IsDemonstration || string.IsNullOrWhiteSpace(observation.RootObservationId) || observation.ObservedAtUtc.Offset != TimeSpan.Zero)
            || result.Evidence.Select(observation => observation.RootObservationId).Distinct(StringComparer.Ordinal).Count() != result.Evidence.Count)
        {
            throw new InvalidDataException("The report result is malformed.");
        }
    }

    /// <summary>
    /// Writes the report under its id; returns false when that report is already saved.
    /// </summary>
    internal async Task<bool> SaveAsync(ReportRecord record, CancellationToken cancellation)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        ArgumentNullException.ThrowIfNull(record);
        byte[] content = SafeFileAccess.EncodeBounded(record, maximumRecordBytes);
        await gate.WaitAsync(cancellation).ConfigureAwait(false);
        try
        {
            SafeFileAccess.EnsureDirectory(directory, true);
            string path = Path.Combine(directory, record.ReportId + ".json");
            if (File.Exists(path))
            {
                return false;
            }

            FileInfo[] existing = new DirectoryInfo(directory).GetFiles("*.json");
            if (existing.Length >= maximumRecords || existing.Sum(file => file.Length) > maximumTotalBytes - content.Length)
            {
                throw new InvalidOperationException("The report archive is full.");
            }

            return await SafeFileAccess.WriteFileBytesAsync(path, content, cancellation).ConfigureAwait(false);
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Reads every saved report, newest first; a malformed report fails the read.
    /// </summary>
    internal async Task<IReadOnlyList<ReportRecord>> LoadAsync(CancellationToken cancellation)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        if (!Directory.Exists(directory))
        {
            return Array.Empty<ReportRecord>();
        }

        var records = new List<ReportRecord>();
        foreach (string path in Directory.EnumerateFiles(directory, "*.json").Take(maximumRecords + 1))
        {
            if (records.Count == maximumRecords)
            {
                throw new InvalidDataException("The report archive holds more reports than its limit.");
            }

            byte[] content = await SafeFileAccess.ReadFileBytesAsync(path, maximumRecordBytes, cancellation).ConfigureAwait(false);
            records.Add(DocumentSerializer.Deserialize<ReportRecord>(new System.Text.UTF8Encoding(false, true).GetString(content)));
        }

        return records.OrderByDescending(record => record.PersistedAtUtc).ToArray();
    }

    public void Dispose()
    {
        disposed = true;
    }
}
