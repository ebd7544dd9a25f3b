/*
 * Keeps user-provided, alert-only indicators on disk as one serialized document per indicator, in
 * one directory per QueryFormat, each file named from a SHA-256 hash of its kind and value.
 * LoadAsync and ScanSnapshotAsync read every document and reject any whose kind, filename or
 * identity disagrees with its location, while MeasureUsage only sums file sizes. AddAsync and
 * AddBatchAsync encode documents first, then take a named semaphore derived from the directory
 * set, recheck the count and byte ceilings against disk, and write. An existing file holding the
 * same kind and value counts as unchanged rather than as an error. RemoveAsync scans the
 * directories for a matching ID and deletes the first such file.
 */
using System.Security.Cryptography;
using System.Text;
using App.Resources;
using App.Serialization;

namespace ActivationClient;

/// <summary>
/// Owns the local indicator directories, one per indicator kind, under shared count and byte ceilings.
/// Cross-process batch writers serialize through one named semaphore.
/// </summary>
public sealed class DocumentStore : IDisposable
{
    /// <summary>
    /// Per-document size limit, passed to every size check, encode and read, so no single file can
    /// exceed 16 KiB.
    /// </summary>
    private const int MaximumIndicatorDocumentBytes = 16 * 1024;

    /// <summary>
    /// Fixed map from indicator kind to its directory; a kind outside these five keys throws
    /// KeyNotFoundException wherever it is indexed.
    /// </summary>
    private readonly IReadOnlyDictionary<QueryFormat, string> DirectoriesByKind;
    private readonly int MaximumIndicatorCount;
    private readonly int MaximumTotalBytes;
    /// <summary>
    /// Derived from the directory paths, so every store over the same directories builds the same
    /// semaphore name and shares one gate across processes.
    /// </summary>
    private readonly string EncodingLockName;
    /// <summary>
    /// Only read by the public methods; Dispose releases nothing else, because each semaphore
    /// handle belongs to a short-lived lease.
    /// </summary>
    private bool Disposed;

