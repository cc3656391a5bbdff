// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): WWW and UnityWebRequest
// fetch http:// and file:// addresses for real, with the framework's HttpClient, in the background;
// a coroutine that yields one waits until it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Fetcher
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        internal sealed class Result
        {
            public byte[] body = new byte[0];
            public string error;
            public long status;
        }

        internal static Task<Result> Get(string url) => Task.Run(async () =>
        {
            var r = new Result();
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(new Uri(url).AbsolutePath);
                    if (File.Exists(path)) { r.body = File.ReadAllBytes(path); r.status = 200; }
                    else r.error = "Couldn't open file " + path;
                    return r;
                }
                using var resp = await client.GetAsync(url);
                r.status = (long)resp.StatusCode;
                r.body = await resp.Content.ReadAsByteArrayAsync();
                if (!resp.IsSuccessStatusCode) r.error = $"{(int)resp.StatusCode} {resp.ReasonPhrase}";
            }
            catch (Exception e)
            {
                r.error = e is TaskCanceledException ? "Request timeout" : e.InnerException?.Message ?? e.Message;
            }
            return r;
        });
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<Fetcher.Result> task;
        public WWW(string url) { this.url = url; task = Fetcher.Get(url); }
        public string url { get; }
        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => isDone ? task.Result.body : new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public string error => isDone ? task.Result.error : null;
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, unlike Unity's WWW, which reports the
        /// fraction downloaded so far.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] body = new byte[0];
        public byte[] data => body;
        public string text => System.Text.Encoding.UTF8.GetString(body);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        Task<Fetcher.Result> task;
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public long responseCode => task != null && task.IsCompleted ? task.Result.status : 0;
        public bool isDone => task != null && task.IsCompleted;
        public string error => isDone ? task.Result.error : null;
        public bool isError => isDone && task.Result.status == 0 && task.Result.error != null;

        public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url };

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            task = Fetcher.Get(url);
            task.ContinueWith(t => downloadHandler.body = t.Result.body);
            return new UnityWebRequestAsyncOperation { doneCheck = () => task.IsCompleted && downloadHandler.body == task.Result.body };
        }
        /// <summary>
        /// Dispose does nothing in this stub, while Unity's UnityWebRequest frees the native
        /// request and its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
