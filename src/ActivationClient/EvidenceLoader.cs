using System.Security.Cryptography;
using App.Validation;
using Inventory;

namespace ActivationClient;

/// <summary>
/// A loaded file: its bytes as evidence, how loading went, its SHA-256 and canonical path, and,
/// where the file system gives one, its exact identity for the broker.
/// </summary>
internal sealed record LoadedEvidence(
    EvidenceArtifact? Input,
    LookupOutcome OperationStatus,
    string Diagnostic,
    (string Sha256, string CanonicalPath) Identity,
    FileFingerprint? ExactIdentity);

/// <summary>
/// Loads a file as evidence: a bounded, regular, non-link file read within a timeout.
/// </summary>
internal sealed class EvidenceLoader
{
    private const int MaximumEvidenceBytes = 32 * 1024 * 1024;

    private readonly string? workingDirectory;

    /// <summary>
    /// Relative paths resolve against the working directory, or the process's when null.
    /// </summary>
    internal EvidenceLoader(string? workingDirectory)
    {
        this.workingDirectory = workingDirectory;
    }

    internal async Task<LoadedEvidence> LoadAsync(string path, TimeSpan timeout, CancellationToken cancellation)
    {
        TimeoutValidator.EnsureValidTimeout(timeout);
        string canonicalPath;
        FileInfo info;
        try
        {
            canonicalPath = Path.GetFullPath(workingDirectory is null ? path : Path.Combine(workingDirectory, path));
            info = new FileInfo(canonicalPath);
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return Failure(LookupOutcome.Malformed, exception.Message, path ?? string.Empty);
        }

        if (!info.Exists || (info.Attributes & (FileAttributes.Directory | FileAttributes.ReparsePoint)) != 0)
        {
            return Failure(LookupOutcome.Unavailable, "The file does not exist or is not a regular file.", canonicalPath);
        }

        if (info.Length > MaximumEvidenceBytes)
        {
            return Failure(LookupOutcome.Oversized, "The file is larger than 32 MiB.", canonicalPath);
        }

        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        limit.CancelAfter(timeout);
        byte[] content;
        try
        {
            using var stream = new FileStream(canonicalPath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.Asynchronous | FileOptions.SequentialScan);
            content = new byte[checked((int)stream.Length)];
            await stream.ReadExactlyAsync(content, limit.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return Failure(LookupOutcome.Cancelled, "Loading the file was cancelled or timed out.", canonicalPath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Failure(LookupOutcome.Unavailable, exception.Message, canonicalPath);
        }

        string sha256 = Convert.ToHexString(SHA256.HashData(content));
        var artifact = new EvidenceArtifact(Path.GetFileName(canonicalPath), content, "sha256:" + sha256);
        return new LoadedEvidence(artifact, LookupOutcome.Succeeded, string.Empty, (sha256, canonicalPath), ReadExactIdentity(canonicalPath, content.Length, info.LastWriteTimeUtc, sha256));
    }

    private static LoadedEvidence Failure(LookupOutcome outcome, string diagnostic, string path) =>
        new(null, outcome, diagnostic, (string.Empty, path), null);

    /// <summary>
    /// Volume serial and file index come from the open handle (Windows); where the system has no
    /// such call there is no exact identity.
    /// </summary>
    private static FileFingerprint? ReadExactIdentity(string path, long length, DateTime lastWriteUtc, string sha256)
    {
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (!VaultNative.GetFileInformationByHandle(stream.SafeFileHandle, out VaultNative.BY_HANDLE_FILE_INFORMATION handleInfo) || handleInfo.VolumeSerialNumber == 0)
            {
                return null;
            }

            string fileId = ((ulong)handleInfo.FileIndexHigh << 32 | handleInfo.FileIndexLow).ToString("X16");
            return new FileFingerprint(1, handleInfo.VolumeSerialNumber, fileId, length, new DateTimeOffset(lastWriteUtc, TimeSpan.Zero), sha256, DateTimeOffset.UtcNow);
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
