// Stand-in for the game's web server: a plain HTTP server on loopback (System.Net.HttpListener)
// answering the paths the game's scripts call; the host in the request is ignored, only the last
// part of the path counts.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameServerStandIn;

public sealed class GameServer
{
    private HttpListener listener;
    private World world;
    private volatile bool running;

    public string Url { get; private set; }

    /// --urls URL (port 0 or none: a free loopback port), --clock-offset S (seconds added to `now`).
    public static GameServer Start(string[] args)
    {
        string url = "http://127.0.0.1:5080";
        double offset = 0;
        for (int i = 0; args != null && i + 1 < args.Length; i++)
        {
            if (args[i] == "--urls") url = args[i + 1].Split(';')[0];
            else if (args[i] == "--clock-offset") offset = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
        }
        var uri = new Uri(url.EndsWith("/") ? url : url + "/");
        int port = uri.IsDefaultPort && !url.Contains(":" + uri.Port) ? 0 : uri.Port;
        string host = uri.Host == "localhost" || uri.Host == "0.0.0.0" || uri.Host == "*" || uri.Host == "+" ? "127.0.0.1" : uri.Host;
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var s = new GameServer();
        s.world = World.Load(Path.Combine(AppContext.BaseDirectory, "world.json"), offset);
        s.Url = "http://" + host + ":" + port;
        s.listener = new HttpListener();
        s.listener.Prefixes.Add(s.Url + "/");
        s.listener.Start();
        s.running = true;
        new Thread(s.Loop) { IsBackground = true, Name = "GameServer" }.Start();
        return s;
    }

    public void Stop()
    {
        running = false;
        try { listener.Stop(); listener.Close(); } catch (Exception) { }
    }

    private void Loop()
    {
        while (running)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); } catch (Exception) { return; }
            new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        int status = 200;
        string body, type = "application/json";
        try
        {
            var req = ctx.Request;
            NameValueCollection q = System.Web.HttpUtility.ParseQueryString(req.Url.Query);
            string path = req.Url.AbsolutePath.TrimEnd('/');
            string last = path.Substring(path.LastIndexOf('/') + 1);
            string post = "";
            if (req.HasEntityBody) using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) post = r.ReadToEnd();
            body = world.Answer(last, q, post);
            if (body == null) { status = 404; body = "Page introuvable"; }
            if (body.Length == 0 || (body[0] != '{' && body[0] != '[')) type = "text/plain";
        }
        catch (Exception e)
        {
            status = 500; type = "text/plain"; body = "Erreur du serveur : " + e.Message;
        }
        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }
        catch (Exception) { }
    }
}

namespace GameServerStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = GameServer.Start(args);
            Console.WriteLine("GameServer listening on " + server.Url);
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.Wait();
            server.Stop();
        }
    }
}
