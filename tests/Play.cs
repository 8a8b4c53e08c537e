using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// Plays the game the way stubs/Player does, for the job tests: the engine is booted once for the
/// whole run, each test gets its own server stand-in and starts again from the title screen.
public sealed class Play : IDisposable
{
    static bool booted;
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
            Engine.Boot(typeof(Globals).Assembly);
            Scenes.RegisterAll();
            booted = true;
        }
        // A new process would start with the character not yet placed, alive and on the newer sync.
        Globals.characterFirstLoad = false;
        Globals.alive = true;
        Globals.netVersion = 2;
        Globals.canChat = false;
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

    /// From the title screen into the world with the account's character at that index.
    public void Enter(string account, string password, int character = 0)
    {
        Do("click Nom", "type " + account, "click Mot", "type " + password, "press Enter", "wait 1");
        Do("wait 1");
        for (int i = 0; i < character; i++) Do("wait 0.5");
        if (character > 0) Do("click Niveau");
        Do("click LOG IN", "wait 1.5");
    }

    public void Dispose()
    {
        Server.Stop();
    }
}
