/*
 * Reads and writes size-bounded analytics files, refuses any path that runs through a reparse
 * point, and defines two records compared by value. EnsureDirectory walks a full path one segment
 * at a time, and the other helpers rely on it. GetBoundedFileInfo runs it before inspecting a
 * file. ReadFileBytesAsync runs that check before and after a read to catch a file that changed
 * mid-read. WriteFileBytesAsync runs it on the destination directory before writing a temporary
 * file, and on the final path after moving the file into place.
 */
using System.Linq;
using App.Serialization;

namespace ActivationClient;

internal static class SafeFileAccess
{
    /// <summary>
    /// No byte-order mark is emitted, and the second argument makes encoding throw on invalid text
    /// such as a lone surrogate instead of substituting a replacement character.
    /// </summary>
    private static readonly global::System.Text.UTF8Encoding StrictUtf8 = new(false, true);

    /// <summary>
    /// The limit counts encoded bytes, not characters: ten 'é' characters encode to 20 bytes and
    /// fail a limit of 15. The value is fully serialized and encoded before the size is checked.
    /// </summary>
    internal static byte[] EncodeBounded<T>(T value, int maxLength)
    {
        byte[] bytes = StrictUtf8.GetBytes(DocumentSerializer.Serialize<T>(value));
        if (bytes.Length > maxLength)
        {
            throw new global::System.IO.InvalidDataException("Anonymous analytics report exceeds the size limit.");
        }
        return bytes;
    }

    /// <summary>
    /// Checks every segment below the root, from the top down, so a reparse point anywhere on the
    /// way is caught; the root itself is not tested. For C:\data\logs the root is C:\ and the
    /// checks run on C:\data, then C:\data\logs. A segment that exists as a file passes the
    /// existence test and gets the same attribute check, so file paths work too.
    /// </summary>
    internal static void EnsureDirectory(string path, bool create)
    {
        string fullPath = global::System.IO.Path.GetFullPath(path);
        string root = global::System.IO.Path.GetPathRoot(fullPath) ?? throw new global::System.IO.InvalidDataException("Analytics location must have a rooted path.");
        string current = root;
        // RemoveEmptyEntries drops the empty piece a trailing separator would otherwise add.
        string[] segments = fullPath.Substring(root.Length).Split(global::System.IO.Path.DirectorySeparatorChar, global::System.StringSplitOptions.RemoveEmptyEntries);
        for (int index = 0; index < segments.Length; index++)
        {
            string segment = segments[index];
            current = global::System.IO.Path.Combine(current, segment);
            if (!global::System.IO.File.Exists(current) && !global::System.IO.Directory.Exists(current))
            {
                // With create false, a missing segment is an error, which is how callers demand
                // that the path already exist.
                if (!create)
                {
                    throw new global::System.IO.DirectoryNotFoundException("Analytics directory does not exist.");
                }
                // Creating one level at a time means each new directory gets its reparse check
                // before the next level is built under it.
                global::System.IO.Directory.CreateDirectory(current);
            }
            if ((global::System.IO.File.GetAttributes(current) & global::System.IO.FileAttributes.ReparsePoint) != 0)
            {
                throw new global::System.IO.InvalidDataException("Analytics paths must not contain reparse points.");
            }
        }
    }

    /// <summary>
    /// Accepts only an existing file that is not a directory or reparse point and holds 1 to
    /// maxLength bytes, so an empty file is rejected. Because EnsureDirectory walks the file path
    /// itself, a missing file surfaces as DirectoryNotFoundException from that walk rather than as
    /// the InvalidDataException below.
    /// </summary>
    internal static global::System.IO.FileInfo GetBoundedFileInfo(string path, int maxLength)
    {
        EnsureDirectory(path, false);
        global::System.IO.FileInfo info = new global::System.IO.FileInfo(path);
        if (!info.Exists || (info.Attributes & (global::System.IO.FileAttributes.Directory | global::System.IO.FileAttributes.ReparsePoint)) != 0 || info.Length < 1L || info.Length > maxLength)
        {
            throw new global::System.IO.InvalidDataException("Analytics file is not a bounded regular file.");
        }
        return info;
    }

    /// <summary>
    /// Takes a snapshot of the length and last-write time, reads exactly that many bytes, then
    /// repeats the full bounded check and compares. A file that was swapped, grown or rewritten
    /// between the check and the read is rejected.
    /// </summary>
    internal static async global::System.Threading.Tasks.Task<byte[]> ReadFileBytesAsync(string path, int maxLength, global::System.Threading.CancellationToken token)
    {
        global::System.IO.FileInfo info = GetBoundedFileInfo(path, maxLength);
        long length = info.Length;
        global::System.DateTime lastWriteUtc = info.LastWriteTimeUtc;
        using (global::System.IO.FileStream stream = new global::System.IO.FileStream(path, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.Read, 16384, global::System.IO.FileOptions.Asynchronous | global::System.IO.FileOptions.SequentialScan))
        {
            // length is at most maxLength, an int, so the checked cast cannot overflow here.
            byte[] buffer = new byte[checked((int)length)];
            // ReadExactlyAsync throws if the file ends before the buffer is full, which covers a
            // file truncated after the first check.
            await stream.ReadExactlyAsync(buffer, token).ConfigureAwait(false);
            global::System.IO.FileInfo current = GetBoundedFileInfo(path, maxLength);
            // stream.Length reflects the open handle, while current comes from a fresh lookup of
            // the path, so both are compared.
            if (current.Length != length || current.LastWriteTimeUtc != lastWriteUtc || stream.Length != length)
            {
                throw new global::System.IO.InvalidDataException("Analytics file changed during read.");
            }
            return buffer;
        }
    }

