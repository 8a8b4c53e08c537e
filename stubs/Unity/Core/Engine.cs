// Part of the stand-in for the Unity engine: what Unity's player does around the scripts — the
// object registry, the lifecycle messages, the frame loop, deferred destruction, cloning, boot.
// Not a Unity type: the host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // ---- host API ----
        static string projectRoot;
        public static string ProjectRoot => projectRoot ??= FindProjectRoot();
        public static bool QuitRequested;

        internal static event Action BeforeFrame;    // start of a frame, after Time advanced
        internal static event Action AfterFixedStep; // after each FixedUpdate pass
        internal static event Action AfterUpdate;    // after Update and coroutines, before LateUpdate

        internal static Assembly GameAssembly;
        static readonly List<MethodInfo> afterSceneBootstraps = new List<MethodInfo>();

        public static void RegisterScene(string path, Action build) => SceneManagement.SceneManager.Register(path, build);

        public static void Boot(Assembly game)
        {
            GameAssembly = game;
            afterSceneBootstraps.Clear();
            var early = new List<MethodInfo>();
            foreach (var type in SafeTypes(game))
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                    if (a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) afterSceneBootstraps.Add(m);
                    else early.Add(m);
                }
            foreach (var m in early) Call(null, m, null);
            if (SceneManagement.SceneManager.AnyLoaded) RunAfterSceneBootstraps();
        }

        internal static void RunAfterSceneBootstraps()
        {
            var list = afterSceneBootstraps.ToList();
            afterSceneBootstraps.Clear();
            foreach (var m in list) Call(null, m, null);
        }

        static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static void LoadFirstScene(string path) => SceneManagement.SceneManager.LoadNow(path);

        public static void Frame()
        {
            // Every frame moves the clock by exactly 1/60 s, however long it really took, whereas
            // Unity's player measures each frame's duration; so 60 calls are always one simulated
            // second.
            Time.Advance(1.0 / 60.0);
            Guard(BeforeFrame);
            RunStarts();
            // Unlike Unity, no Time.maximumDeltaTime cap limits the catch-up: every fixed step
            // whose time has been reached runs, so with fixedDeltaTime 0.02 six frames of 1/60 s
            // (0.1 s) give five FixedUpdate passes.
            while (Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-9)
            {
                Time.fixedTimeD += Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                Phase("FixedUpdate");
                Guard(AfterFixedStep);
                Coroutines.Resume(Coroutines.Wait.FixedUpdate);
                Time.inFixedTimeStep = false;
                RunStarts();
            }
            Phase("Update");
            Coroutines.Resume(Coroutines.Wait.Frame);
            Guard(AfterUpdate);
            Phase("LateUpdate");
            Coroutines.Resume(Coroutines.Wait.EndOfFrame);
            ProcessDestroys();
            SceneManagement.SceneManager.RunPendingLoad();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60.0);
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Frame();
                // Wall time only paces the loop: frame i+1 is due at (i+1)/60 s and a late frame
                // is never skipped or stretched, so Run(2) always does 120 frames, whereas Unity
                // would give a late frame a larger deltaTime.
                double due = (i + 1) * 1000.0 / 60.0;
                double left = due - clock.Elapsed.TotalMilliseconds;
                if (left > 1) System.Threading.Thread.Sleep((int)left);
            }
        }

        public static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !go.m_Destroyed) Walk(go, list);
            return list;
        }
        static void Walk(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var c in go.transform.children.ToArray()) if (!c.gameObject.m_Destroyed) Walk(c.gameObject, into);
        }

        // ---- registry ----
        internal static GameObject constructingFor;
        static int creationCounter;
        internal static int NextCreationIndex() => ++creationCounter;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();   // sorted by execution order, then creation
        static int behavioursVersion;
        static Behaviour[] snapshot = new Behaviour[0];
        static int snapshotVersion = -1;
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Component> pendingSync = new List<Component>();
        internal static int building;          // > 0: lifecycle waits until the outer build ends
        internal static int buildingTemplate;  // > 0: new GameObjects are prefab templates

        internal static IEnumerable<GameObject> AllObjectsInCreationOrder() => objects.Where(g => !g.m_Destroyed).ToArray();
        internal static void Register(GameObject go) => objects.Add(go);

        static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();
        static int ExecutionOrder(Type t)
        {
            if (!orderCache.TryGetValue(t, out int o))
                orderCache[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }
        static int Compare(Behaviour a, Behaviour b)
        {
            int c = ExecutionOrder(a.GetType()).CompareTo(ExecutionOrder(b.GetType()));
            return c != 0 ? c : a.creationIndex.CompareTo(b.creationIndex);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is Behaviour b)
            {
                int lo = 0, hi = behaviours.Count;
                while (lo < hi) { int mid = (lo + hi) / 2; if (Compare(behaviours[mid], b) < 0) lo = mid + 1; else hi = mid; }
                behaviours.Insert(lo, b);
                behavioursVersion++;
            }
            RequestSync(c);
        }

        // ---- lifecycle ----
        internal static void BeginBuild() => building++;
        internal static void EndBuild()
        {
            if (--building > 0) return;
            building = 0;
            while (pendingSync.Count > 0)
            {
                var list = pendingSync.ToArray();
                pendingSync.Clear();
                foreach (var c in list) { c.queuedForSync = false; Sync(c); }
            }
        }

        internal static void RequestSync(Component c)
        {
            if (c.m_GameObject == null || c.m_GameObject.isTemplate) return;
            if (building > 0) { if (!c.queuedForSync) { c.queuedForSync = true; pendingSync.Add(c); } }
            else Sync(c);
        }

        internal static void SyncHierarchy(GameObject go)
        {
            if (go.isTemplate) return;
            var comps = new List<Component>();
            Collect(go, comps);
            if (building > 0) { foreach (var c in comps) RequestSync(c); return; }
            foreach (var c in comps) Sync(c);
        }
        static void Collect(GameObject go, List<Component> into)
        {
            into.AddRange(go.components);
            foreach (var t in go.transform.children.ToArray()) Collect(t.gameObject, into);
        }

        static void Sync(Component c)
        {
            var go = c.m_GameObject;
            if (c.m_Destroyed || go == null || go.m_Destroyed || go.isTemplate) return;
            bool active = go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Message(c, "Awake");
                if (c.m_Destroyed || go.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            if (c is Behaviour b)
            {
                bool want = active && b.enabled && b.awoken;
                if (want && !b.enableCalled)
                {
                    b.enableCalled = true;
                    if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
                    Message(b, "OnEnable");
                }
                else if (!want && b.enableCalled)
                {
                    b.enableCalled = false;
                    Message(b, "OnDisable");
                }
                if (!go.activeInHierarchy && b is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToList();
                pendingStart.Clear();
                list.Sort(Compare);
                foreach (var b in list)
                {
                    if (b.m_Destroyed || b.started || !b.enableCalled) continue;
                    b.started = true;
                    var m = FindMethod(b.GetType(), "Start");
                    if (m == null || m.GetParameters().Length != 0) continue;
                    var result = Call(b, m, null);
                    if (result is IEnumerator e && b is MonoBehaviour mb && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
                        Coroutines.Start(mb, e);
                }
            }
        }

        static void Phase(string message)
        {
            if (snapshotVersion != behavioursVersion) { snapshot = behaviours.ToArray(); snapshotVersion = behavioursVersion; }
            foreach (var b in snapshot)
            {
                if (b.m_Destroyed || !b.enableCalled || !b.started) continue;
                var m = FindMethod(b.GetType(), message);
                if (m != null && m.GetParameters().Length == 0) Call(b, m, null);
            }
        }

        internal static void Message(Component c, string message)
        {
            var m = FindMethod(c.GetType(), message);
            if (m != null && m.GetParameters().Length == 0) Call(c, m, null);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                          .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                          .OrderBy(m => m.GetParameters().Length).ToArray();
                if (ms.Length > 0) { found = ms[0]; break; }
            }
            methodCache[(type, name)] = found;
            return found;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (ArgumentException e) { Debug.LogException(e, target as Object); }
            return null;
        }
        static void Guard(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
                try { d(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- destruction ----
        static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        internal static void QueueDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.timeD + Math.Max(0f, delay)));

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = destroyQueue.Where(d => d.due <= Time.timeD + 1e-9).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(d => d.due <= Time.timeD + 1e-9);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go)
            {
                var gos = new List<GameObject>();
                Walk(go, gos);
                foreach (var g in gos)
                    foreach (var c in g.components.ToArray())
                        if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; Message(b, "OnDisable"); }
                foreach (var g in gos)
                    foreach (var c in g.components.ToArray())
                        if (c.awoken && !c.m_Destroyed) { c.awoken = false; Message(c, "OnDestroy"); }
                foreach (var g in gos)
                {
                    foreach (var c in g.components) Forget(c);
                    g.m_Destroyed = true;
                    objects.Remove(g);
                }
                go.transform.m_Parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; Message(b, "OnDisable"); }
                if (c.awoken) { c.awoken = false; Message(c, "OnDestroy"); }
                Forget(c);
                c.m_GameObject?.RemoveComponent(c);
            }
            else obj.m_Destroyed = true;
        }
        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (c is Behaviour b && behaviours.Remove(b)) behavioursVersion++;
            pendingStart.Remove(c as Behaviour);
        }

        // ---- cloning (Instantiate) ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            BeginBuild();
            GameObject copy;
            try
            {
                if (src.isTemplate && src.prefabSource != null && src.transform.parent == null)
                {
                    copy = Resources.BuildPrefab(src.prefabSource, false);
                    copy.SetActiveSilently(src.activeSelf);   // a template deactivated by a script stays so
                    Pair(src, copy, map);
                }
                else
                {
                    copy = CloneTree(src, map);
                    foreach (var kv in map)
                        if (kv.Key is Component from && !(from is Transform)) CopyFields(from, (Component)kv.Value, map);
                }
                copy.name = src.name + "(Clone)";
                if (parent != null)
                {
                    if (worldStays) copy.transform.position = src.transform.position;
                    copy.transform.SetParent(parent, worldStays);
                }
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            }
            finally { EndBuild(); }
            return original is Component ? map[original] : copy;
        }

        static void Pair(GameObject a, GameObject b, Dictionary<Object, Object> map)
        {
            map[a] = b;
            for (int i = 0; i < a.components.Count && i < b.components.Count; i++) map[a.components[i]] = b.components[i];
            for (int i = 0; i < a.transform.childCount && i < b.transform.childCount; i++)
                Pair(a.transform.GetChild(i).gameObject, b.transform.GetChild(i).gameObject, map);
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.SetActiveSilently(src.activeSelf);
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            var t = go.transform;
            if (src.transform is RectTransform sr) ((RectTransform)t).CopyLayout(sr);
            else t.m_LocalPosition = src.transform.m_LocalPosition;
            t.m_LocalScale = src.transform.m_LocalScale;
            t.m_LocalRotation = src.transform.m_LocalRotation;
            map[src.transform] = t;
            foreach (var c in src.components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var was = constructingFor;
                constructingFor = go;
                Component nc;
                try { nc = (Component)Activator.CreateInstance(c.GetType(), true); }
                finally { constructingFor = was; }
                go.components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
                RegisterComponent(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children.ToArray())
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
            for (var t = from.GetType(); t != null && !baseTypes.Contains(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engineType) continue;
                    if (!engineType && !SerializedFields.IsSerialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            // Arrays and List<T> get a new container with each element remapped, but only one
            // level deep: a plain object inside them stays the same instance in both copies.
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) copy.Add(Remap(e, map));
                return copy;
            }
            // Any other reference value, such as an instance of a [Serializable] plain class, is
            // shared by original and clone, whereas Unity's Instantiate gives the clone its own
            // copy through serialization.
            return v;
        }

        // ---- project root ----
        static string FindProjectRoot()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets")) && Directory.Exists(Path.Combine(d.FullName, "ProjectSettings")))
                        return d.FullName;
            return null;
        }
    }
}
