using System.Collections.Immutable;

namespace ActivationClient;

/// <summary>
/// Fetches a bounded document over the network.
/// </summary>
public interface IContentDownloader
{
    Task<ReadOnlyMemory<byte>> GetAsync(Uri uri, string label, int maxBytes, TimeSpan timeout, CancellationToken cancellation);
}

/// <summary>
/// The two threat feeds. Their base address is a setting, the environment variable
/// FEED_BASE_URI, which defaults to a feed server on this machine.
/// </summary>
internal static class FeedEndpoints
{
    internal static Uri AdvisoriesUri => new(BaseUri, "advisories.xml");

    internal static Uri KnownExploitedVulnerabilitiesUri => new(BaseUri, "known-exploited-vulnerabilities.json");

    private static Uri BaseUri => new(Environment.GetEnvironmentVariable("FEED_BASE_URI") ?? "http://127.0.0.1:8780/", UriKind.Absolute);
}

/// <summary>
/// The network downloader: approved endpoints only, no redirects, no proxy, the system's
/// certificate checks, and bodies bounded while they are read.
/// </summary>
public sealed class SecureDownloader : IContentDownloader, IDisposable
{
    private readonly HttpClient client;

    private SecureDownloader(HttpTransportOptions options)
    {
        Options = options;
        client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = options.AllowAutoRedirect, UseProxy = options.UseProxy, Proxy = null }, disposeHandler: true);
    }

    public HttpTransportOptions Options { get; }

    public static SecureDownloader Create()
    {
        // The approved list is captured once here. A FEED_BASE_URI change after Create yields feed
        // addresses this downloader refuses.
        return new SecureDownloader(new HttpTransportOptions(false, false, true, false, ImmutableArray.Create(FeedEndpoints.AdvisoriesUri, FeedEndpoints.KnownExploitedVulnerabilitiesUri)));
    }

    public async Task<ReadOnlyMemory<byte>> GetAsync(Uri uri, string label, int maxBytes, TimeSpan timeout, CancellationToken cancellation)
    {
        ArgumentNullException.ThrowIfNull(uri);
        TimeoutValidator.EnsureValidTimeout(timeout);
        // Only an address equal to one in the list built by Create passes. Anything else is
        // refused before any request is sent.
        if (!Options.ApprovedEndpoints.Contains(uri))
        {
            throw new InvalidOperationException($"{label}: the address is not an approved endpoint.");
        }

        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        // The one linked token covers both the headers and the whole body read below, so the
        // timeout bounds the entire download.
        limit.CancelAfter(timeout);
        using HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, limit.Token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // ContentLength is null when the server sends none, and the comparison is then false. The
        // read loop enforces the bound either way.
        if (response.Content.Headers.ContentLength > maxBytes)
        {
            throw new InvalidDataException($"{label}: the document is larger than {maxBytes} bytes.");
        }

        using Stream body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var buffer = new MemoryStream();
        byte[] chunk = new byte[81920];
        int read;
        while ((read = await body.ReadAsync(chunk, 0, chunk.Length, limit.Token).ConfigureAwait(false)) > 0)
        {
            // Checked before writing, so the buffer never holds more than maxBytes. A body of
            // exactly maxBytes is accepted.
            if (buffer.Length + read > maxBytes)
            {
                throw new InvalidDataException($"{label}: the document is larger than {maxBytes} bytes.");
            }

            buffer.Write(chunk, 0, read);
        }

        return buffer.ToArray();
    }

    public void Dispose() => client.Dispose();
}
