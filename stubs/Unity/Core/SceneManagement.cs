// Part of the stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are built by
// builders the host registers (Engine.RegisterScene); a load runs at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal string m_Path, m_Name;
        internal int m_BuildIndex;

        public int handle => m_Handle;
        public string name => m_Name ?? "";
        public string path => m_Path ?? "";
        public int buildIndex => m_Handle == 0 ? -1 : m_BuildIndex;
        public bool isLoaded => m_Handle != 0 && (m_Handle == SceneManager.DontDestroyHandle || m_Handle == SceneManager.ActiveHandle);
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Engine.AllObjectsInCreationOrder().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> order = new List<string>();
        static Scene active;
        static int nextHandle = 1;
        static string pending;
        static AsyncOperation pendingOp;

        internal static int ActiveHandle => active.m_Handle;
        internal static bool AnyLoaded => active.m_Handle != 0;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => active.m_Handle != 0 ? 1 : 0;
        public static int sceneCountInBuildSettings => order.Count;

        internal static void Register(string path, Action build)
        {
            path = Normalize(path);
            if (!builders.ContainsKey(path)) order.Add(path);
            builders[path] = build;
        }
        internal static void Clear()
        {
            // The events keep their subscribers: scripts may have subscribed from static code that
            // does not run again.
            builders.Clear(); order.Clear(); active = default; pending = null; pendingOp = null;
        }

        static string Normalize(string p)
        {
            p = p.Replace('\\', '/');
            if (p.StartsWith("Assets/")) p = p.Substring(7);
            if (p.EndsWith(".unity")) p = p.Substring(0, p.Length - 6);
            return p;
        }
        static string Resolve(string nameOrPath)
        {
            if (nameOrPath == null) return null;
            string p = Normalize(nameOrPath);
            if (builders.ContainsKey(p)) return p;
            var byName = order.Where(k => k.Substring(k.LastIndexOf('/') + 1) == p || k.EndsWith("/" + p)).ToList();
            return byName.Count > 0 ? byName[0] : null;
        }

        internal static Scene SceneOf(int handle)
        {
            if (handle == active.m_Handle) return active;
            if (handle == DontDestroyHandle) return new Scene { m_Handle = DontDestroyHandle, m_Name = "DontDestroyOnLoad", m_Path = "", m_BuildIndex = -1 };
            return default;
        }

        public static Scene GetActiveScene() => active;
        public static bool SetActiveScene(Scene scene) => scene == active;
        public static Scene GetSceneAt(int index) => active;
        public static Scene GetSceneByName(string name) => active.name == name ? active : default;
        public static Scene GetSceneByPath(string scenePath) => active.path == scenePath ? active : default;
        public static Scene GetSceneByBuildIndex(int buildIndex) => active.buildIndex == buildIndex ? active : default;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Resolve(sceneName) == null) { Unknown(sceneName); return; }
            pending = sceneName;
        }
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= order.Count) { Unknown("build index " + sceneBuildIndex); return; }
            pending = order[sceneBuildIndex];
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (Resolve(sceneName) == null) { Unknown(sceneName); return null; }
            pending = sceneName;
            return pendingOp = new AsyncOperation();
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) =>
            sceneBuildIndex >= 0 && sceneBuildIndex < order.Count ? LoadSceneAsync(order[sceneBuildIndex]) : null;

        static void Unknown(string name) =>
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");

        static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        internal static void RunPendingLoad()
        {
            if (pending == null) return;
            string p = pending;
            var op = pendingOp;
            pending = null; pendingOp = null;
            LoadNow(p);
            op?.Complete();
        }

        internal static void LoadNow(string nameOrPath)
        {
            string key = Resolve(nameOrPath);
            if (key == null) { Unknown(nameOrPath); return; }
            bool first = active.m_Handle == 0;
            var old = active;
            if (!first)
            {
                foreach (var root in Engine.AllObjectsInCreationOrder().Where(g => g.transform.parent == null && g.sceneHandle != DontDestroyHandle).ToList())
                    Engine.DestroyNow(root);
                Safe(() => sceneUnloaded?.Invoke(old));
            }
            int handle = nextHandle++;
            active = new Scene { m_Handle = handle, m_Path = "Assets/" + key + ".unity", m_Name = key.Substring(key.LastIndexOf('/') + 1), m_BuildIndex = order.IndexOf(key) };
            if (first)
                foreach (var g in Engine.AllObjectsInCreationOrder())
                    if (g.sceneHandle == 0) g.sceneHandle = handle;
            Time.LevelLoaded();
            Engine.BeginBuild();
            try { builders[key]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.EndBuild(); }
            var now = active;
            Safe(() => activeSceneChanged?.Invoke(old, now));
            Safe(() => sceneLoaded?.Invoke(now, LoadSceneMode.Single));
            if (first) Engine.RunAfterSceneBootstraps();
        }
    }
}
