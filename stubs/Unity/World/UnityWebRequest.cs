// Part of the stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest over real HTTP.
// Requests to a host ending in ".example" go to UnityWebRequest.ServerOverride or, when that is null,
// to the GAME_SERVER environment variable (path and query kept); with neither they fail as a
// connection error. A request runs on a background task; its end becomes visible on the main thread
// at the next frame (Engine.BeforeFrame) or when isDone is read.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest webRequest;
        public override bool isDone => webRequest.isDone;
    }

    /// <summary>
    /// Only Get and Post exist in this stub, and it has no request headers, responseCode, timeout,
    /// abort or upload and download handlers to set, all of which Unity's UnityWebRequest offers;
    /// the status code reaches the caller only inside the error text.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's Result also has DataProcessingError, which this stub lacks.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        // Stand-in only: where ".example" hosts go (scheme://host:port); null = the GAME_SERVER variable.
        public static string ServerOverride;

        /// <summary>
        /// Cookies are off on the shared client, so no cookie set by one response is sent with a
        /// later request.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, PooledConnectionLifetime = TimeSpan.FromMinutes(1) }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly ConcurrentQueue<UnityWebRequest> ended = new ConcurrentQueue<UnityWebRequest>();
        static int hooked;

        readonly string url, method;
        readonly byte[] body;
        readonly string contentType;
        UnityWebRequestAsyncOperation op;
        CancellationTokenSource cts;
        bool sent, done, disposed;
        // Filled by the background task, published on the main thread.
        readonly object gate = new object();
        bool pending;
        Result pResult; string pError; byte[] pBytes;

        UnityWebRequest(string url, string method, byte[] body, string contentType)
        { this.url = url; this.method = method; this.body = body; this.contentType = contentType; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get { Publish(); return done; } }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null, null);
        public static UnityWebRequest Post(string uri, string postData, string contentType)
            => new UnityWebRequest(uri, "POST", Encoding.UTF8.GetBytes(postData ?? ""), contentType);

        public static string EscapeURL(string s) => s == null ? throw new ArgumentNullException(nameof(s)) : WebUtility.UrlEncode(s);

        // The address a URL really goes to; null when it names a ".example" host and no server is set.
        internal static string Route(string url)
        {
            if (url == null) return null;
            int s = url.IndexOf("://", StringComparison.Ordinal);
            if (s < 0) return url;
            int h = s + 3, end = url.IndexOfAny(new[] { '/', '?', '#' }, h);
            if (end < 0) end = url.Length;
            string authority = url.Substring(h, end - h);
            int at = authority.LastIndexOf('@'); if (at >= 0) authority = authority.Substring(at + 1);
            string host = authority.StartsWith("[") ? authority : authority.Split(':')[0];
            if (!host.EndsWith(".example", StringComparison.OrdinalIgnoreCase)) return url;
            string server = ServerOverride ?? Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrWhiteSpace(server)) return null;
            string rest = url.Substring(end);
            if (rest.Length == 0 || rest[0] != '/') rest = "/" + rest;
            return server.Trim().TrimEnd('/') + rest;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            sent = true;
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            if (Interlocked.Exchange(ref hooked, 1) == 0) Engine.BeforeFrame += PublishEnded;
            string target = Route(url);
            if (target == null) { End(Result.ConnectionError, "Cannot resolve destination host", null); return op; }
            HttpRequestMessage req;
            try
            {
                req = new HttpRequestMessage(new HttpMethod(method), target);
                if (body != null)
                {
                    req.Content = new ByteArrayContent(body);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
                }
            }
            catch (Exception e) { End(Result.ConnectionError, "Cannot resolve destination host: " + e.Message, null); return op; }
            cts = new CancellationTokenSource();
            var token = cts.Token;
            Task.Run(async () =>
            {
                try
                {
                    using var resp = await client.SendAsync(req, token).ConfigureAwait(false);
                    byte[] bytes = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    int code = (int)resp.StatusCode;
                    if (code >= 200 && code < 300) End(Result.Success, null, bytes);
                    else End(Result.ProtocolError, "HTTP/1.1 " + code + " " + resp.ReasonPhrase, bytes);
                }
                catch (OperationCanceledException) { End(Result.ConnectionError, "Request aborted", null); }
                catch (HttpRequestException) { End(Result.ConnectionError, "Cannot connect to destination host", null); }
                catch (Exception e) { End(Result.ConnectionError, e.Message, null); }
                finally { req.Dispose(); }
            });
            return op;
        }

        void End(Result r, string err, byte[] bytes)
        {
            lock (gate) { if (pending || done) return; pResult = r; pError = err; pBytes = bytes; pending = true; }
            ended.Enqueue(this);
        }

        static void PublishEnded() { while (ended.TryDequeue(out var w)) w.Publish(); }

        // Main thread: makes an ended request's outcome visible and completes its operation.
        void Publish()
        {
            lock (gate)
            {
                if (!pending || done) return;
                pending = false;
                result = pResult; error = pError; downloadHandler.bytes = pBytes;
                done = true;
            }
            op?.Complete();
        }

        // Disposing a request still in flight cancels it.
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (sent && !done && !pending) try { cts?.Cancel(); } catch (ObjectDisposedException) { }
        }
    }
}
