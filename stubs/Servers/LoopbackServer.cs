// Part of the stand-in servers (FeedServer, LookupProviderServer): an HTTP listener on 127.0.0.1
// that hands each request to the server's own answer.
using System.Net;

namespace Stubs;

/// <summary>
/// Listens on 127.0.0.1 at the given port until disposed.
/// </summary>
public abstract class LoopbackServer : IDisposable
{
    private readonly HttpListener listener = new();

    protected LoopbackServer(int port)
    {
        BaseUri = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseUri);
        listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string BaseUri { get; }

    public void Dispose() => listener.Close();

    /// <summary>
    /// Writes the status and body for one request.
    /// </summary>
    protected abstract void Respond(HttpListenerRequest request, HttpListenerResponse response);

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            using HttpListenerResponse response = context.Response;
            Respond(context.Request, response);
        }
    }
}
