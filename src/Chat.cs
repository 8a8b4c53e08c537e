using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

/// <summary>
/// Local chat: the line being typed, the lines sent before it, and the log the
/// chat window shows.
/// </summary>
public class Chat : MonoBehaviour
{
    public const int MaxLength = 100;
    public const float BubbleSeconds = 9.2f;
    const int LogMax = 400;
    public const string LocalChannel = "Village";

    /// <summary>Bumped on every line, so the panel knows when to redraw.</summary>
    public static int LogVersion;
    /// <summary>Set while chat is not allowed, so the window hides too.</summary>
    public static bool LogSuppressed;
    /// <summary>Counts the lines said aloud.</summary>
    public static int Seq;

    public static string Draft = "";
    public static bool Typing { get; private set; }
    public static readonly List<string> Log = new List<string>();
    public static bool LogOpen = true;
    /// <summary>What I last SAID, and when.</summary>
    public static string MyLine = "";
    public static float MyLineAt = -999f;
    public static int ScrollPages;
    /// <summary>A system line, in its own colour.</summary>
    public static void Server(string line) { Add(ChatStyle.In(ChatStyle.Server, ChatStyle.Safe(line))); }
    /// <summary>What a command got back when it failed, in its own colour.</summary>
    public static void Error(string line) { Add(ChatStyle.In(ChatStyle.Error, ChatStyle.Safe(line))); }
    public static void Said(string channel, string speaker, string words) { Add(ChatStyle.Said(channel, speaker, words)); }

    // The last lines I sent, so Up-Arrow can bring one back to send again.
    static readonly List<string> sent = new List<string>();   // what I said, oldest first
    static int recall = -1;                                   // -1: not looking - the draft is a fresh one
    const int HistoryMax = 20;

    /// <summary>
    /// Up steps BACK through what was said, Down steps FORWARD and off the end
    /// gives the draft back empty - each copies the line into Draft, where the
    /// same Return sends it; editing the copy changes only the copy.
    /// </summary>
    static void Recall()
    {
        if (sent.Count == 0) return;
        if (Keys.Pressed(Key.UpArrow))
        {
            // The first Up starts from the newest line; after that each Up steps back and stops at
            // the oldest.
            recall = recall < 0 ? sent.Count - 1 : Mathf.Max(0, recall - 1);
            Draft = sent[recall];
        }
        else if (Keys.Pressed(Key.DownArrow) && recall >= 0)
        {
            recall++;
            // Stepping past the newest line leaves history and clears the draft.
            if (recall >= sent.Count) { recall = -1; Draft = ""; }   // past the newest: a fresh one
            else Draft = sent[recall];
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Bootstrap()
    {
        var go = new GameObject("Chat");
        go.AddComponent<Chat>();
        DontDestroyOnLoad(go);
    }

    /// <summary>
    /// A line sent twice in a row is one entry.
    /// </summary>
    static void Remember(string line)
    {
        // Only consecutive repeats are merged; a line said again later is stored twice.
        if (sent.Count > 0 && sent[sent.Count - 1] == line) return;
        sent.Add(line);
        // History holds at most 20 lines.
        if (sent.Count > HistoryMax) sent.RemoveAt(0);              // the OLDEST falls off
    }

    void OnEnable()
    {
        // Typed characters come through the Input System's text input.
        if (Keyboard.current != null)
            Keyboard.current.onTextInput += OnCharacter;
    }

    void OnDisable()
    {
        if (Keyboard.current != null)
            Keyboard.current.onTextInput -= OnCharacter;
    }

    /// <summary>
    /// Adds a typed character to the draft; control characters are left out.
    /// </summary>
    void OnCharacter(char c)
    {
        if (!Typing) return;
        if (c == '\n' || c == '\r') return;                        // Return
        if (c == '\b') return;                                     // Backspace is handled on its own
        if (c < ' ') return;                                       // anything else non-printable
        // A draft stops growing at MaxLength; further characters are dropped.
        if (Draft.Length < MaxLength)
            Draft += c.ToString();
    }

    void Update()
    {
        // Any blocking screen closes the input and the log window at once and throws the draft
        // away.
        if (!Globals.canChat || Music.Active || Dialog.Open || MainMenu.Open || MenuShop.Open || MenuInn.Busy)
        {
            Typing = false;      // also drops a draft
            Draft = "";
            LogSuppressed = true;
            return;
        }
        LogSuppressed = false;

        if (Keys.Pressed(Key.Enter) || Keys.Pressed(Key.NumpadEnter))
        {
            if (Typing) Send();                                    // Return sends - and does nothing when empty
            else if (!Globals.preventEverything) { Typing = true; recall = -1; }   // a fresh draft - history is walked FROM the newest
        }

        // Not typing: only the log window's keys.
        if (!Typing)
        {
            if (Keys.Pressed(Key.F1)) LogOpen = !LogOpen;              // the window has a Hide button too
            if (LogOpen)
            {
                if (Keys.Pressed(Key.PageUp)) ScrollPages--;
                if (Keys.Pressed(Key.PageDown)) ScrollPages++;
            }
            return;
        }

        Backspace();
        Recall();
        // Escape cancels the draft.
        if (Keys.CancelTyping)
        {
            Escape.Eat();
            Draft = "";
            Typing = false;
            recall = -1;
        }
    }

    // Backspace erases ONCE per PRESS, then after EraseDelay starts repeating
    // while held.
    static float eraseNext;
    const float EraseDelay = 0.36f;     // the pause before the erase repeats
    const float EraseRepeat = 0.055f;   // the time between repeats

    static void Backspace()
    {
        if (!Keys.Held(Key.Backspace))
        {
            eraseNext = 0f;
            return;
        }
        if (Keys.Pressed(Key.Backspace))                               // once on the press...
        {
            Erase();
            eraseNext = Time.time + EraseDelay;
        }
        else
        {
            // A key already held when typing began never had a press, so it does not repeat.
            if (eraseNext == 0f) return;                               // no press seen: nothing to repeat
            if (Time.time < eraseNext) return;                         // still waiting out the delay
            Erase();
            eraseNext += EraseRepeat;                                  // from the last repeat, not from now
            // Should a frame outrun several repeat times, only one erase happens and the next
            // repeat is counted from now.
            if (eraseNext < Time.time) eraseNext = Time.time + EraseRepeat;   // a long frame eats the repeats
        }
    }

    static void Erase()
    {
        if (Draft.Length > 0)
            Draft = Draft.Substring(0, Draft.Length - 1);
    }

    static void Send()
    {
        string line = Draft.Trim();       // leading AND trailing spaces both
        Draft = "";
        Typing = false;
        recall = -1;
        if (line == "") return;

        // Beyond the limit is dropped, not wrapped.
        if (line.Length > MaxLength) line = line.Substring(0, MaxLength);
        // Commands go into history too, so they can be recalled.
        Remember(line);
        // A command is run instead of being said.
        if (ChatCommands.Run(line)) return;
        Seq++;
        MyLine = line;
        MyLineAt = Time.time;
        Said(LocalChannel, Globals.nickname, line);
    }

    public static void Add(string line)
    {
        Log.Add(line);
        // The log holds at most 400 lines; the oldest drops first.
        if (Log.Count > LogMax) Log.RemoveAt(0);
        LogVersion++;
    }
}
