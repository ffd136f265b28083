// Stand-in for the Unity engine's 2D physics (plain, not the real engine): bodies move by their velocity each fixed
// step (kinematic ones by MovePosition), circle/box/polygon-bounds overlap tests, triggers, bounces (a circle that
// meets a moving body takes the slip along the contact as spin), OverlapPoint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A dynamic body feels no gravity or mass and moves by its velocity alone, unlike Unity, where
    /// gravityScale defaults to 1 and pulls the body down.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        Vector2 _velocity;
        float _angle; Quaternion _angleRot = new Quaternion(9f, 9f, 9f, 9f);
        internal bool hasTarget, byVelocity;
        internal Vector2 target, stepDelta, contactVelocity;

        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }
        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }
        /// <summary>Degrees about Z, not wrapped (as a body's angle); follows the transform if that was turned directly.</summary>
        public float rotation
        {
            get
            {
                var q = transform.rotation;
                if (q.x != _angleRot.x || q.y != _angleRot.y || q.z != _angleRot.z || q.w != _angleRot.w)
                {
                    float z = q.eulerAngles.z;
                    _angle = z > 180f ? z - 360f : z;
                    _angleRot = q;
                }
                return _angle;
            }
            set { _angle = value; transform.rotation = _angleRot = Quaternion.AngleAxis(value, Vector3.forward); }
        }
        /// <summary>Applied at the next physics step.</summary>
        public void MovePosition(Vector2 position) { target = position; hasTarget = true; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        internal virtual bool GetShape(out Shape s) { s = default(Shape); return false; }

        internal Vector2 World(Vector2 local)
        {
            var t = transform;
            return t.position + t.rotation * (Vector3)Vector2.Scale(local + offset, t.lossyScale);
        }
        internal Rigidbody2D Body()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var rb = t.gameObject.GetComponent<Rigidbody2D>();
                if (rb != null) return rb;
            }
            return null;
        }
        internal bool Shaped(Vector2[] local, out Shape s)
        {
            s = default(Shape);
            if (local == null || local.Length == 0) return false;
            s.min = s.max = World(local[0]);
            foreach (var p in local)
            {
                var w = World(p);
                s.min = new Vector2(Math.Min(s.min.x, w.x), Math.Min(s.min.y, w.y));
                s.max = new Vector2(Math.Max(s.max.x, w.x), Math.Max(s.max.y, w.y));
            }
            return true;
        }
    }

    /// <summary>A world shape: a circle, or an axis-aligned box (boxes and polygons use their bounds).</summary>
    internal struct Shape
    {
        public bool circle;
        public Vector2 c, min, max;
        public float r;
        public bool Contains(Vector2 p)
        {
            return circle ? (p - c).magnitude <= r : p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        float _radius = 0.5f;
        public float radius { get { return _radius; } set { _radius = value; } }
        internal override bool GetShape(out Shape s)
        {
            var ls = transform.lossyScale;
            s = new Shape { circle = true, c = World(Vector2.zero), r = _radius * Math.Max(Math.Abs(ls.x), Math.Abs(ls.y)) };
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 _size = new Vector2(1f, 1f);
        public Vector2 size { get { return _size; } set { _size = value; } }
        internal override bool GetShape(out Shape s)
        {
            float x = _size.x / 2f, y = _size.y / 2f;
            return Shaped(new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) }, out s);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        readonly List<Vector2[]> _paths = new List<Vector2[]> {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };
        public Vector2[] points { get { return (Vector2[])_paths[0].Clone(); } set { _paths[0] = (Vector2[])value.Clone(); } }
        public void SetPath(int index, Vector2[] points)
        {
            while (_paths.Count <= index) _paths.Add(new Vector2[0]);
            _paths[index] = (Vector2[])points.Clone();
        }
        internal override bool GetShape(out Shape s)
        {
            var all = new List<Vector2>();
            foreach (var p in _paths) all.AddRange(p);
            return Shaped(all.ToArray(), out s);
        }
    }

    public struct JointTranslationLimits2D
    {
        public float min { get; set; }
        public float max { get; set; }
    }
    /// <summary>Joints hold their data only; they do not constrain bodies.</summary>
    public class Joint2D : Behaviour { }
    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 connectedAnchor { get; set; }
    }
    public sealed class SliderJoint2D : AnchoredJoint2D
    {
        public JointTranslationLimits2D limits { get; set; }
    }

    public struct ContactPoint2D
    {
        internal Vector2 _point, _normal;
        public Vector2 point { get { return _point; } }
        public Vector2 normal { get { return _normal; } }
    }

    public class Collision2D
    {
        internal GameObject _gameObject;
        internal Collider2D _collider;
        internal Rigidbody2D _rigidbody;
        internal ContactPoint2D[] _contacts;
        /// <summary>The other object.</summary>
        public GameObject gameObject { get { return _gameObject; } }
        public Collider2D collider { get { return _collider; } }
        public Rigidbody2D rigidbody { get { return _rigidbody; } }
        public ContactPoint2D[] contacts { get { return _contacts; } }
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> _prevTriggers = new HashSet<(Collider2D, Collider2D)>();
        internal static void Reset() { _prevTriggers.Clear(); }

        static bool Live(Component c) { return !c.destroyed && !c.go.isAsset && c.go.activeInHierarchy; }
        static List<Collider2D> Colliders()
        {
            var list = new List<Collider2D>();
            foreach (var c in Engine.components) { var col = c as Collider2D; if (col != null && col.enabled && Live(col)) list.Add(col); }
            return list;
        }

        /// <summary>The first enabled collider (creation order) whose area contains the point, else null.</summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            Shape s;
            foreach (var c in Colliders()) if (c.GetShape(out s) && s.Contains(point)) return c;
            return null;
        }

        internal static void Step(float dt)
        {
            var bodies = new List<Rigidbody2D>();
            foreach (var c in Engine.components) { var rb = c as Rigidbody2D; if (rb != null && Live(rb)) bodies.Add(rb); }
            float maxMove = 0f;
            foreach (var b in bodies)
            {
                b.byVelocity = !b.hasTarget;
                if (b.hasTarget) { b.stepDelta = b.target - b.position; b.hasTarget = false; b.contactVelocity = b.stepDelta / dt; }
                else { b.stepDelta = b.velocity * dt; b.contactVelocity = b.velocity; }
                maxMove = Math.Max(maxMove, b.stepDelta.magnitude);
            }
            // Substeps keep fast bodies from passing through thin colliders.
            int n = Math.Max(1, Math.Min(16, (int)Math.Ceiling(maxMove / 0.1f)));
            var colliders = Colliders();
            var owner = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (var c in colliders) owner[c] = c.Body();
            var triggers = new HashSet<(Collider2D, Collider2D)>();
            var done = new HashSet<(Collider2D, Collider2D)>();
            var events = new List<Action>();
            for (int s = 0; s < n; s++)
            {
                foreach (var b in bodies)
                {
                    b.position = b.position + (b.byVelocity ? b.velocity * dt : b.stepDelta) / n;
                    if (b.angularVelocity != 0f) b.rotation = b.rotation + b.angularVelocity * dt / n;
                }
                foreach (var b in bodies)
                {
                    // Kinematic bodies are skipped, so a kinematic body entering a static trigger
                    // raises no OnTriggerEnter2D here, though it does in Unity.
                    if (b.isKinematic) continue;
                    foreach (var mine in colliders)
                    {
                        if (owner[mine] != b) continue;
                        foreach (var other in colliders)
                        {
                            var ob = owner[other];
                            if (ob == b) continue;
                            var key = mine.seq < other.seq ? (mine, other) : (other, mine);
                            Vector2 normal, point; float pen;
                            if (!Overlap(mine, other, out normal, out pen, out point)) continue;
                            var bodyGo = b.gameObject;
                            var otherGo = ob != null ? ob.gameObject : other.gameObject;
                            if (mine.isTrigger || other.isTrigger)
                            {
                                // Only enter messages exist: a pair is not announced again while
                                // it stays overlapped, and no OnTriggerStay2D or OnTriggerExit2D
                                // follows, as it would in Unity.
                                if (triggers.Add(key) && !_prevTriggers.Contains(key))
                                {
                                    Collider2D m = mine, o = other;
                                    events.Add(() => Message(bodyGo, "OnTriggerEnter2D", o));
                                    events.Add(() => Message(otherGo, "OnTriggerEnter2D", m));
                                }
                                continue;
                            }
                            // The other side acts as immovable at its contact velocity, so mass
                            // plays no part and the other body's velocity is changed only in its
                            // own pass, whereas Unity shares the impulse by mass.
                            var vo = ob != null ? ob.contactVelocity : Vector2.zero;
                            var rel = b.velocity - vo;
                            float vn = Vector2.Dot(rel, normal);
                            if (vn >= 0f) continue;
                            b.position = b.position + normal * pen;
                            // The approaching part of the relative velocity is reversed in full, a
                            // perfectly elastic bounce, whereas in Unity a collider with no
                            // physics material has zero bounciness.
                            b.velocity = vo + rel - normal * (2f * vn);
                            b.contactVelocity = b.velocity;
                            // Friction on a moving body: a circle takes the slip along the surface as spin.
                            Shape ms;
                            if (vo.magnitude > 0f && mine.GetShape(out ms) && ms.circle)
                                b.angularVelocity = (rel.y * normal.x - rel.x * normal.y) / ms.r * Mathf.Rad2Deg;
                            if (!done.Add(key)) continue;
                            var hit = new Collision2D { _gameObject = otherGo, _collider = other, _rigidbody = ob,
                                _contacts = new[] { new ContactPoint2D { _point = point, _normal = normal } } };
                            var back = new Collision2D { _gameObject = bodyGo, _collider = mine, _rigidbody = b,
                                _contacts = new[] { new ContactPoint2D { _point = point, _normal = -normal } } };
                            events.Add(() => Message(bodyGo, "OnCollisionEnter2D", hit));
                            events.Add(() => Message(otherGo, "OnCollisionEnter2D", back));
                        }
                    }
                }
            }
            _prevTriggers = triggers;
            foreach (var e in events) e();
        }

        static void Message(GameObject g, string message, object arg)
        {
            if (g.destroyed || !g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray())
            {
                var mb = c as MonoBehaviour;
                // Disabled behaviours are skipped, whereas Unity delivers collision and trigger
                // messages to disabled MonoBehaviours as well.
                if (mb != null && mb.awoken && !mb.destroyed && mb.enabled) Engine.Send(mb, message, arg);
            }
        }

        /// <summary>Overlap of a body's collider with another; normal points from the other to the body, point is on the other's surface.</summary>
        static bool Overlap(Collider2D mine, Collider2D other, out Vector2 normal, out float pen, out Vector2 point)
        {
            normal = point = Vector2.zero; pen = 0f;
            Shape a, b;
            if (!mine.GetShape(out a) || !other.GetShape(out b)) return false;
            if (a.circle && b.circle)
            {
                var d = a.c - b.c; float dist = d.magnitude;
                if (dist >= a.r + b.r) return false;
                normal = dist > 1e-6f ? d / dist : Vector2.up;
                pen = a.r + b.r - dist; point = b.c + normal * b.r;
                return true;
            }
            if (a.circle) return CircleBox(a, b, out normal, out pen, out point);
            if (b.circle)
            {
                if (!CircleBox(b, a, out normal, out pen, out point)) return false;
                normal = -normal; point = b.c + normal * b.r;
                return true;
            }
            float ox = Math.Min(a.max.x, b.max.x) - Math.Max(a.min.x, b.min.x);
            float oy = Math.Min(a.max.y, b.max.y) - Math.Max(a.min.y, b.min.y);
            if (ox <= 0f || oy <= 0f) return false;
            var ac = (a.min + a.max) / 2f; var bc = (b.min + b.max) / 2f;
            if (ox < oy) { normal = new Vector2(Mathf.Sign(ac.x - bc.x), 0f); pen = ox; }
            else { normal = new Vector2(0f, Mathf.Sign(ac.y - bc.y)); pen = oy; }
            point = new Vector2((Math.Min(a.max.x, b.max.x) + Math.Max(a.min.x, b.min.x)) / 2f,
                                (Math.Min(a.max.y, b.max.y) + Math.Max(a.min.y, b.min.y)) / 2f);
            return true;
        }

        /// <summary>Circle c against box b: normal from the box to the circle, point on the box surface.</summary>
        static bool CircleBox(Shape c, Shape b, out Vector2 normal, out float pen, out Vector2 point)
        {
            var q = new Vector2(Mathf.Clamp(c.c.x, b.min.x, b.max.x), Mathf.Clamp(c.c.y, b.min.y, b.max.y));
            var d = c.c - q; float dist = d.magnitude;
            if (dist > 1e-6f)
            {
                normal = d / dist; pen = c.r - dist; point = q;
                return dist < c.r;
            }
            float l = c.c.x - b.min.x, r = b.max.x - c.c.x, bo = c.c.y - b.min.y, t = b.max.y - c.c.y;
            float m = Math.Min(Math.Min(l, r), Math.Min(bo, t));
            if (m == l) { normal = new Vector2(-1f, 0f); point = new Vector2(b.min.x, c.c.y); }
            else if (m == r) { normal = new Vector2(1f, 0f); point = new Vector2(b.max.x, c.c.y); }
            else if (m == bo) { normal = new Vector2(0f, -1f); point = new Vector2(c.c.x, b.min.y); }
            else { normal = new Vector2(0f, 1f); point = new Vector2(c.c.x, b.max.y); }
            pen = c.r + m;
            return true;
        }
    }
}
