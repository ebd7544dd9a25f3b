/*
 * Answers SHA256 reputation lookups synchronously and returns the answer as a completed task. Each
 * call first checks disposal, the timeout and that the digest is exactly 64 hex characters. Then a
 * cancelled token yields a Cancelled result, and a registry hit yields a match labelled with the
 * entry Id and freshly built metadata. Anything else, including having no registry, yields a
 * non-matching success that carries the static seed metadata.
 */
using System.Buffers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ActivationClient;

/// <summary>
/// Looks up normalized SHA256 digests in an optional indicator registry. An unknown SHA256 is a defined
/// negative result that carries the metadata of the embedded empty seed.
/// </summary>
public sealed class ReputationClient : ISha256Lookup, IDisposable
{
    /// <summary>
    /// Built once for the type, its content hash is the uppercase hex SHA256 of the UTF-8 bytes of
    /// SeedJson, so editing that string changes the reported hash.
    /// </summary>
    private static readonly DatasetMetadata s_seed = new(
        "malwareinfo.free-reputation.v1",
        "EmbeddedEmptySeed",
        "embedded-empty-v1",
        "1",
        Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(SeedJson))),
        DateTimeOffset.Parse("2026-08-20T00:00:00Z", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal));

    private const string SeedJson = "{\"schema\":\"malwareinfo.free-reputation.v1\",\"source\":\"EmbeddedEmptySeed\",\"generation\":\"embedded-empty-v1\",\"version\":\"1\",\"updatedAtUtc\":\"2026-08-20T00:00:00Z\",\"entries\":[]}";

    /// <summary>
    /// Null when the public constructor is used, so every valid, uncancelled lookup then returns
    /// the seed result.
    /// </summary>
    private readonly IndicatorRegistry? _reader;
    private bool _disposed;
    private int _operationCount;

    public ReputationClient() { }

    internal ReputationClient(IndicatorRegistry reader)
    {
        ArgumentNullException.ThrowIfNull(reader);
        _reader = reader;
    }

    internal int ActiveLookups => _operationCount;

    public Task<LookupResult> LookupSha256Async(string normalizedSha256, TimeSpan timeout, CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        TimeoutValidator.EnsureValidTimeout(timeout);
        // Upper- and lowercase hex are both accepted, and the length check runs before any
        // character is scanned.
        if (normalizedSha256.Length != 64 || normalizedSha256.Any(c => !Uri.IsHexDigit(c)))
        {
            throw new InvalidDataException("Invalid normalized SHA256.");
        }

        LookupResult result;
        if (cancellationToken.IsCancellationRequested)
        {
            result = new LookupResult(LookupOutcome.Cancelled, null, false, string.Empty);
        }
        else if (_reader is not null && _reader.TryGetByValue(normalizedSha256, out var entry))
        {
            var label = $"{entry.Kind}:{entry.Value}:{entry.Id}";
            // The hash covers the label text and the timestamp is the current time, so two lookups
            // of the same entry differ only in UpdatedAtUtc.
            var metadata = new DatasetMetadata("malwareinfo.free-reputation.v1", "CuratedStaticVerified", "v1-verified", "verified", Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(label))), DateTimeOffset.UtcNow);
            result = new LookupResult(LookupOutcome.Succeeded, metadata, true, entry.Id);
        }
        else
        {
            result = new LookupResult(LookupOutcome.Succeeded, s_seed, false, string.Empty);
        }

        return Task.FromResult(result);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        Interlocked.Increment(ref _operationCount);
    }
}