    public DocumentStore(Workspace locations, int maximumIndicatorCount = 256, int maximumTotalBytes = 4 * 1024 * 1024)
    {
        ArgumentNullException.ThrowIfNull(locations, nameof(locations));
        // Accepted count ceiling is 1 to 1024 documents; larger values would also exceed the
        // 1024-entry batch cap in AddBatchAsync.
        if (maximumIndicatorCount < 1 || maximumIndicatorCount > 1024) throw new ArgumentOutOfRangeException(nameof(maximumIndicatorCount));
        // Accepted byte ceiling is 128 bytes to 16 MiB, which keeps every running total within int
        // range.
        if (maximumTotalBytes < 128 || maximumTotalBytes > 16 * 1024 * 1024) throw new ArgumentOutOfRangeException(nameof(maximumTotalBytes));
        // AreaPath uses Single, so the workspace must contain exactly one entry for each of these
        // five areas or construction throws.
        DirectoriesByKind = new Dictionary<QueryFormat, string>
        {
            [QueryFormat.Md5] = AreaPath(locations, Area.FileIndicators),
            [QueryFormat.Sha1] = AreaPath(locations, Area.BlockedDownloadUrls),
            [QueryFormat.Sha256] = AreaPath(locations, Area.DownloadHosts),
            [QueryFormat.Hex] = AreaPath(locations, Area.UserActivityHosts),
            [QueryFormat.Yara] = AreaPath(locations, Area.TelemetryHosts)
        };
        MaximumIndicatorCount = maximumIndicatorCount;
        MaximumTotalBytes = maximumTotalBytes;
        // Sorting ignoring case before joining makes the fingerprint independent of dictionary
        // order and path casing.
        string directoryFingerprint = string.Join(
            ";",
            DirectoriesByKind.Values.Order(StringComparer.OrdinalIgnoreCase));
        // The Local\ prefix scopes the named semaphore to the current session; the first 32 hex
        // characters keep 16 bytes of the hash.
        EncodingLockName = @"Local\SyviRio.Free.DetectionLibrary." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(directoryFingerprint))).Substring(0, 32);
    }

    /// <summary>
    /// Reads every indicator, enforcing the snapshot-wide byte ceiling before each payload read and the count ceiling after it.
    /// </summary>
    public async Task<IReadOnlyList<Indicator>> LoadAsync(CancellationToken Cancellation)
    {
        ObjectDisposedException.ThrowIf(Disposed, this);
        List<Indicator> Indicators = new();
        HashSet<string> Identifiers = new(StringComparer.Ordinal);
        HashSet<string> Destinations = new(StringComparer.Ordinal);
        // Running total across all directories, so the byte ceiling applies to the whole snapshot,
        // not to each kind.
        int TotalBytes = 0;
        foreach ((QueryFormat Kind, string Directory) in DirectoriesByKind)
        {
            // A missing directory means no indicators of that kind rather than an error.
            if (!System.IO.Directory.Exists(Directory)) continue;
            SafeFileAccess.EnsureDirectory(Directory, false);
            foreach (string Path in EnumerateSnapshotFiles(Directory))
            {
                Cancellation.ThrowIfCancellationRequested();
                FileInfo Info = SafeFileAccess.GetBoundedFileInfo(Path, MaximumIndicatorDocumentBytes);
                // Inside checked, both the long-to-int cast and the addition throw
                // OverflowException instead of wrapping.
                checked
                {
                    TotalBytes += (int)Info.Length;
                }
                // Checked before deserializing, so with the default 4 MiB ceiling a file that
                // lifts the total to 4,194,305 bytes is never parsed.
                if (TotalBytes > MaximumTotalBytes) throw new InvalidDataException("The indicator snapshot exceeds its total byte ceiling.");
                SchemaOption Document = await ReadAsync(Path, Cancellation).ConfigureAwait(false);
                // A file must live in its kind's directory under the name recomputed from its own
                // kind and value, and both its ID and its kind:value pair must be new.
                if (Document.Kind != Kind || !System.IO.Path.GetFileName(Path).Equals(FileName(Document.Kind, Document.Value), StringComparison.OrdinalIgnoreCase)
                    || !Identifiers.Add(Document.Id)
                    || !Destinations.Add($"{Document.Kind}:{Document.Value}")) throw new InvalidDataException("The indicator snapshot contains a stale filename, kind/value mismatch, or duplicate identity.");
                Indicators.Add(Document.ToOptionRecord());
                // Checked after the add, so with a ceiling of 256 the 257th document is read and
                // then rejected; enumeration yields at most 257 files per directory.
                if (Indicators.Count > MaximumIndicatorCount) throw new InvalidDataException("The indicator snapshot exceeds its count ceiling.");
            }
        }
        // Sorting by kind, then ordinal value, makes the result independent of directory and file
        // enumeration order.
        return Indicators.OrderBy(Indicator => Indicator.Kind).ThenBy(Indicator => Indicator.Value, StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// Publishes one indicator. Exact duplicates are idempotent; different payloads under one filename are rejected.
    /// </summary>
    public async Task<PathChange> AddAsync(Indicator Indicator, CancellationToken Cancellation)
    {
        ObjectDisposedException.ThrowIf(Disposed, this);
        ArgumentNullException.ThrowIfNull(Indicator, nameof(Indicator));
        // Only user-provided, alert-only indicators pass, matching the flags written into every
        // document below.
        if (!Indicator.IsUserProvided || Indicator.ResponseCeiling != AlertMode.AlertOnly)
            throw new InvalidDataException("Only alert-only, user-provided indicators may be added.");
        string Directory = DirectoriesByKind[Indicator.Kind];
        SafeFileAccess.EnsureDirectory(Directory, true);
        // Encoded before the semaphore is taken, so an oversize document fails without holding the
        // cross-process gate.
        byte[] Content = SafeFileAccess.EncodeBounded(new SchemaOption(1, Indicator.Id, Indicator.Kind, Indicator.Value, true, AlertMode.AlertOnly), MaximumIndicatorDocumentBytes);
        string Destination = System.IO.Path.Combine(Directory, FileName(Indicator.Kind, Indicator.Value));
        using IDisposable ExclusiveWrite = await AcquireExclusiveWriteAsync(Cancellation).ConfigureAwait(false);
        // Matching kind and value makes the call idempotent; the stored ID is not compared here,
        // unlike in AddBatchAsync.
        if (File.Exists(Destination))
        {
            SchemaOption Existing = await ReadAsync(Destination, Cancellation).ConfigureAwait(false);
            if (Existing.Kind != Indicator.Kind || !Existing.Value.Equals(Indicator.Value, StringComparison.Ordinal)) throw new InvalidDataException("A filename collision contains a different indicator.");
            return new PathChange(false, Destination);
        }

        // MeasureUsage only sums sizes and does not parse documents, so this path does not see a
        // stale or mismatched file the way the batch snapshot would.
        StorageUsage Usage = MeasureUsage(Cancellation);
        // Subtracting from the ceiling avoids overflow: with a 4,194,304-byte ceiling and 300
        // bytes of content, existing files may total at most 4,194,004 bytes.
        if (Usage.Count >= MaximumIndicatorCount || Usage.Bytes > MaximumTotalBytes - Content.Length) throw new InvalidOperationException("The indicator batch would exceed the library count or byte ceiling.");
        bool Created = await SafeFileAccess.WriteFileBytesAsync(Destination, Content, Cancellation).ConfigureAwait(false);
        // False means the file was not created by this write, so whatever now occupies the name
        // must hold the same indicator.
        if (!Created)
        {
            SchemaOption CreatedWinner = await ReadAsync(Destination, Cancellation).ConfigureAwait(false);
            if (CreatedWinner.Kind != Indicator.Kind || !CreatedWinner.Value.Equals(Indicator.Value, StringComparison.Ordinal)) throw new InvalidDataException("A deterministic indicator filename changed memberships during the batch.");
        }
        return new PathChange(Created, Destination);
    }

    /// <summary>
    /// Publishes a mixed-kind indicator set under the exclusive write gate after one snapshot validation. If a write fails, the files created by this batch are deleted again in reverse order.
    /// </summary>
    public async Task<IReadOnlyList<PathChange>> AddBatchAsync(IEnumerable<Indicator> Indicators, CancellationToken Cancellation)
    {
        ObjectDisposedException.ThrowIf(Disposed, this);
        ArgumentNullException.ThrowIfNull(Indicators, nameof(Indicators));
        List<PendingWrite> Pending = new();
        // Ignores case because filenames are compared ignoring case everywhere else in the store.
        HashSet<string> Destinations = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> IdDestinations = new(StringComparer.Ordinal);
        int RequestedCount = 0;
        foreach (Indicator Indicator in Indicators)
        {
            Cancellation.ThrowIfCancellationRequested();
            // Counts every entry, including nulls and duplicates, so the 1024 cap holds regardless
            // of the configured ceiling.
            RequestedCount = checked(RequestedCount + 1);
            if (RequestedCount > 1024) throw new InvalidOperationException("One indicator batch may not exceed 1024 entries.");
            if (Indicator is null || !Indicator.IsUserProvided || Indicator.ResponseCeiling != AlertMode.AlertOnly)
                throw new InvalidDataException("Only alert-only, user-provided indicators may be added.");
            SchemaOption Document = new(1, Indicator.Id, Indicator.Kind, Indicator.Value, true, AlertMode.AlertOnly);
            byte[] Content = SafeFileAccess.EncodeBounded(Document, MaximumIndicatorDocumentBytes);
            string Path = System.IO.Path.Combine(DirectoriesByKind[Indicator.Kind], FileName(Indicator.Kind, Indicator.Value));
            // The same ID may repeat only when it maps to the same file; an ID pointing at two
            // different kind:value pairs is rejected.
            if (IdDestinations.TryAdd(Indicator.Id, Path) == false && !IdDestinations[Indicator.Id].Equals(Path, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Two different indicators share one deterministic ID.");
            // Duplicate destinations collapse to the first occurrence, so Results holds one entry
            // per distinct file, in input order.
            if (Destinations.Add(Path)) Pending.Add(new PendingWrite(Document, Content, Path));
        }
        using IDisposable ExclusiveWrite = await AcquireExclusiveWriteAsync(Cancellation).ConfigureAwait(false);
        // Read under the gate so the collision, ID and ceiling checks below see the disk as it
        // will be when writing starts.
        StoreSnapshot Snapshot = await ScanSnapshotAsync(Cancellation).ConfigureAwait(false);
        List<PathChange> Results = new(Pending.Count);
        List<PendingWrite> Missing = new(Pending.Count);
        int MissingBytes = 0;
        foreach (PendingWrite Entry in Pending)
        {
            // Rejects an ID that a different file on disk already uses, even though this batch's
            // own target file is absent.
            if (Snapshot.Ids.TryGetValue(Entry.Document.Id, out string? ExistingPath) && !ExistingPath.Equals(Entry.Destination, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("A deterministic indicator ID already belongs to another filename.");
            if (Snapshot.Documents.TryGetValue(Entry.Destination, out SchemaOption? Existing))
            {
                if (Existing.Kind != Entry.Document.Kind || !Existing.Value.Equals(Entry.Document.Value, StringComparison.Ordinal))
                    throw new InvalidDataException("A filename collision contains a different indicator.");
                Results.Add(new PathChange(false, Entry.Destination));
            }
            else
            {
                Missing.Add(Entry);
                MissingBytes = checked(MissingBytes + Entry.Content.Length);
                // Recorded as created for now; the write loop flips it to false if another writer
                // got there first.
                Results.Add(new PathChange(true, Entry.Destination));
            }
        }
        // With a 256-document ceiling and 3 new files, the snapshot may hold at most 253
        // documents; the subtraction form avoids overflow.
        if (Snapshot.Count > MaximumIndicatorCount - Missing.Count || Snapshot.Bytes > MaximumTotalBytes - MissingBytes) throw new InvalidOperationException("The indicator batch would exceed the library count or byte ceiling.");
        // Holds only files this batch actually created, so rollback never deletes documents that
        // existed before it.
        List<string> Published = new(Missing.Count);
        try
        {
            foreach (PendingWrite Entry in Missing)
            {
                Cancellation.ThrowIfCancellationRequested();
                bool Created = await SafeFileAccess.WriteFileBytesAsync(
                    Entry.Destination,
                    Entry.Content,
                    Cancellation).ConfigureAwait(false);
                if (Created) Published.Add(Entry.Destination);
                else
                {
                    SchemaOption Winner = await ReadAsync(Entry.Destination, Cancellation).ConfigureAwait(false);
                    if (Winner.Kind != Entry.Document.Kind || !Winner.Value.Equals(Entry.Document.Value, StringComparison.Ordinal)) throw new InvalidDataException("A deterministic indicator filename changed memberships during the batch.");
                    // Destinations are unique ignoring case within the batch, so exactly one
                    // result matches this path.
                    int Index = Results.FindIndex(Result => Result.AbsolutePath.Equals(Entry.Destination, StringComparison.OrdinalIgnoreCase));
                    Results[Index] = new PathChange(false, Entry.Destination);
                }
            }
            return Results;
        }
        catch (Exception Failure)
        {
            List<Exception> RollbackFailures = new();
            // Deletes newest first, and keeps going after a failed delete so every remaining file
            // still gets an attempt.
            foreach (string Path in Published.AsEnumerable().Reverse())
            {
                try
                {
                    SafeFileAccess.EnsureDirectory(Path, false);
                    if (File.Exists(Path)) File.Delete(Path);
                }
                catch (Exception RollbackFailure)
                {
                    RollbackFailures.Add(RollbackFailure);
                }
            }
            // The original failure comes first in the aggregate, followed by each rollback
            // failure; otherwise the original exception is rethrown unchanged.
            if (RollbackFailures.Count > 0) throw new AggregateException("An ambiguous indicator batch may have left already-published idempotent hits.", new[] { Failure }.Concat(RollbackFailures));
            throw;
        }
    }

    /// <summary>
    /// Deletes the first stored indicator whose ID matches exactly.
    /// </summary>
    public async Task<bool> RemoveAsync(string Id, CancellationToken Cancellation)
    {
        ObjectDisposedException.ThrowIf(Disposed, this);
        // An ID must be non-blank, at most 128 characters, free of control characters and without
        // leading or trailing whitespace.
        if (string.IsNullOrWhiteSpace(Id) || Id.Length > 128 || Id.Any(char.IsControl) || Id != Id.Trim())
            throw new InvalidDataException(EncryptedStrings.Lookup(10250));
        // Returns on the first match in directory order, then by filename ignoring case; any later
        // document with the same ID is left in place.
        foreach (string Directory in DirectoriesByKind.Values)
        {
            if (!System.IO.Directory.Exists(Directory)) continue;
            SafeFileAccess.EnsureDirectory(Directory, false);
            foreach (string Path in EnumerateSnapshotFiles(Directory))
            {
                Cancellation.ThrowIfCancellationRequested();
                // Every file is parsed, so a malformed document throws and ends the search before
                // later files are checked.
                SchemaOption Document = await ReadAsync(Path, Cancellation).ConfigureAwait(false);
                if (Document.Id.Equals(Id, StringComparison.Ordinal))
                {
                    SafeFileAccess.EnsureDirectory(Path, false);
                    File.Delete(Path);
                    return true;
                }
            }
        }
        return false;
    }

    private async Task<IDisposable> AcquireExclusiveWriteAsync(CancellationToken Cancellation)
    {
        // Creates the named semaphore with one slot, or opens the existing one when another
        // process already holds that name.
        Semaphore Gate = new(1, 1, EncodingLockName);
        try
        {
            // The blocking wait runs on the thread pool; a signalled semaphore is acquired by
            // WaitAny, and when both handles are signalled the lower index, the gate, wins.
            int Signal = await Task.Run(() => WaitHandle.WaitAny(new[] { Gate, Cancellation.WaitHandle }, TimeSpan.FromSeconds(10)), CancellationToken.None).ConfigureAwait(false);
            if (Signal == 0) return new SemaphoreLease(Gate);
            if (Signal == 1) throw new OperationCanceledException(Cancellation);
            // Any other result is WaitHandle.WaitTimeout after ten seconds.
            throw new TimeoutException("Another detection-library write remained open for ten seconds.");
        }
        catch
        {
            // Releases only the handle; the slot is not released, because on these paths it was
            // never acquired.
            Gate.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Owns one acquired semaphore slot together with its handle until disposed.
    /// </summary>
    private sealed class SemaphoreLease : IDisposable
    {
        private Semaphore? Gate;
        public SemaphoreLease(Semaphore Gate) { this.Gate = Gate; }
        public void Dispose()
        {
            // The exchange makes a second Dispose a no-op, so the slot is never released twice.
            Semaphore? Item = Interlocked.Exchange(ref Gate, null);
            if (Item is null) return;
            // Releasing before disposing frees the slot for other processes before this handle
            // closes.
            Item.Release();
            Item.Dispose();
        }
    }

    /// <summary>
    /// Gives the count and byte totals without parsing any document, stopping once either ceiling
    /// is passed.
    /// </summary>
    private StorageUsage MeasureUsage(CancellationToken Cancellation)
    {
        int Count = 0;
        int Total = 0;
        foreach (string Directory in DirectoriesByKind.Values)
        {
            if (!System.IO.Directory.Exists(Directory)) continue;
            SafeFileAccess.EnsureDirectory(Directory, false);
            foreach (string Path in EnumerateSnapshotFiles(Directory))
            {
                Cancellation.ThrowIfCancellationRequested();
                FileInfo Info = SafeFileAccess.GetBoundedFileInfo(Path, MaximumIndicatorDocumentBytes);
                checked
                {
                    Count++;
                    Total += (int)Info.Length;
                }
                if (Count > MaximumIndicatorCount || Total > MaximumTotalBytes) throw new InvalidDataException("The indicator snapshot exceeds its count or byte ceiling.");
            }
        }
        return new StorageUsage(Count, Total);
    }

    /// <summary>
    /// Validates each document like LoadAsync, but also returns the documents by path and the IDs
    /// with their paths for the batch checks.
    /// </summary>
    private async Task<StoreSnapshot> ScanSnapshotAsync(CancellationToken Cancellation)
    {
        Dictionary<string, SchemaOption> Documents = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> Identifiers = new(StringComparer.Ordinal);
        int Count = 0;
        int Bytes = 0;
        foreach ((QueryFormat Kind, string Directory) in DirectoriesByKind)
        {
            if (!System.IO.Directory.Exists(Directory)) continue;
            SafeFileAccess.EnsureDirectory(Directory, false);
            foreach (string Path in EnumerateSnapshotFiles(Directory))
            {
                Cancellation.ThrowIfCancellationRequested();
                FileInfo Info = SafeFileAccess.GetBoundedFileInfo(Path, MaximumIndicatorDocumentBytes);
                checked
                {
                    Count++;
                    Bytes += (int)Info.Length;
                }
                // Unlike the pre-read helper above, this scan is only invoked after AddBatchAsync has acquired the exclusive write gate.
                if (Count > MaximumIndicatorCount || Bytes > MaximumTotalBytes) throw new InvalidDataException("The indicator snapshot exceeds its count or byte ceiling.");
                SchemaOption Document = await ReadAsync(Path, Cancellation).ConfigureAwait(false);
                if (Document.Kind != Kind || !System.IO.Path.GetFileName(Path).Equals(FileName(Document.Kind, Document.Value), StringComparison.OrdinalIgnoreCase)
                    || !Documents.TryAdd(Path, Document) || !Identifiers.TryAdd(Document.Id, Path)) throw new InvalidDataException("The indicator snapshot contains a stale filename, kind/value mismatch, or duplicate identity.");
            }
        }
        return new StoreSnapshot(Count, Bytes, Documents, Identifiers);
    }

    private static async Task<SchemaOption> ReadAsync(string Path, CancellationToken Cancellation)
    {
        byte[] Content = await SafeFileAccess.ReadFileBytesAsync(Path, MaximumIndicatorDocumentBytes, Cancellation).ConfigureAwait(false);
        // The throwing UTF-8 decoder rejects invalid byte sequences instead of substituting
        // replacement characters.
        return DocumentSerializer.Deserialize<SchemaOption>(new UTF8Encoding(false, true).GetString(Content));
    }

    /// <summary>
    /// Sorting makes the same subset of files appear on every call, and the extra one lets callers
    /// detect that the count ceiling was passed.
    /// </summary>
    private IEnumerable<string> EnumerateSnapshotFiles(string Directory)
    {
        // An attacker must not be able to force unbounded work by creating inert files next to the
        // final count ceiling.
        return System.IO.Directory.EnumerateFiles(Directory, "*")
            .OrderBy(Path => Path, StringComparer.OrdinalIgnoreCase)
            .Take(MaximumIndicatorCount + 1);
    }

    /// <summary>
    /// Deterministic, so the same kind and value always map to the same 64-character lowercase hex
    /// name followed by a fixed suffix.
    /// </summary>
    private static string FileName(QueryFormat Kind, string Value)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{Kind}:{Value}"))).ToLowerInvariant() + EncryptedStrings.Lookup(9763);
    }

    private static string AreaPath(Workspace workspace, Area area)
    {
        // Single throws InvalidOperationException when the area has no entry or more than one.
        return workspace.Entries.Single(Entry => Entry.Area == area).AbsolutePath;
    }

    private sealed record StorageUsage(int Count, int Bytes);
    /// <summary>
    /// Documents is keyed by path ignoring case, and Ids maps each ID to its path by ordinal
    /// comparison.
    /// </summary>
    private sealed record StoreSnapshot(int Count, int Bytes, IReadOnlyDictionary<string, SchemaOption> Documents, IReadOnlyDictionary<string, string> Ids);
    private sealed record PendingWrite(SchemaOption Document, byte[] Content, string Destination);

    public void Dispose()
    {
        // Only sets the flag that makes later public calls throw ObjectDisposedException; no
        // handles are held between calls.
        Disposed = true;
    }
}
