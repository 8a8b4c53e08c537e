// Part of the stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are built by
// builders the host registers (Engine.RegisterScene); a load runs at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int m_Handle;
        internal string m_Path, m_Name;

        public string name => m_Name ?? "";
        public string path => m_Path ?? "";
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> order = new List<string>();
        static Scene active;
        static int nextHandle = 1;
        static string pending;

        internal static int ActiveHandle => active.m_Handle;
        internal static bool AnyLoaded => active.m_Handle != 0;

        internal static void Register(string path, Action build)
        {
            path = Normalize(path);
            if (!builders.ContainsKey(path)) order.Add(path);
            builders[path] = build;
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
            return order.FirstOrDefault(k => k.Substring(k.LastIndexOf('/') + 1) == p || k.EndsWith("/" + p));
        }

        /// <summary>
        /// Before the first load this returns a Scene with handle 0 and an empty name and path,
        /// while in Unity a scene is always active once play has started.
        /// </summary>
        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Only a name or path is accepted and the new scene always replaces the old one; Unity
        /// also loads by build index and can add scenes additively.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (Resolve(sceneName) == null) Unknown(sceneName);
            else pending = sceneName;
        }

        static void Unknown(string name) =>
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");

        internal static void RunPendingLoad()
        {
            if (pending == null) return;
            string p = pending;
            pending = null;
            LoadNow(p);
        }

        internal static void LoadNow(string nameOrPath)
        {
            string key = Resolve(nameOrPath);
            if (key == null) { Unknown(nameOrPath); return; }
            bool first = active.m_Handle == 0;
            if (!first)
                foreach (var root in Engine.AllObjectsInCreationOrder().Where(g => g.transform.parent == null && g.sceneHandle != DontDestroyHandle).ToList())
                    Engine.DestroyNow(root);
            int handle = nextHandle++;
            active = new Scene { m_Handle = handle, m_Path = "Assets/" + key + ".unity", m_Name = key.Substring(key.LastIndexOf('/') + 1) };
            if (first)
                foreach (var g in Engine.AllObjectsInCreationOrder())
                    if (g.sceneHandle == 0) g.sceneHandle = handle;
            Engine.BeginBuild();
            try { builders[key]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.EndBuild(); }
            if (first) Engine.RunAfterSceneBootstraps();
        }
    }
}
