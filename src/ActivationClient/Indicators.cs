using System.Globalization;
using System.Net;

namespace ActivationClient;

/// <summary>
/// A user indicator: a hash, byte pattern or YARA text the user listed. It never authorises more
/// than an alert.
/// </summary>
public sealed record Indicator(string Id, QueryFormat Kind, string Value, bool IsUserProvided)
{
    public AlertMode ResponseCeiling => AlertMode.AlertOnly;
}

/// <summary>
/// An indicator to look up, in its canonical written form.
/// </summary>
public sealed record LookupIndicator(IndicatorType Kind, string CanonicalIndicator);

/// <summary>
/// Looks up a normalized SHA-256 in the local reputation data.
/// </summary>
public interface ISha256Lookup : IDisposable
{
    Task<LookupResult> LookupSha256Async(string normalizedSha256, TimeSpan timeout, CancellationToken cancellationToken);
}

/// <summary>
/// A provider that answers indicator look-ups.
/// </summary>
public interface IIndicatorLookup
{
    Task<ProviderResponse> LookupAsync(LookupIndicator indicator, TimeSpan timeout, CancellationToken cancellation);
}

internal static class TimeoutValidator
{
    private static readonly TimeSpan MaximumTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// A timeout must be positive and at most five minutes.
    /// </summary>
    internal static void EnsureValidTimeout(TimeSpan timeout)
    {
        if (timeout <= TimeSpan.Zero || timeout > MaximumTimeout)
        {
            throw new ArgumentOutOfRangeException(nameof(timeout));
        }
    }
}

/// <summary>
/// Brings user input into one canonical form per kind, so that equal indicators compare equal.
/// </summary>
internal static class IndicatorNormalizer
{
    private const int MaximumIndicatorLength = 2048;

    /// <summary>
    /// Hashes become upper-case hex, URLs absolute http(s) addresses, IP addresses their standard
    /// text, and domains lower-case names without a final dot. Anything else throws
    /// InvalidDataException.
    /// </summary>
    internal static LookupIndicator CreateIndicator(IndicatorType kind, string indicator)
    {
        string text = indicator?.Trim() ?? string.Empty;
        if (text.Length == 0 || text.Length > MaximumIndicatorLength || text.Any(char.IsControl))
        {
            throw new InvalidDataException(nameof(indicator));
        }

        string canonical = kind switch
        {
            IndicatorType.FileHash when text.All(Uri.IsHexDigit) => text.ToUpperInvariant(),
            IndicatorType.Url when Uri.TryCreate(text, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) => uri.AbsoluteUri,
            IndicatorType.IpAddress when IPAddress.TryParse(text, out IPAddress? address) => address.ToString(),
            IndicatorType.Domain => NormalizeDomain(text),
            _ => throw new InvalidDataException(nameof(indicator)),
        };
        return new LookupIndicator(kind, canonical);
    }

    private static string NormalizeDomain(string text)
    {
        string name = new IdnMapping().GetAscii(text.TrimEnd('.')).ToLowerInvariant();
        string[] labels = name.Split('.');
        if (name.Length > 253 || labels.Length < 2 || labels.Any(label => label.Length is 0 or > 63 || label.StartsWith('-') || label.EndsWith('-') || label.Any(c => !char.IsLetterOrDigit(c) && c != '-')))
        {
            throw new InvalidDataException(nameof(text));
        }

        return name;
    }
}

/// <summary>
/// The in-memory set of user indicators, bounded in count and bytes. Values compare without regard
/// to case, so a hash listed in lower case matches a computed upper-case digest.
/// </summary>
internal sealed class IndicatorRegistry : IDisposable
{
    private readonly int maximumEntries;
    private readonly int maximumBytes;
    private readonly object syncRoot = new();
    private readonly Dictionary<(QueryFormat Kind, string Value), Indicator> byKindAndValue = new(new KindValueComparer());
    private int totalBytes;
    private bool disposed;

    internal IndicatorRegistry(int maximumEntries, int maximumBytes)
    {
        if (maximumEntries < 1) throw new ArgumentOutOfRangeException(nameof(maximumEntries));
        if (maximumBytes < 1) throw new ArgumentOutOfRangeException(nameof(maximumBytes));
        this.maximumEntries = maximumEntries;
        this.maximumBytes = maximumBytes;
    }

    /// <summary>
    /// Adding an indicator already held is a no-op; one past the count or byte ceiling throws.
    /// </summary>
    internal void Add(Indicator indicator)
    {
        ArgumentNullException.ThrowIfNull(indicator);
        lock (syncRoot)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            if (byKindAndValue.ContainsKey((indicator.Kind, indicator.Value)))
            {
                return;
            }

            int bytes = checked(System.Text.Encoding.UTF8.GetByteCount(indicator.Id) + System.Text.Encoding.UTF8.GetByteCount(indicator.Value));
            if (byKindAndValue.Count >= maximumEntries || totalBytes > maximumBytes - bytes)
            {
                throw new InvalidOperationException("The indicator registry is full.");
            }

            byKindAndValue.Add((indicator.Kind, indicator.Value), indicator);
            totalBytes += bytes;
        }
    }

    internal bool TryGetByKindAndValue(QueryFormat kind, string value, out Indicator? indicator)
    {
        lock (syncRoot)
        {
            return byKindAndValue.TryGetValue((kind, value), out indicator);
        }
    }

    /// <summary>
    /// Finds a hash indicator by value whatever its hash kind.
    /// </summary>
    internal bool TryGetByValue(string value, out Indicator indicator)
    {
        lock (syncRoot)
        {
            indicator = byKindAndValue.Values.FirstOrDefault(entry => entry.Kind is QueryFormat.Md5 or QueryFormat.Sha1 or QueryFormat.Sha256 && string.Equals(entry.Value, value, StringComparison.OrdinalIgnoreCase))!;
            return indicator is not null;
        }
    }

    internal IReadOnlyList<Indicator> Snapshot()
    {
        lock (syncRoot)
        {
            return byKindAndValue.Values.OrderBy(entry => entry.Kind).ThenBy(entry => entry.Value, StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }

    public void Dispose()
    {
        lock (syncRoot)
        {
            disposed = true;
            byKindAndValue.Clear();
            totalBytes = 0;
        }
    }

    private sealed class KindValueComparer : IEqualityComparer<(QueryFormat Kind, string Value)>
    {
        public bool Equals((QueryFormat Kind, string Value) x, (QueryFormat Kind, string Value) y) =>
            x.Kind == y.Kind && StringComparer.OrdinalIgnoreCase.Equals(x.Value, y.Value);

        public int GetHashCode((QueryFormat Kind, string Value) obj) =>
            ((int)obj.Kind * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Value);
    }
}
