// Stand-in for the Unity engine's object model (plain, not the real engine): Object, Component, Behaviour,
// MonoBehaviour, GameObject, Transform; fake null after Destroy, Instantiate as a deep clone, prefabs as assets.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get { return _name; } set { _name = value; } }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        internal Object CloneObject() { var o = (Object)MemberwiseClone(); o.destroyed = false; return o; }

        /// <summary>Deep-clones a GameObject (or a Component's GameObject, returning the clone's matching component).</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Instantiate(original, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Instantiate(original, position, rotation);
        }
        /// <summary>Destroyed at the end of the frame (OnDestroy, then it equals null).</summary>
        public static void Destroy(Object obj) { Engine.ScheduleDestroy(obj, 0f); }
        /// <summary>Destroyed after t seconds of game time.</summary>
        public static void Destroy(Object obj, float t) { Engine.ScheduleDestroy(obj, t); }
        /// <summary>First match among components (and GameObjects) of active scene objects.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject))
                foreach (var g in Engine.objects) if (!g.destroyed && g.activeInHierarchy) return g as T;
            foreach (var c in Engine.components)
            {
                var t = c as T;
                if (t != null && !c.destroyed && c.gameObject.activeInHierarchy) return t;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal long seq;
        internal bool awoken, started;

        public Component() { go = Engine.pendingOwner; Engine.pendingOwner = null; }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go != null ? go.transform : null; } }
        public override string name
        {
            get { return go != null ? go.name : base.name; }
            set { if (go != null) go.name = value; else base.name = value; }
        }
        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }

        public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
        /// <summary>First T on this object or an active descendant (depth first), else null.</summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }
        /// <summary>Every T on this object and its descendants (self first, depth first); inactive objects skipped, as in Unity.</summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            var list = new List<T>();
            Collect(go, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> list) where T : Component
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.comps) { var t = c as T; if (t != null) list.Add(t); }
            foreach (var child in g.transform.children) Collect(child.gameObject, list);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; the engine resumes it later.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        /// <summary>The routine is not resumed again.</summary>
        public void StopCoroutine(Coroutine routine) { routine.done = true; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool isAsset;
        bool _active = true;
        readonly Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            if (!asset) Engine.objects.Add(this);
            _transform = (Transform)AddComponent(typeof(Transform));
        }

        /// <summary>Host API: a prefab (asset). No messages run for it; it is never found by searches or physics.</summary>
        public static GameObject CreatePrefab(string name) { return new GameObject(name, true); }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = _transform; t != null; t = t.parent)
                    if (!t.gameObject._active) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            Engine.ActiveChanged(this, was);
        }

        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in comps) { var t = c as T; if (t != null && !c.destroyed) return t; }
            return null;
        }
        /// <summary>Runs the component's constructor; Awake at once if the object is active, Start before the next Update.</summary>
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return Engine.AddComponent(this, type, true); }
        public T[] GetComponents<T>() where T : Component { return comps.FindAll(c => c is T && !c.destroyed).ConvertAll(c => (T)c).ToArray(); }
    }

    /// <summary>World position, rotation and scale are stored per transform; moving or turning a parent carries its children.</summary>
    public class Transform : Component
    {
        internal Vector3 pos;
        internal Quaternion rot = Quaternion.identity;
        internal Vector3 scale = Vector3.one;
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get { return pos; }
            set { Move(value - pos); }
        }
        void Move(Vector3 d)
        {
            pos = pos + d;
            foreach (var c in children) c.Move(d);
        }
        public Quaternion rotation
        {
            get { return rot; }
            set
            {
                var dq = value * rot.Inverse();
                rot = value;
                foreach (var c in children) c.Turn(pos, dq);
            }
        }
        void Turn(Vector3 centre, Quaternion dq)
        {
            pos = centre + dq * (pos - centre);
            rot = dq * rot;
            foreach (var c in children) c.Turn(centre, dq);
        }
        public Vector3 localScale { get { return scale; } set { scale = value; } }
        public Vector3 lossyScale { get { return _parent == null ? scale : Vector3.Mul(scale, _parent.lossyScale); } }

        public Transform parent { get { return _parent; } set { SetParent(value); } }

        /// <summary>World position is kept. A child of a prefab becomes part of the prefab (an asset).</summary>
        public void SetParent(Transform p)
        {
            if (p == _parent) return;
            bool was = gameObject.activeInHierarchy;
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
            if (p != null && p.gameObject.isAsset && !gameObject.isAsset) Engine.MakeAsset(gameObject);
            Engine.ActiveChanged(gameObject, was);
        }
    }
}
