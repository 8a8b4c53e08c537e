using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

/// Plays the game the way stubs/Player does, for the tests: the engine is booted once for the
/// whole run, each test gets its own server stand-in and starts again from the title screen.
public sealed class Play : IDisposable
{
    static bool booted;
    static readonly HttpClient http = new HttpClient();
    public readonly GameServer Server;

    public Play(params string[] serverArgs)
    {
        string[] args = new string[serverArgs.Length + 2];
        args[0] = "--urls"; args[1] = "http://127.0.0.1:0";
        serverArgs.CopyTo(args, 2);
        Server = GameServer.Start(args);
        UnityWebRequest.ServerOverride = Server.Url;
        if (!booted)
        {
            // The engine's loop holds a pool thread while web requests and the server need others.
            System.Threading.ThreadPool.SetMinThreads(16, 16);
            Engine.Boot(typeof(Globals).Assembly);
            Scenes.RegisterAll();
            booted = true;
        }
        // A new process would start with the character not yet placed, alive and on the newer sync,
        // with no dialog box nor map music, and with no chat open on the title (its Enter would start a draft).
        Dialog.Close();
        // The run keeps one NetSync, which takes the server's time once; a new process takes this server's.
        if (NetSync.instance != null)
            typeof(NetSync).GetField("timeTaken", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(NetSync.instance, false);
        if (MusicPlayer.Instance != null) UnityEngine.Object.DestroyImmediate(MusicPlayer.Instance.gameObject);
        MusicPlayer.SetMaster(1f, 0f);   // an earlier test may have ended dead, its music muted
        Globals.canChat = false;
        Globals.characterFirstLoad = false;
        Globals.alive = true;
        Globals.netVersion = 2;
        Engine.LoadFirstScene(Scenes.Title);
        Engine.Frame();
    }

    /// Runs host commands ("click SE CONNECTER", "hold Right 1", "state"...) and returns what they print.
    public string Do(params string[] commands)
    {
        var o = new StringWriter();
        foreach (string c in commands) Host.Execute(c, o);
        return o.ToString();
    }

    /// From the title screen into the world with the account's first character.
    public void Enter(string account, string password)
    {
        Do("click Nom", "type " + account, "click Mot", "type " + password, "press Enter", "wait 2");
        Do("click LOG IN", "wait 1.5");
    }

    /// Another client's login on this server, sent as the game sends it: its uid and token.
    public string[] Login(string account, string password)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["nickname"] = account, ["password"] = password });
        using var answer = http.Send(new HttpRequestMessage(HttpMethod.Post, Server.Url + "/reborn/login.php") { Content = form });
        return new StreamReader(answer.Content.ReadAsStream()).ReadToEnd().Substring(2).Split('|');
    }

    public void Dispose()
    {
        Server.Stop();
    }
}
