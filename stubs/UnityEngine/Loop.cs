// Stand-in for the Unity engine's player loop (plain, not the real engine): the host-driven frame loop (Engine),
// engine messages found by name, coroutines, Destroy, Instantiate, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal object wait;       // what the routine yielded last
        internal int waitFrame;     // frame of that yield
        internal double waitUntil;  // WaitForSeconds: game time to resume at
    }

    public static class Time
    {
        internal static double now, fixedNow;
        internal static bool inFixed;
        static float _fixedDeltaTime = 0.02f, _timeScale = 1f;
        internal static float frameDelta;
        public static float time { get { return (float)(inFixed ? fixedNow : now); } }
        public static float deltaTime { get { return inFixed ? _fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get { return _fixedDeltaTime; } set { _fixedDeltaTime = value; } }
        /// <summary>Game time (deterministic), not wall-clock time.</summary>
        public static float realtimeSinceStartup { get { return (float)now; } }
        public static float timeScale { get { return _timeScale; } set { _timeScale = value; } }
        internal static void Reset() { now = fixedNow = 0; inFixed = false; frameDelta = 0f; _fixedDeltaTime = 0.02f; _timeScale = 1f; }
    }

    /// <summary>Host API: drives the stand-in engine frame by frame.</summary>
    public static class Engine
    {
        /// <summary>
        /// Every Frame() advances game time by exactly this amount times timeScale, unlike Unity,
        /// whose frame time is measured from the real clock.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Raised at the start of every Frame(), on the main thread (plug-in stand-ins deliver callbacks here). Reset keeps it.</summary>
        public static event Action FrameStarted;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static GameObject pendingOwner;
        internal static int frameCount;
        static long _seq;
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> _destroys = new List<KeyValuePair<Object, double>>();
        static bool _building;

        /// <summary>Live scene objects in creation order (prefabs excluded).</summary>
        public static IList<GameObject> Objects
        {
            get { return objects.FindAll(g => !g.destroyed).AsReadOnly(); }
        }

        /// <summary>First live scene object with that name, active or not; null if none.</summary>
        public static GameObject Find(string name)
        {
            foreach (var g in objects) if (!g.destroyed && g.name == name) return g;
            return null;
        }

        /// <summary>Forgets every object and all engine state; tests call it between tests.</summary>
        public static void Reset()
        {
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            objects.Clear(); components.Clear(); _coroutines.Clear(); _destroys.Clear();
            pendingOwner = null; frameCount = 0; _building = false;
            Time.Reset(); Input.Reset(); Physics2D.Reset();
            Exceptions.Clear();
            Application.Reset(); Handheld.VibrateCount = 0;
            PlayerPrefs.Reset(); Social.Reset();
        }

        /// <summary>One frame: Start, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update, coroutines, LateUpdate, destroys.</summary>
        public static void Frame()
        {
            frameCount++;
            var started = FrameStarted;
            if (started != null)
                try { started(); } catch (Exception e) { Report(e, "Engine.FrameStarted"); }
            // What the host or a plug-in callback destroyed since the last frame goes now, before physics, as it would
            // have gone at the end of the frame whose Update ran it in the engine.
            ProcessDestroys();
            Input.location.Tick();
            RunStarts();
            double next = Time.now + FrameTime * Time.timeScale;
            double fdt = Time.fixedDeltaTime;
            while (Time.fixedNow + fdt <= next + 1e-7)
            {
                Time.fixedNow += fdt;
                Time.inFixed = true;
                try
                {
                    RunStarts();
                    foreach (var b in Live()) Send(b, "FixedUpdate");
                    Physics2D.Step((float)fdt);
                    ResumeCoroutines(true);
                }
                finally { Time.inFixed = false; }
            }
            Time.now = next;
            Time.frameDelta = FrameTime * Time.timeScale;
            RunStarts();
            foreach (var b in Live()) Send(b, "Update");
            ResumeCoroutines(false);
            foreach (var b in Live()) Send(b, "LateUpdate");
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>Host API: sends OnApplicationPause(paused) to every live behaviour, as the phone pausing the app would.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var b in Live()) Send(b, "OnApplicationPause", paused);
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name);
            MethodInfo m;
            if (_methods.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argc && !mi.ContainsGenericParameters) { m = mi; break; }
                if (m != null) break;
            }
            _methods[key] = m;
            return m;
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var m = FindMethod(b.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Report(e, b.GetType().Name + "." + message); }
        }

        internal static void Report(Exception e, string where)
        {
            Console.Error.WriteLine("[engine] exception in " + where + ": " + e.Message);
            Console.Error.WriteLine(e.StackTrace);
            Exceptions.Add(e);
            Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }

        /// <summary>Started, enabled behaviours of active scene objects, in creation order (a snapshot).</summary>
        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (var c in components)
            {
                var b = c as MonoBehaviour;
                if (b != null && b.started && !b.destroyed && b.enabled && b.go.activeInHierarchy) list.Add(b);
            }
            return list;
        }

        static void RunStarts()
        {
            for (int i = 0; i < components.Count; i++)
            {
                var b = components[i] as MonoBehaviour;
                if (b == null || b.started || !b.awoken || b.destroyed || !b.enabled || !b.go.activeInHierarchy) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        static void Awake(List<Component> list)
        {
            list.Sort((a, b) => a.seq.CompareTo(b.seq));
            foreach (var c in list)
            {
                if (c.awoken || c.destroyed || c.go.isAsset || !c.go.activeInHierarchy) continue;
                c.awoken = true;
                var b = c as MonoBehaviour;
                // Only Awake is sent here, whereas Unity follows Awake with OnEnable on an enabled
                // behaviour.
                if (b != null) Send(b, "Awake");
            }
        }

        // ---- object model support ----
        internal static Component AddComponent(GameObject g, Type type, bool awake)
        {
            var prev = pendingOwner;
            pendingOwner = g;
            Component c;
            try { c = (Component)(Activator.CreateInstance(type, true) ?? RuntimeHelpers.GetUninitializedObject(type)); }
            finally { pendingOwner = prev; }
            c.go = g;
            c.seq = ++_seq;
            g.comps.Add(c);
            if (!g.isAsset) components.Add(c);
            if (awake && !_building && !g.isAsset && g.activeInHierarchy) Awake(new List<Component> { c });
            return c;
        }

        static void Subtree(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (var t in g.transform.children) Subtree(t.gameObject, into);
        }

        /// <summary>After an activeSelf or parent change: Awake what became active, stop coroutines of what became inactive.</summary>
        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            bool isActive = g.activeInHierarchy;
            if (wasActive == isActive || g.isAsset) return;
            var tree = new List<GameObject>();
            Subtree(g, tree);
            if (isActive)
            {
                var list = new List<Component>();
                foreach (var o in tree) if (o.activeInHierarchy) foreach (var c in o.comps) if (!c.awoken) list.Add(c);
                if (!_building) Awake(list);
            }
            else foreach (var o in tree) StopCoroutines(o);
        }

        internal static void MakeAsset(GameObject g)
        {
            var tree = new List<GameObject>();
            Subtree(g, tree);
            foreach (var o in tree)
            {
                o.isAsset = true;
                objects.Remove(o);
                foreach (var c in o.comps) components.Remove(c);
                StopCoroutines(o);
            }
        }

        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var og = original as GameObject ?? (original is Component ? ((Component)original).go : null);
            if (og == null) { var o = original.CloneObject(); o.name = original.name + "(Clone)"; return o; }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var made = new List<GameObject>();
            _building = true;
            GameObject root;
            try
            {
                root = CloneTree(og, null, map, pairs, made);
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            }
            finally { _building = false; }
            root.name = og.name + "(Clone)";
            root.transform.position = position;
            root.transform.rotation = rotation;
            var list = new List<Component>();
            foreach (var g in made) if (g.activeInHierarchy) list.AddRange(g.comps);
            Awake(list);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map,
            List<KeyValuePair<Component, Component>> pairs, List<GameObject> made)
        {
            var g = new GameObject(src.name);
            made.Add(g);
            map[src] = g;
            var st = src.transform; var t = g.transform;
            map[st] = t;
            t.pos = st.pos; t.rot = st.rot; t.scale = st.scale;
            if (parent != null) t.SetParent(parent);
            if (!src.activeSelf) g.SetActive(false);
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = AddComponent(g, c.GetType(), false);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var child in st.children) CloneTree(child.gameObject, t, map, pairs, made);
            return g;
        }

        /// <summary>
        /// Every instance field is copied, private non-serialized ones included, unlike Unity,
        /// whose Instantiate copies only serialized fields.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        /// <summary>References into the original hierarchy point at the clones; arrays and lists are copied; other references are shared.</summary>
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            var o = v as Object;
            if (!ReferenceEquals(o, null)) { Object n; return map.TryGetValue(o, out n) ? n : o; }
            var ue = v as Events.UnityEvent;
            if (ue != null) return ue.Copy();
            var a = v as Array;
            if (a != null && a.Rank == 1)
            {
                var na = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                return na;
            }
            if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in src) nl.Add(Remap(e, map));
                return nl;
            }
            // Any other reference is shared with the original, including an instance of a
            // serializable plain class, whereas Unity gives the clone its own copy of such a
            // serialized field.
            return v;
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            _destroys.Add(new KeyValuePair<Object, double>(obj, Time.now + delay));
        }

        static void ProcessDestroys()
        {
            bool any = false;
            for (int guard = 0; guard < 100; guard++)
            {
                var due = _destroys.FindAll(p => p.Value <= Time.now + 1e-7);
                if (due.Count == 0) break;
                _destroys.RemoveAll(p => p.Value <= Time.now + 1e-7);
                foreach (var p in due) DestroyNow(p.Key);
                any = true;
            }
            if (any)
            {
                objects.RemoveAll(g => g.destroyed);
                components.RemoveAll(c => c.destroyed);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var g = obj as GameObject;
            var comp = obj as Component;
            if (g != null)
            {
                var tree = new List<GameObject>();
                Subtree(g, tree);
                foreach (var o in tree) foreach (var c in o.comps.ToArray()) SendDestroy(c);
                foreach (var o in tree)
                {
                    StopCoroutines(o);
                    foreach (var c in o.comps) c.destroyed = true;
                    o.destroyed = true;
                }
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
            }
            else if (comp != null)
            {
                if (comp is Transform) { Console.Error.WriteLine("[engine] cannot destroy a Transform; destroy its GameObject"); return; }
                SendDestroy(comp);
                var b = comp as MonoBehaviour;
                if (b != null) foreach (var co in _coroutines) if (co.owner == b) co.done = true;
                comp.go.comps.Remove(comp);
                comp.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void SendDestroy(Component c)
        {
            var b = c as MonoBehaviour;
            if (b != null && b.awoken && !b.destroyed && !b.go.isAsset) Send(b, "OnDestroy");
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = owner };
            if (routine == null || owner.destroyed || !owner.go.activeInHierarchy || owner.go.isAsset)
            {
                Console.Error.WriteLine("[engine] coroutine not started: " + owner.GetType().Name + " is inactive or destroyed");
                co.done = true;
                return co;
            }
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        static void StopCoroutines(GameObject g)
        {
            foreach (var co in _coroutines) if (co.owner.go == g) co.done = true;
        }

        static bool Ready(Coroutine co, bool fixedStep)
        {
            var w = co.wait;
            if (w is WaitForFixedUpdate) return fixedStep;
            if (fixedStep) return false;
            if (w is WaitForSeconds) return co.waitFrame < frameCount && Time.now >= co.waitUntil - 1e-7;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is WWW) return ((WWW)w).isDone;
            return co.waitFrame < frameCount;
        }

        static void ResumeCoroutines(bool fixedStep)
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co, fixedStep)) Step(co);
            }
            _coroutines.RemoveAll(c => c.done);
        }

        static void Step(Coroutine co)
        {
            while (true)
            {
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception e)
                {
                    string n = co.routine.GetType().Name;
                    int a = n.IndexOf('<'), z = n.IndexOf('>');
                    Report(e, co.owner.GetType().Name + "." + (a >= 0 && z > a ? n.Substring(a + 1, z - a - 1) : n));
                    more = false;
                }
                if (!more || co.done)
                {
                    co.done = true;
                    foreach (var p in _coroutines.ToArray()) if (!p.done && p.wait == co) Step(p);
                    return;
                }
                var w = co.routine.Current;
                var nested = w as IEnumerator;
                if (nested != null) w = StartCoroutine(co.owner, nested);
                co.wait = w;
                co.waitFrame = frameCount;
                var ws = w as WaitForSeconds;
                if (ws != null) co.waitUntil = Time.now + ws.seconds;
                var wc = w as Coroutine;
                if (wc != null && wc.done) continue;
                return;
            }
        }
    }
}
