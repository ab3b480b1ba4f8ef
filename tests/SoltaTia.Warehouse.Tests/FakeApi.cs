/*
 * Serves canned JSON over a real HttpListener on a free loopback port, so HTTP client code can be
 * exercised end to end. The constructor picks the port, starts the listener and launches the serve
 * loop on the thread pool. On registers responses keyed by "METHOD /path", and Requests returns a
 * snapshot of what was received. Locking on _routes guards both the route table and the request
 * log, because the loop writes to them from another thread.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SoltaTia.Warehouse.Tests;

/// <summary>
/// A listener on 127.0.0.1 that answers the routes a test sets and records every request.
/// Requests without "Bearer secret" get 401, unknown routes 404.
/// </summary>
internal sealed class FakeApi : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, string> _routes = new();
    private readonly List<(string Route, string Body)> _requests = [];

    public FakeApi()
    {
        // Binding a TcpListener to port 0 lets the OS choose a free port; the probe is stopped so
        // HttpListener can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        // The loop task is not awaited; it ends when Dispose closes the listener and
        // GetContextAsync throws.
        _ = Task.Run(ServeAsync);
    }

    public string Url { get; }

    /// <summary>
    /// Registering a route again replaces its body; returning this allows chained setup.
    /// </summary>
    public FakeApi On(string route, string json)
    {
        lock (_routes)
        {
            _routes[route] = json;
        }

        return this;
    }

    public List<(string Route, string Body)> Requests
    {
        get
        {
            lock (_routes)
            {
                // ToList hands out a copy, so callers can enumerate it while new requests are
                // still being logged.
                return _requests.ToList();
            }
        }
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            // The key uses AbsolutePath, so the query string is ignored when matching a route.
            var route = context.Request.HttpMethod + " " + context.Request.Url!.AbsolutePath;
            var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string? json;
            lock (_routes)
            {
                _requests.Add((route, body));
                _routes.TryGetValue(route, out json);
            }

            // The Authorization check comes first, so a known route called without the token still
            // gets 401; every non-200 reply has the body "{}".
            context.Response.StatusCode = context.Request.Headers["Authorization"] != "Bearer secret" ? 401 : json is null ? 404 : 200;
            var bytes = Encoding.UTF8.GetBytes(context.Response.StatusCode == 200 ? json! : "{}");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
