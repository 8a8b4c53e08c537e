// Part of the stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest over real HTTP.
// Requests to a host ending in ".example" go to UnityWebRequest.ServerOverride or, when that is null,
// to the GAME_SERVER environment variable (path and query kept); with neither they fail as a
// connection error. A request runs on a background task; its end becomes visible on the main thread
// at the next frame (Engine.BeforeFrame) or when isDone is read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string contentType { get; set; }
        public float progress => 1f;
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { bytes = data; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest != null ? webRequest.isDone : base.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        // Stand-in only: where ".example" hosts go (scheme://host:port); null = the GAME_SERVER variable.
        public static string ServerOverride;

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, PooledConnectionLifetime = TimeSpan.FromMinutes(1) }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly ConcurrentQueue<UnityWebRequest> ended = new ConcurrentQueue<UnityWebRequest>();
        static int hooked;

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        UnityWebRequestAsyncOperation op;
        CancellationTokenSource cts;
        bool sent, done, aborted, disposed;
        // Filled by the background task, published on the main thread.
        readonly object gate = new object();
        bool pending;
        Result pResult; string pError; long pCode; byte[] pBytes; Dictionary<string, string> pHeaders;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri?.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url { get; set; }
        public Uri uri { get => url == null ? null : new Uri(url); set => url = value?.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isModifiable => !sent;
        public bool isDone { get { Publish(); return done; } }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public float downloadProgress => isDone ? 1f : sent ? 0.5f : -1f;
        public float uploadProgress => isDone ? 1f : sent ? 0.5f : -1f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.bytes?.Length ?? 0);
        public ulong uploadedBytes => (ulong)(uploadHandler?.bytes?.Length ?? 0);

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri?.ToString());
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var up = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }
        public static UnityWebRequest Post(string uri, string postData) => Post(uri, postData, "application/x-www-form-urlencoded");
        public static UnityWebRequest PostWwwForm(string uri, string form) => Post(uri, form, "application/x-www-form-urlencoded");
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });

        public static string EscapeURL(string s) => s == null ? throw new ArgumentNullException(nameof(s)) : WebUtility.UrlEncode(s);
        public static string EscapeURL(string s, Encoding e) => EscapeURL(s);
        public static string UnEscapeURL(string s) => s == null ? throw new ArgumentNullException(nameof(s)) : WebUtility.UrlDecode(s);
        public static string UnEscapeURL(string s, Encoding e) => UnEscapeURL(s);

        public void SetRequestHeader(string name, string value)
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            requestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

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
            if (target == null) { End(Result.ConnectionError, "Cannot resolve destination host", 0, null, null); return op; }
            HttpRequestMessage req;
            try
            {
                req = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target);
                if (uploadHandler != null && uploadHandler.bytes != null)
                {
                    req.Content = new ByteArrayContent(uploadHandler.bytes);
                    string ct = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                foreach (var kv in requestHeaders)
                {
                    if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) req.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
            }
            catch (Exception e) { End(Result.ConnectionError, "Cannot resolve destination host: " + e.Message, 0, null, null); return op; }
            cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var token = cts.Token;
            Task.Run(async () =>
            {
                try
                {
                    using var resp = await client.SendAsync(req, token).ConfigureAwait(false);
                    byte[] body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var hd in resp.Headers) headers[hd.Key] = string.Join(", ", hd.Value);
                    foreach (var hd in resp.Content.Headers) headers[hd.Key] = string.Join(", ", hd.Value);
                    int code = (int)resp.StatusCode;
                    if (code >= 200 && code < 300) End(Result.Success, null, code, body, headers);
                    else End(Result.ProtocolError, "HTTP/1.1 " + code + " " + resp.ReasonPhrase, code, body, headers);
                }
                catch (OperationCanceledException) { End(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout", 0, null, null); }
                catch (HttpRequestException) { End(Result.ConnectionError, "Cannot connect to destination host", 0, null, null); }
                catch (Exception e) { End(Result.ConnectionError, e.Message, 0, null, null); }
                finally { req.Dispose(); }
            });
            return op;
        }

        void End(Result r, string err, long code, byte[] body, Dictionary<string, string> headers)
        {
            lock (gate) { if (pending || done) return; pResult = r; pError = err; pCode = code; pBytes = body; pHeaders = headers; pending = true; }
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
                result = pResult; error = pError; responseCode = pCode; responseHeaders = pHeaders;
                if (downloadHandler != null) { downloadHandler.bytes = pBytes; downloadHandler.isDone = true; downloadHandler.error = pError; }
                done = true;
            }
            op?.Complete();
        }

        public void Abort()
        {
            if (!sent || done) return;
            aborted = true;
            try { cts?.Cancel(); } catch (ObjectDisposedException) { }
            End(Result.ConnectionError, "Request aborted", 0, null, null);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (sent && !done && !pending) { aborted = true; try { cts?.Cancel(); } catch (ObjectDisposedException) { } }
        }
    }
}
