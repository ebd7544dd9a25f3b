using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace ActivationClient;

/// <summary>
/// The built-in API key of the online look-up provider. It is not part of this source, so the
/// client starts without a key until the user sets one.
/// </summary>
internal static class BuiltInApiKey
{
    internal static string Text => string.Empty;
}

/// <summary>
/// The online look-up provider's HTTP client (API version 3): file, URL, IP address and domain
/// reports, file upload and comments. Its base address is a setting, the environment variable
/// LOOKUP_BASE_URI, which defaults to a server on this machine. The key is 64 hex digits;
/// without one, look-ups answer Unavailable.
/// </summary>
internal sealed class VirusTotalClient : IIndicatorLookup, IDisposable
{
    private const string ProviderName = "VirusTotal";
    private const int MaximumResponseBytes = 4 * 1024 * 1024;
    private const int MaximumUploadBytes = 32 * 1024 * 1024;
    private readonly string apiKey;
    private readonly HttpClient client;

    internal VirusTotalClient(string apiKey, HttpMessageHandler? handler)
    {
        // A null key is treated like no key: the client is built, and every call answers without
        // sending anything.
        apiKey ??= string.Empty;
        // An empty key is allowed. Any other key must be exactly 64 hex digits, and it is checked
        // before the HttpClient exists, so a bad key leaves nothing to dispose.
        if (apiKey.Length != 0 && (apiKey.Length != 64 || !apiKey.All(Uri.IsHexDigit)))
        {
            throw new InvalidDataException("The API key must be 64 hexadecimal digits.");
        }

        this.apiKey = apiKey;
        // A supplied handler is not disposed with the client, so its owner must dispose it.
        client = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
        // A value that is not an absolute URI makes the constructor throw UriFormatException.
        client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("LOOKUP_BASE_URI") ?? "http://127.0.0.1:8781/", UriKind.Absolute);
    }

    public async Task<ProviderResponse> LookupAsync(LookupIndicator indicator, TimeSpan timeout, CancellationToken cancellation)
    {
        ArgumentNullException.ThrowIfNull(indicator);
        TimeoutValidator.EnsureValidTimeout(timeout);
        if (apiKey.Length == 0)
        {
            return Unavailable("No API key is set.");
        }

        (LookupOutcome status, string body) = await SendAsync(new HttpRequestMessage(HttpMethod.Get, ReportPath(indicator)), timeout, cancellation).ConfigureAwait(false);
        return ToResponse(status, body, $"{indicator.Kind} {indicator.CanonicalIndicator}");
    }

    internal async Task<ProviderResponse> UploadFileAsync(string path, TimeSpan timeout, CancellationToken cancellation)
    {
        TimeoutValidator.EnsureValidTimeout(timeout);
        if (apiKey.Length == 0)
        {
            return Unavailable("No API key is set.");
        }

        var file = new FileInfo(Path.GetFullPath(path));
        // The 32 MiB cap is 33,554,432 bytes. It is checked before the file is read whole into
        // memory, so it also bounds that buffer.
        if (!file.Exists || file.Length > MaximumUploadBytes)
        {
            // A missing file answers Unavailable and a file over the cap answers Oversized; both
            // share one message.
            return new ProviderResponse(file.Exists ? LookupOutcome.Oversized : LookupOutcome.Unavailable, CoverageLevel.None, MatchVerdict.Inconclusive, ProviderName, "upload", "The file is missing or larger than 32 MiB.", string.Empty);
        }

        // The content is disposed together with the request in SendAsync.
        var content = new MultipartFormDataContent();
        var data = new ByteArrayContent(File.ReadAllBytes(file.FullName));
        data.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        content.Add(data, "file", file.Name);
        (LookupOutcome status, string body) = await SendAsync(new HttpRequestMessage(HttpMethod.Post, "api/v3/files") { Content = content }, timeout, cancellation).ConfigureAwait(false);
        return ToResponse(status, body, file.Name);
    }

    /// <summary>
    /// The comments on an indicator as text, one per paragraph, with the raw document.
    /// </summary>
    internal async Task<(LookupOutcome, string, string)> GetCommentsAsync(LookupIndicator indicator, TimeSpan timeout, CancellationToken cancellation)
    {
        ArgumentNullException.ThrowIfNull(indicator);
        TimeoutValidator.EnsureValidTimeout(timeout);
        if (apiKey.Length == 0)
        {
            return (LookupOutcome.Unavailable, string.Empty, "No API key is set.");
        }

        (LookupOutcome status, string body) = await SendAsync(new HttpRequestMessage(HttpMethod.Get, ReportPath(indicator) + "/comments"), timeout, cancellation).ConfigureAwait(false);
        // An empty body is the provider's 404: it holds no comments on the item.
        if (status != LookupOutcome.Succeeded || body.Length == 0)
        {
            // On failure the third item carries SendAsync's message, not a document. On a 404 the
            // text and the third item are both empty.
            return (status, string.Empty, body);
        }

        using JsonDocument document = JsonDocument.Parse(body);
        // A missing or non-array "data" gives no text. Items without a text, or with a null one,
        // become empty strings and are dropped below.
        IEnumerable<string> texts = document.RootElement.TryGetProperty("data", out JsonElement items) && items.ValueKind == JsonValueKind.Array
            ? items.EnumerateArray().Select(item => item.TryGetProperty("attributes", out JsonElement attributes) && attributes.TryGetProperty("text", out JsonElement text) ? text.GetString() ?? string.Empty : string.Empty)
            : Enumerable.Empty<string>();
        return (LookupOutcome.Succeeded, string.Join(Environment.NewLine + Environment.NewLine, texts.Where(text => text.Length > 0)), body);
    }

    public void Dispose() => client.Dispose();

    /// <summary>
    /// A URL id is the unpadded base64url form of its UTF-8 bytes: "a" becomes "YQ==" and then
    /// "YQ". Every kind not listed here is looked up as a domain.
    /// </summary>
    private static string ReportPath(LookupIndicator indicator) => indicator.Kind switch
    {
        IndicatorType.FileHash => "api/v3/files/" + indicator.CanonicalIndicator,
        IndicatorType.Url => "api/v3/urls/" + Convert.ToBase64String(Encoding.UTF8.GetBytes(indicator.CanonicalIndicator)).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
        IndicatorType.IpAddress => "api/v3/ip_addresses/" + indicator.CanonicalIndicator,
        _ => "api/v3/domains/" + indicator.CanonicalIndicator,
    };

    private async Task<(LookupOutcome Status, string Body)> SendAsync(HttpRequestMessage request, TimeSpan timeout, CancellationToken cancellation)
    {
        // The request, and with it its content, is disposed on every path out.
        using (request)
        {
            request.Headers.Add("x-apikey", apiKey);
            // The linked source ends the call at the timeout or at the caller's cancellation,
            // whichever comes first.
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
            limit.CancelAfter(timeout);
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, limit.Token).ConfigureAwait(false);
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (body.Length > MaximumResponseBytes)
                {
                    return (LookupOutcome.Oversized, "The provider's answer is too large.");
                }

                string text = Encoding.UTF8.GetString(body);
                // A 404 becomes success with an empty body, which callers read as "no report". Any
                // other status is Unavailable, with a message such as "The provider answered
                // 429."; its body is discarded.
                return response.StatusCode switch
                {
                    HttpStatusCode.OK => (LookupOutcome.Succeeded, text),
                    HttpStatusCode.NotFound => (LookupOutcome.Succeeded, string.Empty),
                    _ => (LookupOutcome.Unavailable, $"The provider answered {(int)response.StatusCode}."),
                };
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                return (LookupOutcome.Cancelled, "The look-up was cancelled.");
            }
            catch (Exception exception) when (exception is HttpRequestException or OperationCanceledException or IOException)
            {
                return (LookupOutcome.Unavailable, exception.Message);
            }
        }
    }

    /// <summary>
    /// A report with engines calling the item malicious is an indicator match; anything else
    /// stays inconclusive, since the provider's view is never complete. An unknown item (no
    /// report) is answered with an empty document. An upload is answered with an analysis: the
    /// file was submitted, and its analysis id is given.
    /// </summary>
    private static ProviderResponse ToResponse(LookupOutcome status, string body, string subject)
    {
        if (status != LookupOutcome.Succeeded)
        {
            return new ProviderResponse(status, CoverageLevel.None, MatchVerdict.Inconclusive, ProviderName, "lookup", body, string.Empty);
        }

        if (body.Length == 0)
        {
            return new ProviderResponse(LookupOutcome.Succeeded, CoverageLevel.Partial, MatchVerdict.Inconclusive, ProviderName, "lookup", $"{subject}: the provider has no report.", string.Empty);
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            int malicious = 0;
            bool hasData = document.RootElement.TryGetProperty("data", out JsonElement data);
            // An upload returns an analysis rather than a report, so it gives no coverage and no
            // verdict.
            if (hasData && data.TryGetProperty("type", out JsonElement type) && type.GetString() == "analysis")
            {
                return new ProviderResponse(LookupOutcome.Succeeded, CoverageLevel.None, MatchVerdict.Inconclusive, ProviderName, "upload", $"{subject}: the file was submitted, analysis {(data.TryGetProperty("id", out JsonElement id) ? id.GetString() : string.Empty)}.", body);
            }

            if (hasData
                && data.TryGetProperty("attributes", out JsonElement attributes)
                && attributes.TryGetProperty("last_analysis_stats", out JsonElement stats)
                && stats.TryGetProperty("malicious", out JsonElement count))
            {
                // A count that is not a number throws InvalidOperationException, which ends as
                // Malformed. A missing count leaves malicious at 0.
                malicious = count.GetInt32();
            }

            return new ProviderResponse(
                LookupOutcome.Succeeded,
                CoverageLevel.Partial,
                malicious > 0 ? MatchVerdict.IndicatorMatch : MatchVerdict.Inconclusive,
                ProviderName,
                "lookup",
                $"{subject}: {malicious} engines report it as malicious.",
                body);
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException or FormatException)
        {
            return new ProviderResponse(LookupOutcome.Malformed, CoverageLevel.None, MatchVerdict.Inconclusive, ProviderName, "lookup", "The provider's answer is malformed.", string.Empty);
        }
    }

    private static ProviderResponse Unavailable(string summary) =>
        new(LookupOutcome.Unavailable, CoverageLevel.None, MatchVerdict.Inconclusive, ProviderName, "lookup", summary, string.Empty);
}