    /// <summary>
    /// Writes to a sibling file named path plus .tmp, then moves it over the destination, so the
    /// destination is replaced by one move rather than written in place. The destination directory
    /// must already exist and is not created. The method returns true on success; failures surface
    /// as exceptions.
    /// </summary>
    internal static async global::System.Threading.Tasks.Task<bool> WriteFileBytesAsync(string path, byte[] content, global::System.Threading.CancellationToken token)
    {
        // GetDirectoryName returns null for a root path, which is rejected here.
        string directory = global::System.IO.Path.GetDirectoryName(path) ?? throw new global::System.IO.InvalidDataException("Analytics destination directory is not rooted.");
        EnsureDirectory(directory, false);
        string tempPath = path + ".tmp";
        // FileMode.Create truncates any leftover temporary file.
        using (global::System.IO.FileStream stream = new global::System.IO.FileStream(tempPath, global::System.IO.FileMode.Create, global::System.IO.FileAccess.Write, global::System.IO.FileShare.None, 65536, global::System.IO.FileOptions.Asynchronous | global::System.IO.FileOptions.SequentialScan))
        {
            await stream.WriteAsync(content, token).ConfigureAwait(false);
            await stream.FlushAsync(token).ConfigureAwait(false);
            // The stream is closed before the move because its open handle, shared as
            // FileShare.None, would block it; the later dispose from using has no further effect.
            stream.Dispose();
            global::System.IO.File.Move(tempPath, path, true);
            // Walks the final path again after the move, so a reparse point at or on the way to
            // the destination still fails the call, though by then the file has already been
            // replaced.
            EnsureDirectory(path, false);
            return true;
        }
    }
}

/// <summary>
/// Immutable pair of a flag and a path, with equality and hashing over both fields; the constructor
/// accepts a null path.
/// </summary>
public sealed class PathChange : global::System.IEquatable<PathChange>
{
    private readonly bool added;

    private readonly string absolutePath;

    /// <summary>
    /// The class is sealed, so this value is the same for every instance and the contract check in
    /// Equals never separates two PathChange objects.
    /// </summary>
    private global::System.Type EqualityContract => typeof(PathChange);

    public bool Added
    {
        get
        {
            return added;
        }
        init
        {
            added = value;
        }
    }

    public string AbsolutePath
    {
        get
        {
            return absolutePath;
        }
        init
        {
            absolutePath = value;
        }
    }

    /// <summary>
    /// Produces text such as label { Added = True, AbsolutePath = C:\x }, using the fixed label
    /// appended below.
    /// </summary>
    public override string ToString()
    {
        global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();
        builder.Append("IsolatedHarnessFeatureRequest");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Added = ");
        builder.Append(Added.ToString());
        builder.Append(", ");
        builder.Append("AbsolutePath = ");
        builder.Append(AbsolutePath);
        return true;
    }

    public static bool operator !=(PathChange? left, PathChange? right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Reference equality comes first, so two nulls are equal; a null left operand against a
    /// non-null right is unequal, and otherwise Equals decides.
    /// </summary>
    public static bool operator ==(PathChange? left, PathChange? right)
    {
        if ((object?)left == (object?)right)
        {
            return true;
        }
        if (left is null)
        {
            return false;
        }
        return left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Folds the type, flag and path hashes with a fixed multiplier, wrapping on overflow in
        // the default unchecked context; a null path hashes to zero through the default comparer.
        return (global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(added)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(absolutePath);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as PathChange);
    }

    public bool Equals(PathChange? other)
    {
        if ((object)this == (object?)other)
        {
            return true;
        }
        if (other is not null && EqualityContract == other.EqualityContract)
        {
            return global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(added, other.added) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(absolutePath, other.absolutePath);
        }
        return false;
    }

    /// <summary>
    /// Copies both fields through the private constructor; the path string reference is shared.
    /// </summary>
    public PathChange Clone()
    {
        return new PathChange(this);
    }

    private PathChange(PathChange original)
    {
        added = original.added;
        absolutePath = original.absolutePath;
    }

    /// <summary>
    /// Lets callers write var (added, path) = change.
    /// </summary>
    public void Deconstruct(out bool added, out string absolutePath)
    {
        added = Added;
        absolutePath = AbsolutePath;
    }

    public PathChange(bool added, string? absolutePath)
    {
        this.added = added;
        this.absolutePath = absolutePath;
    }
}

/// <summary>
/// History entry whose public constructor rejects malformed provenance, so every instance built
/// that way holds version 1, a lowercase 64-digit hex id, a short printable source and a
/// zero-offset timestamp.
/// </summary>
public sealed class ReportRecord : global::System.IEquatable<ReportRecord>
{
    private readonly int schemaVersion;

