// Stand-in for the Unity engine's player loop (engine not available here): the world of objects, the frame
// loop on a simulated clock, messages, coroutines, invokes, deferred destroys and scene loads.
// `Host` is not Unity API: it is the surface the player, the tests and the other stand-ins drive.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        static string dataPath, socialPath, deviceId, resourcesPath;

        public static string DataPath
        {
            get { return dataPath ?? (dataPath = Env("GAME_DATA_DIR", Path.Combine(Directory.GetCurrentDirectory(), "data"))); }
            set { if (value != dataPath) { dataPath = value; PlayerPrefs.ResetCache(); } }
        }
        public static string SocialPath
        {
            get { return socialPath ?? (socialPath = Env("GAME_SOCIAL_DIR", Path.Combine(Directory.GetCurrentDirectory(), "social"))); }
            set { socialPath = value; }
        }
        public static string DeviceId
        {
            get { return deviceId ?? (deviceId = Env("GAME_DEVICE_ID", "device-1")); }
            set { deviceId = value; }
        }
        public static string ResourcesPath
        {
            get { return resourcesPath ?? (resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources")); }
            set { resourcesPath = value; }
        }
        static string Env(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        public static float FrameTime { get; set; } = 1f / 60f;
        public static bool Echo { get; set; }
        public static readonly List<string> Log = new List<string>();
        public static bool QuitRequested { get; set; }
        public static event Action Tick;
        public static event Action Resetting;

        public static void Write(string line)
        {
            lock (Log) Log.Add(line);
            if (Echo) Console.Out.WriteLine(line);
        }

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == World.mainThread;

        public static void RegisterResource(string path, Object asset) { World.resources[path] = asset; }
        public static IDisposable PrefabScope() { World.prefabScope++; return new Scope(); }
        sealed class Scope : IDisposable
        {
            bool closed;
            public void Dispose() { if (!closed) { closed = true; World.prefabScope--; } }
        }

        public static void RegisterScene(string name, Action build) { World.scenes[name] = build; }

        public static void Start(string firstScene)
        {
            World.mainThread = Thread.CurrentThread.ManagedThreadId;
            World.LoadSceneNow(firstScene);
        }

        public static void Post(Action a) { if (a != null) World.posted.Enqueue(a); }

        public static void Frame()
        {
            World.mainThread = Thread.CurrentThread.ManagedThreadId;
            World.RunFrame();
        }

        internal static void RaiseTick() => Tick?.Invoke();

        public static void Run(float seconds)
        {
            int n = (int)Math.Round(seconds / FrameTime);
            if (n < 1 && seconds > 0) n = 1;
            for (int i = 0; i < n; i++) Frame();
        }

        public static void SetMouse(Vector2 screenPos, bool down)
        {
            Input.pendingPos = screenPos;
            if (down != Input.pendingHeld)
            {
                if (down) Input.pendingDown = true; else Input.pendingUp = true;
                Input.pendingHeld = down;
            }
        }
        public static void PressKey(KeyCode k) { lock (Input.pendingKeys) Input.pendingKeys.Add(k); }

        public static void Pause(bool paused)
        {
            foreach (var mb in World.behaviours.ToArray())
                if (!mb.destroyed) World.CallMessage(mb, "OnApplicationPause", new object[] { paused });
        }
        public static void Quit()
        {
            foreach (var mb in World.behaviours.ToArray())
                if (!mb.destroyed) World.CallMessage(mb, "OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        public static IEnumerable<GameObject> Roots()
        {
            foreach (var g in World.objects.ToArray())
                if (!g.destroyed && g.tr.parentTr == null) yield return g;
        }

        public static void Reset()
        {
            World.mainThread = Thread.CurrentThread.ManagedThreadId;
            World.ResetAll();
            QuitRequested = false;
            lock (Log) Log.Clear();
            PlayerPrefs.ResetCache();
            Input.ResetAll();
            Resetting?.Invoke();
        }
    }

    internal static class World
    {
        internal static int mainThread = Thread.CurrentThread.ManagedThreadId;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> assets = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static readonly List<AsyncOperation> asyncOps = new List<AsyncOperation>();
        internal static int prefabScope;
        internal static double time;
        internal static int frame;
        internal static bool inEndOfFrame;
        internal static string activeScene = "";
        internal static string pendingScene;

        internal sealed class InvokeEntry { public MonoBehaviour mb; public string name; public double at; }

        // ---------- registration ----------
        internal static void AttachTransform(GameObject g, Type trType)
        {
            var t = (Transform)Activator.CreateInstance(trType, true);
            t.go = g;
            g.tr = t;
            g.components.Add(t);
        }

        internal static void Register(GameObject g)
        {
            if (prefabScope > 0) { g.isAsset = true; assets.Add(g); }
            else objects.Add(g);
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent: not a component type: " + type);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(g.tr)) return g.tr;
                ReplaceTransform(g, type);
                return g.tr;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = g;
            g.components.Add(c);
            // A new behaviour gets only Awake here. Unity also sends OnEnable to an enabled
            // behaviour on an active object, and this stub sends no OnEnable or OnDisable when
            // objects are activated or deactivated.
            if (c is MonoBehaviour mb && !g.isAsset)
            {
                behaviours.Add(mb);
                if (g.activeInHierarchy) Awake(mb);
            }
            return c;
        }

        static void ReplaceTransform(GameObject g, Type type)
        {
            var old = g.tr;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.go = g;
            t.localPos = old.localPos; t.localRot = old.localRot; t.localScl = old.localScl;
            t.parentTr = old.parentTr;
            t.children = old.children;
            foreach (var c in t.children) c.parentTr = t;
            if (old.parentTr != null) old.parentTr.children[old.parentTr.children.IndexOf(old)] = t;
            g.components[g.components.IndexOf(old)] = t;
            g.tr = t;
            old.destroyed = true;
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            var list = t.go.isAsset ? assets : objects;
            foreach (var g in list)
            {
                if (g.destroyed || g.tr.parentTr != null) continue;
                if (g == t.go) return i;
                i++;
            }
            return 0;
        }

        // ---------- messages ----------
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var m)) return m;
                m = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && (m == null || mi.GetParameters().Length < m.GetParameters().Length)) m = mi;
                    if (m != null) break;
                }
                methodCache[(type, name)] = m;
                return m;
            }
        }

        internal static object CallMessage(MonoBehaviour mb, string name, object[] args)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            object[] a = ps.Length == 0 ? null : new object[ps.Length];
            for (int i = 0; i < ps.Length; i++) a[i] = args != null && i < args.Length ? args[i] : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null);
            try { return m.Invoke(mb, a); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            return null;
        }

        internal static void LogException(Exception e) => Host.Write("Exception: " + e);

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            // This stub runs an Awake that returns IEnumerator as a coroutine. Unity does not run
            // Awake as a coroutine.
            var r = CallMessage(mb, "Awake", null) as IEnumerator;
            if (r != null && !mb.destroyed && mb.go.activeInHierarchy) StartCoroutine(new Coroutine(mb, r));
        }

        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            bool now = g.activeInHierarchy;
            if (wasActive == now) return;
            if (now) AwakeTree(g.tr);
            else StopTree(g.tr);
        }

        static void AwakeTree(Transform t)
        {
            if (!t.go.activeSelfValue) return;
            foreach (var c in t.go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && !mb.awoken && t.go.activeInHierarchy) Awake(mb);
            foreach (var ch in t.children.ToArray()) AwakeTree(ch);
        }

        static void StopTree(Transform t)
        {
            foreach (var c in t.go.components)
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            foreach (var ch in t.children) StopTree(ch);
        }

        // ---------- coroutines ----------
        internal static void StartCoroutine(Coroutine c)
        {
            // For an inactive object the coroutine is quietly marked done. Unity logs an error
            // that the coroutine couldn't be started because the object is inactive.
            if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; return; }
            coroutines.Add(c);
            Step(c);
        }

        static void Step(Coroutine c)
        {
            if (c.done) return;
            c.waitKind = 0;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (c.done) return;
            if (!more) { Finish(c); return; }
            object y = c.routine.Current;
            c.yieldFrame = frame;
            if (y == null) { c.waitKind = 1; return; }
            if (y is WaitForSeconds ws) { c.waitKind = 2; c.until = time + ws.seconds; return; }
            if (y is WaitForEndOfFrame) { c.waitKind = 3; c.yieldFrame = inEndOfFrame ? frame + 1 : frame; return; }
            if (y is AsyncOperation op) { c.waitKind = 5; c.op = op; return; }
            Coroutine child = y as Coroutine;
            if (child == null && y is IEnumerator e2)
            {
                child = new Coroutine(c.owner, e2);
                coroutines.Add(child);
                Step(child);
            }
            if (child != null)
            {
                if (child.done) { c.waitKind = 1; return; }
                c.waitKind = 4; c.child = child; child.parent = c;
                return;
            }
            c.waitKind = 1;
            return;
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            var p = c.parent;
            if (p != null && !p.done && p.waitKind == 4 && p.child == c)
            {
                p.child = null;
                Step(p);
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitKind)
            {
                case 1: return frame > c.yieldFrame;
                case 2: return frame > c.yieldFrame && time >= c.until - 1e-6;
                case 4: return c.child == null || c.child.done;
                case 5: return c.op.isDone;
                default: return false;
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var c in coroutines) if (c.owner == mb) c.done = true;
        }

        // ---------- invoke ----------
        internal static void AddInvoke(MonoBehaviour mb, string name, float t)
        {
            invokes.Add(new InvokeEntry { mb = mb, name = name, at = time + t });
        }
        internal static void CancelInvoke(MonoBehaviour mb) => invokes.RemoveAll(e => e.mb == mb);

        // ---------- destroy ----------
        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            // This stub sends no OnDestroy message when a GameObject or component is destroyed,
            // unlike Unity.
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                var p = g.tr.parentTr;
                if (p != null) p.children.Remove(g.tr);
                g.tr.parentTr = null;
                MarkTree(g);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                c.destroyed = true;
                c.go?.components.Remove(c);
                if (c is MonoBehaviour mb) { StopCoroutines(mb); CancelInvoke(mb); }
            }
            else obj.destroyed = true;
        }

        static void MarkTree(GameObject g)
        {
            g.destroyed = true;
            foreach (var c in g.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) { StopCoroutines(mb); CancelInvoke(mb); }
            }
            foreach (var ch in g.tr.children) MarkTree(ch.go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.go;
            if (g == null) return;
            if (g.tr.parentTr != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g.dontDestroy = true;
        }

        static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            assets.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(e => e.mb.destroyed);
        }

        // ---------- instantiate ----------
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo == null) return original.CloneAsset();

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var order = new List<GameObject>();
            var clone = Cloner.CloneTree(srcGo, map, order);
            clone.name = srcGo.name + "(Clone)";
            Cloner.CopyAll(map);

            var t = clone.tr;
            if (parent != null)
            {
                t.parentTr = parent;
                parent.children.Add(t);
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
                else if (worldStays)
                {
                    t.position = srcGo.tr.position; t.rotation = srcGo.tr.rotation;
                    t.localScl = Div(srcGo.tr.lossyScale, parent.lossyScale);
                }
            }
            else if (pos.HasValue) { t.localPos = pos.Value; t.localRot = rot.Value; }

            bool asset = prefabScope > 0 || (parent != null && parent.go.isAsset);
            foreach (var g in order)
            {
                g.isAsset = asset;
                (asset ? assets : objects).Add(g);
                if (!asset)
                    foreach (var c in g.components) if (c is MonoBehaviour mb) behaviours.Add(mb);
            }
            if (!asset && clone.activeInHierarchy) AwakeTree(clone.tr);
            if (original is GameObject) return clone;
            return (Object)map[original];
        }

        static float D(float a, float b) => b == 0f ? 0f : a / b;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));

        // ---------- find ----------
        static IEnumerable<Transform> LiveTree()
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.tr.parentTr == null)
                    foreach (var t in Walk(g.tr)) yield return t;
        }
        static IEnumerable<Transform> Walk(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToArray())
                foreach (var d in Walk(c)) yield return d;
        }

        internal static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool rooted = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            foreach (var t in LiveTree())
            {
                if (!t.go.activeInHierarchy || t.name != parts[parts.Length - 1]) continue;
                Transform cur = t.parentTr; bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    if (cur == null || cur.name != parts[i]) { ok = false; break; }
                    cur = cur.parentTr;
                }
                if (ok && rooted && cur != null) ok = false;
                if (ok) return t.go;
            }
            return null;
        }

        internal static GameObject FindWithTag(string tag)
        {
            foreach (var t in LiveTree()) if (t.go.activeInHierarchy && t.go.tag == tag) return t.go;
            return null;
        }
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var t in LiveTree())
            {
                if (!t.go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return t.go; continue; }
                foreach (var c in t.go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) yield return c;
            }
        }

        // ---------- scenes ----------
        internal static void LoadSceneNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.tr.parentTr == null && !g.dontDestroy) DestroyNow(g);
            Compact();
            activeScene = name;
            build();
        }

        internal static void RequestScene(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingScene = name;
        }

        // ---------- frame ----------
        internal static void RunFrame()
        {
            frame++;
            // The clock advances by the fixed FrameTime on each frame, however long the frame
            // really took. Unity's time follows the real clock.
            time += Host.FrameTime;
            Input.BeginFrame();

            // Only what was posted before this frame began; what those post runs next frame.
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--)
            {
                try { a(); } catch (Exception e) { LogException(e); }
            }

            // Start (also for components created by other Starts), then Update.
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.destroyed || mb.started || !mb.awoken || !mb.enabledValue || !mb.go.activeInHierarchy) continue;
                    mb.started = true; any = true;
                    var r = CallMessage(mb, "Start", null) as IEnumerator;
                    if (r != null && !mb.destroyed && mb.go.activeInHierarchy) StartCoroutine(new Coroutine(mb, r));
                }
                if (!any) break;
            }
            // Update is the only per-frame message this loop sends. It sends no FixedUpdate or
            // LateUpdate, which Unity does.
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.enabledValue && mb.go.activeInHierarchy) CallMessage(mb, "Update", null);

            foreach (var c in coroutines.ToArray())
                if (!c.done && Ready(c)) Step(c);

            foreach (var e in invokes.ToArray())
            {
                if (e.mb.destroyed || time < e.at - 1e-6 || !invokes.Contains(e)) continue;
                invokes.Remove(e);
                CallMessage(e.mb, e.name, null);
            }

            try { Host.RaiseTick(); } catch (Exception e) { LogException(e); }

            inEndOfFrame = true;
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.waitKind == 3 && c.yieldFrame <= frame) Step(c);
            inEndOfFrame = false;

            var due = pendingDestroy.ToArray();
            pendingDestroy.RemoveRange(0, due.Length);
            foreach (var obj in due) if (!obj.destroyed) DestroyNow(obj);

            foreach (var op in asyncOps.ToArray())
            {
                if (op.progressValue < 0.9f) { op.progressValue = 0.9f; continue; }
                if (op.allowSceneActivation && pendingScene == null)
                {
                    asyncOps.Remove(op);
                    LoadSceneNow(op.sceneName);
                    op.progressValue = 1f; op.done = true;
                }
            }
            if (pendingScene != null)
            {
                string s = pendingScene; pendingScene = null;
                LoadSceneNow(s);
            }
            Compact();
        }

        internal static void ResetAll()
        {
            foreach (var g in objects.ToArray()) if (!g.destroyed) MarkTree(g);
            foreach (var g in assets.ToArray()) if (!g.destroyed) MarkTree(g);
            foreach (var r in resources.Values) if (!ReferenceEquals(r, null)) r.destroyed = true;
            objects.Clear(); assets.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear();
            pendingDestroy.Clear(); scenes.Clear(); resources.Clear(); asyncOps.Clear();
            while (posted.TryDequeue(out _)) { }
            prefabScope = 0; time = 0; frame = 0; inEndOfFrame = false;
            activeScene = ""; pendingScene = null;
        }
    }
}
