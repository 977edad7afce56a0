// Stand-in for the Unity engine (UnityEngine): plain top-down 2D physics. Collider2D shapes (circle, box with
// offset and rotation), Rigidbody2D moved by its velocity each FixedUpdate (no gravity), overlaps reported as
// OnTriggerEnter2D/Stay2D/Exit2D and OnCollisionEnter2D (a dynamic body is pushed out of what it hits), and the
// queries OverlapPointAll, Raycast and CircleCast with layer masks. Queries that start inside a collider hit it at
// distance 0 (Unity's default queriesStartInColliders).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public class Rigidbody2D : Component
    {
        [NonSerialized] internal Vector2 force;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        /// <summary>
        /// Only stored: Simulate moves the transform once per step whatever this is set to. Unity
        /// uses it to smooth the rendered transform between physics steps.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }

        // Applied over the next physics step (ForceMode2D.Force).
        public void AddForce(Vector2 f) { force += f; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 centroid { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    // A shape in world space: a circle (c, r) or a box (c, unit axes u and v = perp(u), half sizes hx, hy).
    internal struct Shape2D
    {
        public bool circle;
        public float cx, cy, r, ux, uy, hx, hy;
        public float minX, minY, maxX, maxY;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = m_GameObject.m_Transform; (object)t != null; t = t.m_Parent)
                {
                    Rigidbody2D rb = t.m_GameObject.GetComponent<Rigidbody2D>();
                    if ((object)rb != null)
                        return rb;
                }
                return null;
            }
        }

        internal bool Simulated { get { return m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy; } }

        internal abstract Shape2D GetShape();

        internal void Center(out float x, out float y)
        {
            Vector3 c = m_GameObject.m_Transform.TransformPoint(offset);
            x = c.x;
            y = c.y;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D GetShape()
        {
            Shape2D s = new Shape2D { circle = true, ux = 1f };
            Center(out s.cx, out s.cy);
            Vector3 ls = m_GameObject.m_Transform.lossyScale;
            s.r = radius * Math.Max(Math.Abs(ls.x), Math.Abs(ls.y));
            s.minX = s.cx - s.r;
            s.maxX = s.cx + s.r;
            s.minY = s.cy - s.r;
            s.maxY = s.cy + s.r;
            return s;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape2D GetShape()
        {
            Transform t = m_GameObject.m_Transform;
            Shape2D s = new Shape2D();
            Center(out s.cx, out s.cy);
            Vector3 ls = t.lossyScale, axis = t.rotation * Vector3.right;
            float len = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y);
            s.ux = len > 1e-6f ? axis.x / len : 1f;
            s.uy = len > 1e-6f ? axis.y / len : 0f;
            s.hx = Math.Abs(size.x * ls.x) * 0.5f;
            s.hy = Math.Abs(size.y * ls.y) * 0.5f;
            float ex = Math.Abs(s.ux) * s.hx + Math.Abs(s.uy) * s.hy, ey = Math.Abs(s.uy) * s.hx + Math.Abs(s.ux) * s.hy;
            s.minX = s.cx - ex;
            s.maxX = s.cx + ex;
            s.minY = s.cy - ey;
            s.maxY = s.cy + ey;
            return s;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        const float ContactSkin = 0.005f;

        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        sealed class Contact
        {
            public Collider2D a, b;
            public bool trigger;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Collider2D)
                colliders.Add((Collider2D)c);
            else if (c is Rigidbody2D)
                bodies.Add((Rigidbody2D)c);
        }

        internal static void Compact()
        {
            colliders.RemoveAll(c => c.m_Destroyed);
            bodies.RemoveAll(b => b.m_Destroyed);
        }

        internal static void Clear()
        {
            colliders.Clear();
            bodies.Clear();
            contacts.Clear();
        }

        // ---- queries ----

        public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, DefaultRaycastLayers); }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in colliders)
            {
                if (!c.Simulated || (layerMask & (1 << c.m_GameObject.layer)) == 0)
                    continue;
                Shape2D s = c.GetShape();
                if (Contains(ref s, point.x, point.y))
                    found.Add(c);
            }
            return found.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, 0f, direction, distance, layerMask);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            return Cast(origin, radius, direction, distance, DefaultRaycastLayers);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, radius, direction, distance, layerMask);
        }

        // The nearest collider met by a circle of `radius` (0: a ray) moving from origin along direction.
        static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            float len = direction.magnitude;
            float dx = len > 0f ? direction.x / len : 0f, dy = len > 0f ? direction.y / len : 0f;
            RaycastHit2D best = new RaycastHit2D();
            float bestT = float.MaxValue;
            foreach (Collider2D c in colliders)
            {
                if (!c.Simulated || (layerMask & (1 << c.m_GameObject.layer)) == 0)
                    continue;
                Shape2D s = c.GetShape();
                float t = CastShape(ref s, origin.x, origin.y, dx, dy, radius);
                if (t < 0f || t > distance || t >= bestT)
                    continue;
                bestT = t;
                float px = origin.x + dx * t, py = origin.y + dy * t, qx, qy;
                ClosestPoint(ref s, px, py, out qx, out qy);
                float nx = px - qx, ny = py - qy, nl = (float)Math.Sqrt(nx * nx + ny * ny);
                best.collider = c;
                best.centroid = new Vector2(px, py);
                best.point = radius > 0f || t > 0f ? new Vector2(qx, qy) : new Vector2(px, py);
                best.normal = nl > 1e-6f ? new Vector2(nx / nl, ny / nl) : new Vector2(-dx, -dy);
                best.distance = t;
                best.fraction = distance > 0f && !float.IsInfinity(distance) ? t / distance : 0f;
            }
            return best;
        }

        // ---- simulation ----

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in bodies.ToArray())
            {
                if (rb.m_Destroyed || !rb.m_GameObject.activeInHierarchy)
                    continue;
                if (!rb.isKinematic)
                    rb.velocity += rb.force * (dt / (rb.mass > 0f ? rb.mass : 1f));
                rb.force = Vector2.zero;
                Transform t = rb.m_GameObject.m_Transform;
                Vector2 v = rb.velocity;
                if (v.x != 0f || v.y != 0f)
                    t.position += new Vector3(v.x * dt, v.y * dt, 0f);
                if (rb.angularVelocity != 0f)
                    t.rotation = Quaternion.Euler(0f, 0f, rb.angularVelocity * dt) * t.rotation;
            }

            List<Collider2D> active = new List<Collider2D>();
            foreach (Collider2D c in colliders)
                if (c.Simulated)
                    active.Add(c);
            int n = active.Count;
            Shape2D[] shapes = new Shape2D[n];
            Rigidbody2D[] rbs = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = active[i].GetShape();
                rbs[i] = active[i].attachedRigidbody;
            }

            Dictionary<long, Contact> now = new Dictionary<long, Contact>();
            // No layer collision matrix applies here, so colliders on any two layers touch. Unity
            // skips pairs whose layers are set to ignore each other.
            for (int i = 0; i < n; i++)
            {
                if ((object)rbs[i] == null)
                    continue;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || ReferenceEquals(rbs[i], rbs[j]) || ((object)rbs[j] != null && j < i))
                        continue;
                    if (shapes[i].minX > shapes[j].maxX + ContactSkin || shapes[j].minX > shapes[i].maxX + ContactSkin
                        || shapes[i].minY > shapes[j].maxY + ContactSkin || shapes[j].minY > shapes[i].maxY + ContactSkin)
                        continue;
                    Collider2D a = active[i], b = active[j];
                    if (!a.Simulated || !b.Simulated)
                        continue;
                    long key = Key(a, b);
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool aDynamic = !rbs[i].isKinematic, bDynamic = (object)rbs[j] != null && !rbs[j].isKinematic;
                    if (!trigger && !aDynamic && !bDynamic)
                        continue;
                    float nx, ny, depth;
                    Penetration(ref shapes[i], ref shapes[j], out nx, out ny, out depth);
                    Contact before;
                    bool had = contacts.TryGetValue(key, out before);
                    if (depth <= 0f && !(had && !trigger && depth > -ContactSkin))
                        continue;
                    Contact contact = new Contact { a = a, b = b, trigger = trigger };
                    now[key] = contact;
                    if (trigger)
                    {
                        Send(a, b, had ? 1 : 0, null, null);
                        continue;
                    }
                    if (depth > 0f)
                        Separate(aDynamic ? rbs[i] : null, bDynamic ? rbs[j] : null, nx, ny, depth);
                    if (!had)
                    {
                        // Solid contacts get only OnCollisionEnter2D, once when the contact
                        // starts. The loop after this one sends exits for trigger contacts only,
                        // so OnCollisionStay2D and OnCollisionExit2D never arrive. Unity sends
                        // both.
                        Send(a, b, 3, Collision(b, rbs[j]), Collision(a, rbs[i]));
                    }
                }
            }
            foreach (KeyValuePair<long, Contact> old in contacts)
                if (old.Value.trigger && !now.ContainsKey(old.Key))
                    Send(old.Value.a, old.Value.b, 2, null, null);
            contacts = now;
        }

        static long Key(Collider2D a, Collider2D b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
        }

        static Collision2D Collision(Collider2D other, Rigidbody2D otherBody)
        {
            return new Collision2D { collider = other, rigidbody = otherBody, gameObject = (object)otherBody != null ? otherBody.m_GameObject : other.m_GameObject };
        }

        // Message `which` (0 enter, 1 stay, 2 exit, 3 collision enter) to each side's object and its body's object.
        static void Send(Collider2D a, Collider2D b, int which, object argForA, object argForB)
        {
            SendTo(a, which, argForA ?? b);
            SendTo(b, which, argForB ?? a);
        }

        static void SendTo(Collider2D self, int which, object arg)
        {
            if (self.m_Destroyed)
                return;
            GameObject go = self.m_GameObject;
            UnityHost.SendMessage(go, which, arg);
            Rigidbody2D rb = self.attachedRigidbody;
            if ((object)rb != null && !ReferenceEquals(rb.m_GameObject, go))
                UnityHost.SendMessage(rb.m_GameObject, which, arg);
        }

        // Pushes the dynamic bodies apart along n (pointing from b to a) and removes their velocity into each other.
        static void Separate(Rigidbody2D a, Rigidbody2D b, float nx, float ny, float depth)
        {
            // The overlap is split evenly between two dynamic bodies whatever their masses, and
            // velocity into the contact is simply removed. There is no bounce, friction or spin.
            // Unity's solver weighs the response by mass and applies the physics materials.
            float share = (object)a != null && (object)b != null ? 0.5f : 1f;
            Push(a, nx, ny, depth * share);
            Push(b, -nx, -ny, depth * share);
        }

        static void Push(Rigidbody2D rb, float nx, float ny, float d)
        {
            if ((object)rb == null)
                return;
            Transform t = rb.m_GameObject.m_Transform;
            t.position += new Vector3(nx * d, ny * d, 0f);
            Vector2 v = rb.velocity;
            float into = v.x * nx + v.y * ny;
            if (into < 0f)
                rb.velocity = new Vector2(v.x - nx * into, v.y - ny * into);
        }

        // ---- geometry ----

        static void ToLocal(ref Shape2D s, float x, float y, out float lx, out float ly)
        {
            float dx = x - s.cx, dy = y - s.cy;
            lx = dx * s.ux + dy * s.uy;
            ly = -dx * s.uy + dy * s.ux;
        }

        static bool Contains(ref Shape2D s, float x, float y)
        {
            if (s.circle)
                return (x - s.cx) * (x - s.cx) + (y - s.cy) * (y - s.cy) <= s.r * s.r;
            float lx, ly;
            ToLocal(ref s, x, y, out lx, out ly);
            return Math.Abs(lx) <= s.hx && Math.Abs(ly) <= s.hy;
        }

        static void ClosestPoint(ref Shape2D s, float x, float y, out float qx, out float qy)
        {
            if (s.circle)
            {
                float dx = x - s.cx, dy = y - s.cy, d = (float)Math.Sqrt(dx * dx + dy * dy);
                if (d <= s.r || d < 1e-6f)
                {
                    qx = x;
                    qy = y;
                    return;
                }
                qx = s.cx + dx / d * s.r;
                qy = s.cy + dy / d * s.r;
                return;
            }
            float lx, ly;
            ToLocal(ref s, x, y, out lx, out ly);
            lx = Math.Max(-s.hx, Math.Min(s.hx, lx));
            ly = Math.Max(-s.hy, Math.Min(s.hy, ly));
            qx = s.cx + lx * s.ux - ly * s.uy;
            qy = s.cy + lx * s.uy + ly * s.ux;
        }

        // Depth of the overlap of a and b (negative: apart) and the direction (nx, ny) that moves a out of b.
        static void Penetration(ref Shape2D a, ref Shape2D b, out float nx, out float ny, out float depth)
        {
            if (a.circle && b.circle)
            {
                float dx = a.cx - b.cx, dy = a.cy - b.cy, d = (float)Math.Sqrt(dx * dx + dy * dy);
                nx = d > 1e-6f ? dx / d : 0f;
                ny = d > 1e-6f ? dy / d : 1f;
                depth = a.r + b.r - d;
            }
            else if (a.circle)
                CircleBox(ref a, ref b, out nx, out ny, out depth);
            else if (b.circle)
            {
                CircleBox(ref b, ref a, out nx, out ny, out depth);
                nx = -nx;
                ny = -ny;
            }
            else
                BoxBox(ref a, ref b, out nx, out ny, out depth);
        }

        static void CircleBox(ref Shape2D c, ref Shape2D b, out float nx, out float ny, out float depth)
        {
            float lx, ly, mx, my;
            ToLocal(ref b, c.cx, c.cy, out lx, out ly);
            if (Math.Abs(lx) <= b.hx && Math.Abs(ly) <= b.hy)
            {
                float gx = b.hx - Math.Abs(lx), gy = b.hy - Math.Abs(ly);
                if (gx < gy)
                {
                    mx = lx < 0f ? -1f : 1f;
                    my = 0f;
                    depth = gx + c.r;
                }
                else
                {
                    mx = 0f;
                    my = ly < 0f ? -1f : 1f;
                    depth = gy + c.r;
                }
            }
            else
            {
                float qx = lx - Math.Max(-b.hx, Math.Min(b.hx, lx)), qy = ly - Math.Max(-b.hy, Math.Min(b.hy, ly));
                float d = (float)Math.Sqrt(qx * qx + qy * qy);
                mx = qx / d;
                my = qy / d;
                depth = c.r - d;
            }
            nx = mx * b.ux - my * b.uy;
            ny = mx * b.uy + my * b.ux;
        }

        // Separating axes of two boxes; the axis of least overlap gives the normal.
        static void BoxBox(ref Shape2D a, ref Shape2D b, out float nx, out float ny, out float depth)
        {
            float dx = a.cx - b.cx, dy = a.cy - b.cy;
            float[] axes = { a.ux, a.uy, -a.uy, a.ux, b.ux, b.uy, -b.uy, b.ux };
            depth = float.MaxValue;
            nx = 0f;
            ny = 1f;
            for (int k = 0; k < 8; k += 2)
            {
                float x = axes[k], y = axes[k + 1];
                float ra = a.hx * Math.Abs(a.ux * x + a.uy * y) + a.hy * Math.Abs(-a.uy * x + a.ux * y);
                float rb = b.hx * Math.Abs(b.ux * x + b.uy * y) + b.hy * Math.Abs(-b.uy * x + b.ux * y);
                float dist = dx * x + dy * y;
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap < depth)
                {
                    depth = overlap;
                    nx = dist < 0f ? -x : x;
                    ny = dist < 0f ? -y : y;
                }
                if (overlap <= 0f)
                    return;
            }
        }

        // Distance along (dx, dy) at which a circle of radius r from (ox, oy) first touches s; 0 when it starts
        // overlapping; -1 when it never does.
        static float CastShape(ref Shape2D s, float ox, float oy, float dx, float dy, float r)
        {
            if (s.circle)
                return RayCircle(ox - s.cx, oy - s.cy, dx, dy, s.r + r);
            float lx, ly;
            ToLocal(ref s, ox, oy, out lx, out ly);
            float ldx = dx * s.ux + dy * s.uy, ldy = -dx * s.uy + dy * s.ux;
            // The box grown by r is the union of two rectangles and four corner circles.
            float best = Min(RayBox(lx, ly, ldx, ldy, s.hx + r, s.hy), RayBox(lx, ly, ldx, ldy, s.hx, s.hy + r));
            if (r > 0f)
                for (int k = 0; k < 4; k++)
                    best = Min(best, RayCircle(lx - (k < 2 ? s.hx : -s.hx), ly - (k % 2 == 0 ? s.hy : -s.hy), ldx, ldy, r));
            return best;
        }

        static float Min(float a, float b)
        {
            if (a < 0f)
                return b;
            if (b < 0f)
                return a;
            return Math.Min(a, b);
        }

        static float RayCircle(float px, float py, float dx, float dy, float r)
        {
            float c = px * px + py * py - r * r;
            if (c <= 0f)
                return 0f;
            float b = px * dx + py * dy;
            float disc = b * b - c;
            if (b > 0f || disc < 0f)
                return -1f;
            return -b - (float)Math.Sqrt(disc);
        }

        static float RayBox(float px, float py, float dx, float dy, float hx, float hy)
        {
            float tMin = 0f, tMax = float.MaxValue;
            if (!Slab(px, dx, hx, ref tMin, ref tMax) || !Slab(py, dy, hy, ref tMin, ref tMax))
                return -1f;
            return tMin;
        }

        static bool Slab(float p, float d, float h, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-9f)
                return Math.Abs(p) <= h;
            float t1 = (-h - p) / d, t2 = (h - p) / d;
            if (t1 > t2)
            {
                float tmp = t1;
                t1 = t2;
                t2 = tmp;
            }
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }
    }
}
