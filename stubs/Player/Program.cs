// Stands in for Unity's player: starts the game server stand-in (unless GAME_SERVER is set), boots
// the game's scripts on the Unity stand-in, loads the title scene, then plays typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Splits the arguments: --net-version sets Globals.netVersion, other --flags go to the server with
/// the next argument unless it starts with -- or names an existing file, and a bare argument is the
/// command script; the server stops when commands end.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var serverArgs = new List<string>();
        string file = null;
        int netVersion = 0;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i];
            bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--") && !File.Exists(args[i + 1]);
            if (a == "--net-version" && i + 1 < args.Length) netVersion = int.Parse(args[++i]);
            else if (a.StartsWith("--")) { serverArgs.Add(a); if (hasValue) serverArgs.Add(args[++i]); }
            else file = a;
        }

        IDisposable stop = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER")))
        {
            if (!serverArgs.Contains("--urls")) { serverArgs.Add("--urls"); serverArgs.Add("http://127.0.0.1:0"); }
            var server = GameServer.Start(serverArgs.ToArray());
            UnityWebRequest.ServerOverride = server.Url;
            stop = new Stopper(server.Stop);
            Console.WriteLine("server: " + server.Url);
        }

        if (netVersion > 0) Globals.netVersion = netVersion;
        Engine.Boot(typeof(Globals).Assembly);
        Scenes.RegisterAll();
        Engine.LoadFirstScene(Scenes.Title);
        Engine.Frame();   // the first frame: Start()s run, so the title shows before any command

        TextReader input = file != null ? new StreamReader(file) : Console.In;
        try
        {
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                if (line.Trim() == "" || line.TrimStart().StartsWith("#")) continue;
                if (file != null) Console.WriteLine("> " + line);
                if (!Host.Execute(line, Console.Out)) break;
            }
        }
        finally { stop?.Dispose(); }
        return 0;
    }

    sealed class Stopper : IDisposable
    {
        readonly Action stop;
        public Stopper(Action stop) { this.stop = stop; }
        public void Dispose() { stop(); }
    }
}