    private readonly string reportId;

    private readonly string source;

    private readonly global::System.DateTimeOffset persistedAtUtc;

    private readonly ThreatAssessment result;

    private global::System.Type EqualityContract => typeof(ReportRecord);

    public ReportRecord(int schemaVersion, string reportId, string source, global::System.DateTimeOffset persistedAtUtc, ThreatAssessment result)
    {
        // All provenance rules share one condition and one message. The id must be 64 hex digits
        // in either case. The source must be non-blank, at most 128 characters and free of control
        // characters. A timestamp at +02:00 is rejected even when it names the same instant as a
        // UTC value.
        if (schemaVersion != 1 || string.IsNullOrWhiteSpace(reportId) || reportId.Length != 64 || reportId.Any(ch => !global::System.Uri.IsHexDigit(ch)) || string.IsNullOrWhiteSpace(source) || source.Length > 128 || source.Any(char.IsControl) || persistedAtUtc.Offset != global::System.TimeSpan.Zero)
        {
            throw new global::System.IO.InvalidDataException("Scan history entry contains malformed provenance.");
        }
        // The result is checked only after provenance passes and before any field is set.
        EvidenceArchive.ValidateRecord(result);
        this.schemaVersion = schemaVersion;
        // Lowercasing makes ids that differ only in case compare and hash equal.
        this.reportId = reportId.ToLowerInvariant();
        this.source = source;
        this.persistedAtUtc = persistedAtUtc;
        this.result = result;
    }

    public int SchemaVersion
    {
        get
        {
            return schemaVersion;
        }
    }

    public string ReportId
    {
        get
        {
            return reportId;
        }
    }

    public string Source
    {
        get
        {
            return source;
        }
    }

    public global::System.DateTimeOffset PersistedAtUtc
    {
        get
        {
            return persistedAtUtc;
        }
    }

    public ThreatAssessment Result
    {
        get
        {
            return result;
        }
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();
        builder.Append("ScanHistoryEntry");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        // Throws instead of overflowing the stack if appending Result recurses deeply.
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("SchemaVersion = ");
        builder.Append(SchemaVersion.ToString());
        builder.Append(", ");
        builder.Append("ReportId = ");
        builder.Append(ReportId);
        builder.Append(", ");
        builder.Append("Source = ");
        builder.Append(Source);
        builder.Append(", ");
        builder.Append("PersistedAtUtc = ");
        // DateTimeOffset.ToString uses the current culture, so this text can differ between
        // machines.
        builder.Append(PersistedAtUtc.ToString());
        builder.Append(", ");
        builder.Append("Result = ");
        builder.Append(Result);
        return true;
    }

    public static bool operator !=(ReportRecord? left, ReportRecord? right)
    {
        return !(left == right);
    }

    public static bool operator ==(ReportRecord? left, ReportRecord? right)
    {
        if ((object?)left == (object?)right)
        {
            return true;
        }
        if (left is null)
        {
            return false;
        }
        return left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Combines all five fields in declaration order; Result contributes through its default
        // comparer.
        return ((((global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(schemaVersion)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(reportId)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(source)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.DateTimeOffset>.Default.GetHashCode(persistedAtUtc)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<ThreatAssessment>.Default.GetHashCode(result);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ReportRecord);
    }

    public bool Equals(ReportRecord? other)
    {
        if ((object)this == (object?)other)
        {
            return true;
        }
        if (other is not null && EqualityContract == other.EqualityContract)
        {
            // Fields are compared in order with short-circuiting, Result last; DateTimeOffset
            // equality compares instants, and the constructor forces offset zero.
            return global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(schemaVersion, other.schemaVersion) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(reportId, other.reportId) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(source, other.source) && global::System.Collections.Generic.EqualityComparer<global::System.DateTimeOffset>.Default.Equals(persistedAtUtc, other.persistedAtUtc) && global::System.Collections.Generic.EqualityComparer<ThreatAssessment>.Default.Equals(result, other.result);
        }
        return false;
    }

    /// <summary>
    /// The private copy constructor skips validation because the source instance already passed it;
    /// Result is shared, not copied.
    /// </summary>
    public ReportRecord Clone()
    {
        return new ReportRecord(this);
    }

    private ReportRecord(ReportRecord original)
    {
        schemaVersion = original.schemaVersion;
        reportId = original.reportId;
        source = original.source;
        persistedAtUtc = original.persistedAtUtc;
        result = original.result;
    }
}
