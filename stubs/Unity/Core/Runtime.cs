// Part of the stand-in for the Unity engine: Debug, Random, Application, Screen, Cursor, LayerMask
// and the tags/layers read from ProjectSettings/TagManager.asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        static readonly object gate = new object();

        static void Write(LogType type, string message)
        {
            string prefix = type == LogType.Log ? "log: " : type == LogType.Warning ? "warning: " : "error: ";
            lock (gate) Console.Out.WriteLine(prefix + message);
            Application.Notify(message, type);
        }
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Write(LogType.Log, Text(message));
        public static void Log(object message, Object context) => Write(LogType.Log, Text(message));
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message));
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message));
        public static void LogError(object message) => Write(LogType.Error, Text(message));
        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + " " + FirstFrame(exception));
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogAssertion(object message) => Write(LogType.Assert, Text(message));
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message)); }
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }

        static string FirstFrame(Exception e)
        {
            var st = e.StackTrace;
            if (string.IsNullOrEmpty(st)) return "";
            var line = st.Split('\n')[0].Trim();
            return "(" + line + ")";
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static int seed { set => InitState(value); }
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2 - 1, t = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(t)), (float)(r * Math.Sin(t)), (float)z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0);
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, French = 14, Unknown = 42 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static bool isBatchMode => false;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.French;
        public static string productName => "Game";
        public static string companyName => "";
        public static string identifier => "";
        public static string version => "1.0";
        public static string unityVersion => "6000.0.0f1";
        public static string dataPath => Path.Combine(Engine.ProjectRoot ?? Directory.GetCurrentDirectory(), "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "unity-standin");
        public static string temporaryCachePath => Path.GetTempPath();
        public static void Quit() => Engine.QuitRequested = true;
        public static void Quit(int exitCode) => Engine.QuitRequested = true;
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        internal static void Notify(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 960;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static void SetResolution(int width, int height, bool fullscreen) { }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static Texture2D Current { get; private set; }
        public static Vector2 CurrentHotspot { get; private set; }
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            if (texture != null && (hotspot.x < 0 || hotspot.y < 0 || hotspot.x >= texture.width || hotspot.y >= texture.height))
            {
                Debug.LogWarning("Cursor hotspot is outside the texture; the cursor is not changed.");
                return;
            }
            Current = texture;
            CurrentHotspot = hotspot;
        }
        internal static void Reset() { Current = null; CurrentHotspot = Vector2.zero; visible = true; lockState = CursorLockMode.None; }
    }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => Tags.Layer(layerName);
        public static string LayerToName(int layer) => Tags.LayerName(layer);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    // Tags, layers and sorting layers of ProjectSettings/TagManager.asset (Unity's YAML), with the built-ins.
    internal static class Tags
    {
        static readonly string[] builtInTags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        static HashSet<string> tags;
        static string[] layers;
        static List<string> sortingLayers;
        static List<int> sortingLayerIds;

        internal static void Clear() { tags = null; layers = null; sortingLayers = null; sortingLayerIds = null; }

        static void Load()
        {
            if (tags != null) return;
            tags = new HashSet<string>(builtInTags);
            layers = new string[32];
            layers[0] = "Default"; layers[1] = "TransparentFX"; layers[2] = "Ignore Raycast"; layers[4] = "Water"; layers[5] = "UI";
            sortingLayers = new List<string>();
            sortingLayerIds = new List<int>();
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
                        if (section == "m_SortingLayers" && t.StartsWith("uniqueID:") && int.TryParse(t.Substring(9).Trim(), out int uid) && sortingLayerIds.Count > 0)
                            sortingLayerIds[sortingLayerIds.Count - 1] = uid;
                        else if (!line.StartsWith("    ")) section = null;
                        continue;
                    }
                    string item = t.Substring(1).Trim();
                    if (section == "tags" && item.Length > 0) tags.Add(Unquote(item));
                    else if (section == "layers")
                    {
                        if (layerIndex < 32 && item.Length > 0) layers[layerIndex] = Unquote(item);
                        layerIndex++;
                    }
                    else if (section == "m_SortingLayers" && item.StartsWith("name:"))
                    {
                        sortingLayers.Add(Unquote(item.Substring(5).Trim()));
                        sortingLayerIds.Add(sortingLayers.Count - 1);
                    }
                }
            }
            if (sortingLayers.Count == 0) { sortingLayers.Add("Default"); sortingLayerIds.Add(0); }
        }
        static string Unquote(string s) => s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0] ? s.Substring(1, s.Length - 2) : s;

        internal static bool IsDefined(string tag) { Load(); return tag != null && tags.Contains(tag); }
        internal static int Layer(string name) { Load(); return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(layers, name); }
        internal static string LayerName(int layer) { Load(); return layer >= 0 && layer < 32 ? layers[layer] ?? "" : ""; }
        // Sorting layers in order (index = sorting value), with their unique ids.
        internal static IReadOnlyList<string> SortingLayerNames { get { Load(); return sortingLayers; } }
        internal static IReadOnlyList<int> SortingLayerIds { get { Load(); return sortingLayerIds; } }
    }
}
