// Stand-in for the Unity engine, written for this project: plain 2D physics of boxes. Dynamic bodies fall and
// are stopped by the solid colliders that have no body (the world); bodies pass through each other; queries and
// trigger messages work over active, enabled colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal bool Live { get { return enabled && !IsDead && gameObject.activeInHierarchy; } }

        internal abstract void GetBox(out Vector2 min, out Vector2 max);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        // The transform's scale is taken as the box's size.
        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            // Rotation is ignored, so the box stays axis-aligned, unlike Unity, which rotates the
            // box with the transform.
            Vector3 s = transform.lossyScale, p = transform.position;
            float cx = p.x + offset.x * s.x, cy = p.y + offset.y * s.y;
            float hx = Math.Abs(size.x * s.x) / 2, hy = Math.Abs(size.y * s.y) / 2;
            min = new Vector2(cx - hx, cy - hy);
            max = new Vector2(cx + hx, cy + hy);
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public bool isKinematic;

        // A force over one fixed step.
        public void AddForce(Vector2 force) { velocity = velocity + force * (Time.fixedDeltaTime / mass); }
    }

    public struct RaycastHit2D
    {
        /// <summary>
        /// Unlike Unity's, this struct has no normal or fraction and no conversion to bool, so a
        /// miss shows as a null collider.
        /// </summary>
        public Collider2D collider;
        public float distance;
        public Vector2 point;
    }

    public static class Physics2D
    {
        private const float Skin = 1e-3f;
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity = new Vector2(0, -9.81f);

        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return Host.components.OfType<Collider2D>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        private static bool Overlap(Vector2 aMin, Vector2 aMax, Vector2 bMin, Vector2 bMax)
        {
            return aMin.x < bMax.x - Skin && aMax.x > bMin.x + Skin && aMin.y < bMax.y - Skin && aMax.y > bMin.y + Skin;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                c.GetBox(out Vector2 min, out Vector2 max);
                float dx = point.x - Mathf.Clamp(point.x, min.x, max.x), dy = point.y - Mathf.Clamp(point.y, min.y, max.y);
                if (dx * dx + dy * dy <= radius * radius) hits.Add(c);
            }
            return hits.ToArray();
        }

        // The nearest hit; a ray that starts inside a collider hits it at distance 0.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            RaycastHit2D best = new RaycastHit2D { distance = float.MaxValue };
            foreach (Collider2D c in Colliders(layerMask))
            {
                c.GetBox(out Vector2 min, out Vector2 max);
                float near = 0f, far = distance;
                if (Slab(origin.x, d.x, min.x, max.x, ref near, ref far) && Slab(origin.y, d.y, min.y, max.y, ref near, ref far) && near < best.distance)
                    best = new RaycastHit2D { collider = c, distance = near, point = origin + d * near };
            }
            if (best.collider is null) best.distance = 0f;
            return best;
        }

        private static bool Slab(float o, float d, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            Vector2 line = end - start;
            return Raycast(start, line, Vector3.Distance(start, end), layerMask);
        }

        internal static void Step(float dt)
        {
            Collider2D[] live = Colliders(~0).ToArray();
            Rigidbody2D[] bodies = live.Select(c => c.attachedRigidbody).ToArray();
            List<(Vector2, Vector2)> world = new List<(Vector2, Vector2)>();
            for (int i = 0; i < live.Length; i++)
            {
                if (live[i].isTrigger || !(bodies[i] is null)) continue;
                live[i].GetBox(out Vector2 min, out Vector2 max);
                world.Add((min, max));
            }
            foreach (Rigidbody2D body in Host.components.OfType<Rigidbody2D>().Where(b => !b.IsDead && b.gameObject.activeInHierarchy).ToArray())
            {
                if (body.isKinematic) { body.transform.Translate(body.velocity * dt); continue; }
                body.velocity = body.velocity + gravity * (body.gravityScale * dt);
                Collider2D[] own = body.gameObject.components.OfType<Collider2D>().Where(c => c.Live && !c.isTrigger).ToArray();
                Move(body, own, world, true, body.velocity.x * dt);
                Move(body, own, world, false, body.velocity.y * dt);
            }
            Triggers(live, bodies);
        }

        // Moves along one axis in short steps, stopping at the first solid it runs into.
        private static void Move(Rigidbody2D body, Collider2D[] own, List<(Vector2 min, Vector2 max)> world, bool xAxis, float delta)
        {
            if (delta == 0f) return;
            int steps = (int)Math.Ceiling(Math.Abs(delta) / 0.25f);
            Vector3 step = xAxis ? new Vector3(delta / steps, 0, 0) : new Vector3(0, delta / steps, 0);
            for (int i = 0; i < steps; i++)
            {
                body.transform.Translate(step);
                float push = 0f;
                bool blocked = false;
                foreach (Collider2D c in own)
                {
                    c.GetBox(out Vector2 min, out Vector2 max);
                    foreach ((Vector2 wMin, Vector2 wMax) in world)
                    {
                        if (!Overlap(min, max, wMin, wMax) || Overlap(min - (Vector2)step, max - (Vector2)step, wMin, wMax)) continue;
                        float back = xAxis ? (delta > 0 ? wMin.x - max.x : wMax.x - min.x) : (delta > 0 ? wMin.y - max.y : wMax.y - min.y);
                        if (!blocked || Math.Abs(back) > Math.Abs(push)) push = back;
                        blocked = true;
                    }
                }
                if (!blocked) continue;
                body.transform.Translate(xAxis ? new Vector3(push, 0, 0) : new Vector3(0, push, 0));
                // A blocked body stops without any OnCollisionEnter2D message, which Unity sends
                // to colliding objects.
                body.velocity = xAxis ? new Vector2(0, body.velocity.y) : new Vector2(body.velocity.x, 0);
                return;
            }
        }

        // Sends OnTriggerEnter2D for each pair that overlaps now and did not before, where one is a trigger and
        // one has a body, to the collider's object and its body's object.
        private static void Triggers(Collider2D[] live, Rigidbody2D[] bodies)
        {
            // Only OnTriggerEnter2D is sent, while Unity also sends OnTriggerStay2D while a pair
            // overlaps and OnTriggerExit2D when it ends.
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Length; i++)
            {
                if (bodies[i] is null) continue;
                live[i].GetBox(out Vector2 aMin, out Vector2 aMax);
                for (int j = 0; j < live.Length; j++)
                {
                    if (j == i || (!(bodies[j] is null) && j < i) || ReferenceEquals(bodies[i], bodies[j])) continue;
                    if (!live[i].isTrigger && !live[j].isTrigger) continue;
                    live[j].GetBox(out Vector2 bMin, out Vector2 bMax);
                    if (!Overlap(aMin, aMax, bMin, bMax)) continue;
                    (Collider2D, Collider2D) pair = (live[i], live[j]);
                    now.Add(pair);
                    if (!touching.Contains(pair) && !touching.Contains((live[j], live[i]))) entered.Add(pair);
                }
            }
            touching = now;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                Notify(a, b);
                Notify(b, a);
            }
        }

        private static void Notify(Collider2D self, Collider2D other)
        {
            if (self.gameObject.doomed || other.gameObject.doomed) return;
            List<GameObject> targets = new List<GameObject> { self.gameObject };
            Rigidbody2D body = self.attachedRigidbody;
            if (!(body is null) && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (GameObject target in targets)
                foreach (MonoBehaviour b in target.components.OfType<MonoBehaviour>().ToArray()) Host.Send(b, "OnTriggerEnter2D", other);
        }

        internal static void Clear() { touching.Clear(); }
    }
}
