// Stand-in for the threat-feed servers (security advisories as XML, known exploited
// vulnerabilities as JSON), which can't be reached from here: a small HTTP server on 127.0.0.1
// that serves the feed documents it is given by file name. Point the program at it with
// FEED_BASE_URI.
using System.Net;

namespace Stubs;

/// <summary>
/// Serves each document under "/&lt;name&gt;"; any other path answers 404.
/// </summary>
public sealed class FeedServer : LoopbackServer
{
    private readonly Dictionary<string, byte[]> documents;

    public FeedServer(int port, IDictionary<string, byte[]> documents)
        : base(port)
    {
        this.documents = new Dictionary<string, byte[]>(documents, StringComparer.Ordinal);
    }

    protected override void Respond(HttpListenerRequest request, HttpListenerResponse response)
    {
        if (documents.TryGetValue(request.Url!.AbsolutePath.TrimStart('/'), out byte[]? body))
        {
            response.StatusCode = 200;
            response.OutputStream.Write(body, 0, body.Length);
        }
        else
        {
            response.StatusCode = 404;
        }
    }
}
