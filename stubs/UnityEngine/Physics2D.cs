// Stand-in for the Unity engine's 2D physics (Collider2D, BoxCollider2D, CircleCollider2D,
// RaycastHit2D, Physics2D, LayerMask) and the 3D Collider. Shapes are axis-aligned (rotation is
// ignored) and placed by the Transform's position and scale; queries test them geometrically. Each
// frame, pairs that start or stop overlapping, one of them a trigger, get OnTriggerEnter2D/Exit2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Behaviour { }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        internal Vector2 Center { get { return (Vector2)transform.position + (Vector2)Vector3.Scale(transform.lossyScale, offset); } }
        public abstract Bounds bounds { get; }
        internal abstract float DistanceTo(Vector2 point);

        /// <summary>Sweeps this collider along <paramref name="direction"/>; fills <paramref name="results"/> nearest first.</summary>
        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            Vector2 dir = direction.normalized, c = Center;
            // The sweep treats this collider as a circle whose radius is its larger half-extent,
            // unlike Unity, which sweeps the collider's own shape.
            float r = Mathf.Max(bounds.extents.x, bounds.extents.y);
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D other in Physics2D.Active().Where(o => o != this))
            {
                float t = other.RayEntry(c, dir, r);
                if (t >= 0 && t <= distance)
                    hits.Add(new RaycastHit2D { collider = other, distance = t, centroid = c + dir * t, point = c + dir * (t + r) });
            }
            int n = 0;
            foreach (RaycastHit2D h in hits.OrderBy(h => h.distance).Take(results.Length)) results[n++] = h;
            return n;
        }

        /// <summary>Where a ray enters this shape grown by <paramref name="grow"/>, or -1.</summary>
        internal float RayEntry(Vector2 origin, Vector2 dir, float grow)
        {
            Bounds b = bounds;
            if (this is CircleCollider2D circle)
            {
                Vector2 oc = origin - Center;
                float rad = circle.WorldRadius + grow, bq = Vector2.Dot(oc, dir), cq = Vector2.Dot(oc, oc) - rad * rad;
                if (cq <= 0) return 0;
                float disc = bq * bq - cq;
                return disc < 0 || bq > 0 ? -1 : -bq - Mathf.Sqrt(disc);
            }
            float tMin = 0, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                float lo = (axis == 0 ? b.min.x : b.min.y) - grow, hi = (axis == 0 ? b.max.x : b.max.y) + grow;
                if (Math.Abs(d) < 1e-6f) { if (o < lo || o > hi) return -1; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax) return -1;
            }
            return tMin;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds
        {
            get { Vector3 s = transform.lossyScale; return new Bounds(Center, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0)); }
        }
        internal override float DistanceTo(Vector2 p)
        {
            Bounds b = bounds;
            float dx = Mathf.Max(Mathf.Max(b.min.x - p.x, 0), p.x - b.max.x), dy = Mathf.Max(Mathf.Max(b.min.y - p.y, 0), p.y - b.max.y);
            return Mathf.Sqrt(dx * dx + dy * dy);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(Center, new Vector3(2 * r, 2 * r, 0)); } }
        internal override float DistanceTo(Vector2 p) { return Mathf.Max(0, Vector2.Distance(p, Center) - WorldRadius); }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 centroid { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        internal static IEnumerable<Collider2D> Active()
        {
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled);
        }
        static HashSet<KeyValuePair<Collider2D, Collider2D>> _touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        /// <summary>One physics step: raises the trigger messages of pairs that began or ended overlapping.</summary>
        internal static void Step()
        {
            var all = Active().ToList();
            var now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].gameObject != all[j].gameObject && Overlap(all[i], all[j]))
                        now.Add(new KeyValuePair<Collider2D, Collider2D>(all[i], all[j]));
            foreach (var p in now.Where(p => !_touching.Contains(p)).ToList()) { Send(p.Key, "OnTriggerEnter2D", p.Value); Send(p.Value, "OnTriggerEnter2D", p.Key); }
            foreach (var p in _touching.Where(p => !now.Contains(p)).ToList()) { Send(p.Key, "OnTriggerExit2D", p.Value); Send(p.Value, "OnTriggerExit2D", p.Key); }
            _touching = now;
        }
        static void Send(Collider2D to, string message, Collider2D other)
        {
            if (to && other)
                foreach (MonoBehaviour mb in to.gameObject.GetComponents<MonoBehaviour>()) if (mb) mb.Message(message, other);
        }
        static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca) return b.DistanceTo(a.Center) <= ca.WorldRadius;
            if (b is CircleCollider2D cb) return a.DistanceTo(b.Center) <= cb.WorldRadius;
            Bounds x = a.bounds, y = b.bounds;
            return x.min.x <= y.max.x && y.min.x <= x.max.x && x.min.y <= y.max.y && y.min.y <= x.max.y;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
        {
            // The default mask of -1 also matches layer 2 (Ignore Raycast), unlike Unity, whose
            // default mask leaves that layer out.
            return Active().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.DistanceTo(point) <= radius).ToArray();
        }
    }

    public struct LayerMask
    {
        static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        /// <summary>The project's own layers get numbers from 8 on, in the order first asked for.</summary>
        public static int NameToLayer(string layerName)
        {
            int i = Names.IndexOf(layerName);
            // An unknown name is added and numbered here, unlike Unity, which returns -1 for a
            // layer name the project does not define; once 32 names exist, the -1 from IndexOf is
            // returned.
            if (i < 0 && Names.Count < 32) { Names.Add(layerName); i = Names.Count - 1; }
            return i;
        }
    }
}
