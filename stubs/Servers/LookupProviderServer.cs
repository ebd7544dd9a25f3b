// Stand-in for the online look-up provider's service (its API version 3), which can't be reached
// from here: a small HTTP server on 127.0.0.1 that answers the calls VirusTotalClient makes from
// the reports and comments it is given. Point the client at it with LOOKUP_BASE_URI.
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Stubs;

/// <summary>
/// Reports are malicious-engine counts by report path ("files/&lt;hash&gt;", "domains/&lt;name&gt;",
/// ...); an uploaded file becomes a file report with no detections, under its SHA-256. Calls
/// without the key are refused with 401, unknown items (and their comments) answer 404.
/// </summary>
public sealed class LookupProviderServer : LoopbackServer
{
    private readonly string apiKey;
    private readonly Dictionary<string, int> reports;
    private readonly Dictionary<string, string[]> comments;

    public LookupProviderServer(int port, string apiKey, IDictionary<string, int> reports, IDictionary<string, string[]> comments)
        : base(port)
    {
        this.apiKey = apiKey;
        this.reports = new Dictionary<string, int>(reports, StringComparer.OrdinalIgnoreCase);
        this.comments = new Dictionary<string, string[]>(comments, StringComparer.OrdinalIgnoreCase);
    }

    protected override void Respond(HttpListenerRequest request, HttpListenerResponse response)
    {
        (int status, object body) = Answer(request);
        byte[] json = JsonSerializer.SerializeToUtf8Bytes(body);
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.OutputStream.Write(json, 0, json.Length);
    }

    private (int, object) Answer(HttpListenerRequest request)
    {
        if (request.Headers["x-apikey"] != apiKey)
        {
            return (401, Error("WrongCredentialsError"));
        }

        string path = request.Url!.AbsolutePath.TrimStart('/');
        const string prefix = "api/v3/";
        if (!path.StartsWith(prefix, StringComparison.Ordinal))
        {
            return (404, Error("NotFoundError"));
        }

        path = path.Substring(prefix.Length);
        if (request.HttpMethod == "POST" && path == "files")
        {
            var body = new StreamContent(request.InputStream);
            body.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            HttpContent file = body.ReadAsMultipartAsync().GetAwaiter().GetResult().Contents.First(part => part.Headers.ContentDisposition?.Name?.Trim('"') == "file");
            string id = Convert.ToHexString(SHA256.HashData(file.ReadAsByteArrayAsync().GetAwaiter().GetResult())).ToLowerInvariant();
            lock (reports)
            {
                reports["files/" + id] = 0;
            }

            return (200, new { data = new { type = "analysis", id } });
        }

        lock (reports)
        {
            if (path.EndsWith("/comments", StringComparison.Ordinal))
            {
                string item = path.Substring(0, path.Length - "/comments".Length);
                return comments.TryGetValue(item, out string[]? texts) || reports.ContainsKey(item)
                    ? (200, new { data = (texts ?? Array.Empty<string>()).Select(text => new { type = "comment", attributes = new { text } }).ToArray() })
                    : (404, Error("NotFoundError"));
            }

            return reports.TryGetValue(path, out int malicious)
                ? (200, new { data = new { id = path.Substring(path.IndexOf('/') + 1), type = path.Substring(0, path.IndexOf('/')), attributes = new { last_analysis_stats = new { malicious, harmless = 0, undetected = 70 - malicious } } } })
                : (404, Error("NotFoundError"));
        }
    }

    private static object Error(string code) => new { error = new { code, message = code } };
}
