using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

/// <summary>Serves a folder over HTTP on 127.0.0.1 and counts the requests for each path.</summary>
public sealed class TourServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string root;
    public readonly int Port = FreePort();
    public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
    /// <summary>Answers a path itself when it returns a body; null falls back to the folder.</summary>
    public Func<string, string> Answer = _ => null;

    public TourServer(string root)
    {
        this.root = root;
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        Task.Run(Loop);
    }

    public string BaseUrl => $"http://127.0.0.1:{Port}/tour";
    public static string BundledTour => Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Tour");

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public int Count(string pathPart) => Requests.Count(r => r.Contains(pathPart));

    async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            _ = Task.Run(() => Serve(ctx));
        }
    }

    /// <summary>Each request is served on its own, so a path that Answer holds holds no other.</summary>
    async Task Serve(HttpListenerContext ctx)
    {
        string path = Uri.UnescapeDataString(ctx.Request.RawUrl ?? "");
        Requests.Enqueue(path);
        byte[] body = null;
        string answer = Answer(path);
        if (answer != null) body = System.Text.Encoding.UTF8.GetBytes(answer);
        else if (path.StartsWith("/tour/"))
        {
            string file = Path.Combine(root, path.Substring(6).Split('?')[0]);
            if (File.Exists(file)) body = File.ReadAllBytes(file);
        }
        ctx.Response.StatusCode = body == null ? 404 : 200;
        if (body != null) await ctx.Response.OutputStream.WriteAsync(body);
        ctx.Response.Close();
    }

    public void Dispose() { listener.Stop(); listener.Close(); }
}
