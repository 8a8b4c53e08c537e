// Part of the stand-in for the Unity engine: Debug, Random, Application, Screen, Cursor, LayerMask
// and the tags/layers read from ProjectSettings/TagManager.asset.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(LogType type, string message)
        {
            string prefix = type == LogType.Log ? "log: " : type == LogType.Warning ? "warning: " : "error: ";
            lock (gate) Console.Out.WriteLine(prefix + message);
        }
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Write(LogType.Log, Text(message));
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message));
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message));
        public static void LogError(object message) => Write(LogType.Error, Text(message));
        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + " " + FirstFrame(exception));
        public static void LogException(Exception exception, Object context) => LogException(exception);

        static string FirstFrame(Exception e) =>
            string.IsNullOrEmpty(e.StackTrace) ? "" : "(" + e.StackTrace.Split('\n')[0].Trim() + ")";
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at true here, while Unity reports false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Only raises Engine.QuitRequested for the host to act on; Unity's Quit shuts the player
        /// down.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1280 by 960 here, unlike Unity, which reports the current
        /// size of the game window.
        /// </summary>
        public static int width => 1280;
        public static int height => 960;
    }

    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        /// <summary>The texture shown (null: the system cursor); the host prints it.</summary>
        public static Texture2D current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            if (texture != null && (hotspot.x < 0 || hotspot.y < 0 || hotspot.x >= texture.width || hotspot.y >= texture.height))
                Debug.LogWarning("Cursor hotspot is outside the texture; the cursor is not changed.");
            else current = texture;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static int NameToLayer(string layerName) => Tags.Layer(layerName);
    }

    // Tags and layers of ProjectSettings/TagManager.asset (Unity's YAML), with the built-ins.
    internal static class Tags
    {
        static readonly string[] builtInTags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        static HashSet<string> tags;
        static string[] layers;

        static void Load()
        {
            if (tags != null) return;
            tags = new HashSet<string>(builtInTags);
            layers = new string[32];
            layers[0] = "Default"; layers[1] = "TransparentFX"; layers[2] = "Ignore Raycast"; layers[4] = "Water"; layers[5] = "UI";
            string root = Engine.ProjectRoot;
            string file = root == null ? null : Path.Combine(root, "ProjectSettings", "TagManager.asset");
            if (file != null && File.Exists(file))
            {
                string section = null;
                int layerIndex = 0;
                foreach (var raw in File.ReadAllLines(file))
                {
                    string line = raw.TrimEnd();
                    string t = line.Trim();
                    if (t.Length == 0) continue;
                    if (!t.StartsWith("-") && t.EndsWith(":") && !t.Contains(" ")) { section = t.TrimEnd(':'); layerIndex = 0; continue; }
                    if (!t.StartsWith("-"))
                    {
                        if (!line.StartsWith("    ")) section = null;
                        continue;
                    }
                    string item = t.Substring(1).Trim();
                    if (section == "tags" && item.Length > 0) tags.Add(Unquote(item));
                    else if (section == "layers")
                    {
                        if (layerIndex < 32 && item.Length > 0) layers[layerIndex] = Unquote(item);
                        layerIndex++;
                    }
                }
            }
        }
        static string Unquote(string s) => s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0] ? s.Substring(1, s.Length - 2) : s;

        internal static bool IsDefined(string tag) { Load(); return tag != null && tags.Contains(tag); }
        internal static int Layer(string name) { Load(); return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(layers, name); }
    }
}
