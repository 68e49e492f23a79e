// Stand-in for the Unity engine: plain physics. Rigidbodies move by their velocity in the fixed steps,
// box and sphere colliders are world-space axis-aligned boxes and spheres, static colliders and other bodies
// stop them, and OnCollisionEnter / OnTriggerEnter are sent when two colliders start touching.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        internal Vector3 force;

        // ForceMode.Force: the force acts over the next fixed step.
        public void AddForce(Vector3 force)
        {
            this.force += force;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Physics.Shape GetShape()
        {
            return new Physics.Shape { center = transform.position };
        }

        // World centre of a local point of this collider's object.
        internal Vector3 WorldCenter(Vector3 local)
        {
            Transform t = transform;
            return t.position + t.rotation * Vector3.Scale(local, t.lossyScale);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Physics.Shape GetShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Vector3 h = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            Quaternion r = t.rotation;
            Vector3 ax = r * Vector3.right;
            Vector3 ay = r * Vector3.up;
            Vector3 az = r * Vector3.forward;
            // extents of the box turned by the rotation (exact for turns of 90 degrees)
            Vector3 e = new Vector3(
                Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
                Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
                Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
            return new Physics.Shape { center = WorldCenter(center), extents = e };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Physics.Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Physics.Shape { sphere = true, radius = r, center = WorldCenter(center), extents = new Vector3(r, r, r) };
        }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            this.point = point;
            this.normal = normal;
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
        }

        public Vector3 point { get; }
        // Points out of the other collider, towards the one receiving the message.
        public Vector3 normal { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
    }

    public class Collision
    {
        // The other object: its rigidbody's object if it has one, else the collider's.
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        // The hit collider's rigidbody transform if it has one, else the collider's transform.
        public Transform transform { get; internal set; }
    }

    public struct LayerMask
    {
        static Dictionary<string, int> layers = BuiltInLayers();

        public int value;

        static Dictionary<string, int> BuiltInLayers()
        {
            return new Dictionary<string, int>
            {
                { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
            };
        }

        internal static void Reset()
        {
            layers = BuiltInLayers();
        }

        // A name not met before gets the next free layer (user layers from 8 on, then 3, 6, 7).
        public static int NameToLayer(string layerName)
        {
            int layer;
            if (layers.TryGetValue(layerName, out layer))
            {
                return layer;
            }
            int[] free = { 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 3, 6, 7 };
            foreach (int candidate in free)
            {
                if (!layers.ContainsValue(candidate))
                {
                    layers[layerName] = candidate;
                    return candidate;
                }
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            foreach (KeyValuePair<string, int> pair in layers)
            {
                if (pair.Value == layer)
                {
                    return pair.Key;
                }
            }
            return "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        const float MaxMovePerSubstep = 0.2f; // no body moves further between two checks
        const int MaxSubsteps = 32;
        const float Eps = 1e-4f;              // penetration that counts as touching
        const float Skin = 0.01f;             // gap under which a touching pair stays touching

        internal struct Shape
        {
            public bool sphere;
            public Vector3 center;
            public Vector3 extents;
            public float radius;
        }

        class Part
        {
            public Collider collider;
            public Rigidbody body;      // attached rigidbody (own or a parent's), or null when static
            public bool dynamic;        // has a non-kinematic rigidbody
            public int layer;
            public Shape shape;
            public Vector3 moved;       // how far the body moved in the current pass
        }

        struct Contact
        {
            public Part a;
            public Part b;
            public Vector3 normal;      // from b towards a
            public Vector3 point;
            public bool trigger;
        }

        class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) p, (Collider, Collider) q)
            {
                return ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2);
            }

            public int GetHashCode((Collider, Collider) p)
            {
                return RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2);
            }
        }

        static bool[,] ignored = new bool[32, 32];
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(new PairComparer());

        // Engine.Start: forgets layers, ignored layer pairs and touching pairs.
        internal static void Reset()
        {
            LayerMask.Reset();
            ignored = new bool[32, 32];
            touching.Clear();
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("IgnoreLayerCollision: layer numbers must be 0..31");
                return;
            }
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        // Nearest collider on the layers of the mask hit by the ray within maxDistance (colliders the ray
        // starts inside are not hit; triggers are, as by default in Unity).
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            bool found = false;
            float best = maxDistance;
            foreach (Part part in LiveParts())
            {
                if ((layerMask & (1 << part.layer)) == 0)
                {
                    continue;
                }
                float t;
                Vector3 normal;
                if (!RayHits(origin, dir, part.shape, out t, out normal) || t > best)
                {
                    continue;
                }
                found = true;
                best = t;
                hitInfo = new RaycastHit
                {
                    point = origin + dir * t,
                    normal = normal,
                    distance = t,
                    collider = part.collider,
                    transform = part.body != null ? part.body.transform : part.collider.transform
                };
            }
            return found;
        }

        // Colliders on the layers of the mask that touch or overlap the sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            Shape sphere = new Shape { sphere = true, center = position, radius = radius, extents = new Vector3(radius, radius, radius) };
            List<Collider> result = new List<Collider>();
            foreach (Part part in LiveParts())
            {
                if ((layerMask & (1 << part.layer)) == 0)
                {
                    continue;
                }
                Vector3 normal, point;
                if (Penetration(part.shape, sphere, -1, null, null, out normal, out point) >= 0f)
                {
                    result.Add(part.collider);
                }
            }
            return result.ToArray();
        }

        // One fixed step: forces, then moves in sub-steps (x, then z, then y, each followed by a check), stopping
        // bodies at what they hit, and the Enter messages of the pairs that started touching.
        internal static void Step(float dt)
        {
            List<Part> parts = LiveParts();
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body != null && !body.isKinematic && body.gameObject.activeInHierarchy)
                {
                    body.velocity += body.force / (body.mass > 0 ? body.mass : 1f) * dt;
                    body.force = Vector3.zero;
                    bodies.Add(body);
                }
            }
            float fastest = 0f;
            foreach (Rigidbody body in bodies)
            {
                fastest = Math.Max(fastest, body.velocity.magnitude * dt);
            }
            int substeps = Math.Min(MaxSubsteps, Math.Max(1, (int)Math.Ceiling(fastest / MaxMovePerSubstep)));
            float h = dt / substeps;
            for (int s = 0; s < substeps; s++)
            {
                List<Contact> started = new List<Contact>();
                bool checkedOnce = false;
                for (int axis = 0; axis < 3; axis++)
                {
                    int k = axis == 0 ? 0 : axis == 1 ? 2 : 1;
                    bool anyMoved = false;
                    foreach (Part part in parts)
                    {
                        part.moved = Vector3.zero;
                    }
                    foreach (Rigidbody body in bodies)
                    {
                        if (body == null || body.isKinematic || !body.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        float d = body.velocity[k] * h;
                        if (d == 0f)
                        {
                            continue;
                        }
                        Vector3 move = Vector3.zero;
                        move[k] = d;
                        body.transform.position += move;
                        anyMoved = true;
                        foreach (Part part in parts)
                        {
                            if (ReferenceEquals(part.body, body))
                            {
                                part.moved = move;
                            }
                        }
                    }
                    if (anyMoved || (axis == 2 && !checkedOnce))
                    {
                        parts = Alive(parts);
                        Check(parts, anyMoved ? k : -1, started);
                        checkedOnce = true;
                    }
                }
                Send(started);
                parts = Alive(parts);
            }
        }

        // Active, enabled colliders with their attached rigidbody and world shape.
        static List<Part> LiveParts()
        {
            List<Part> parts = new List<Part>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Rigidbody body = null;
                for (Transform t = collider.transform; t != null && body == null; t = t.parent)
                {
                    body = t.GetComponent<Rigidbody>();
                }
                parts.Add(new Part
                {
                    collider = collider,
                    body = body,
                    dynamic = body != null && !body.isKinematic,
                    layer = collider.gameObject.layer,
                    shape = collider.GetShape()
                });
            }
            return parts;
        }

        // Drops colliders destroyed, disabled or deactivated by the scripts, and refreshes the shapes.
        static List<Part> Alive(List<Part> parts)
        {
            List<Part> alive = new List<Part>();
            foreach (Part part in parts)
            {
                if (part.collider != null && part.collider.enabled && part.collider.gameObject.activeInHierarchy)
                {
                    part.layer = part.collider.gameObject.layer;
                    part.dynamic = part.body != null && !part.body.isKinematic;
                    part.shape = part.collider.GetShape();
                    alive.Add(part);
                }
            }
            return alive;
        }

        // Finds the touching pairs, pushes bodies out of what they overlap, and notes the pairs that started.
        static void Check(List<Part> parts, int axis, List<Contact> started)
        {
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>(new PairComparer());
            List<Part> withBody = new List<Part>();
            List<Part> without = new List<Part>();
            foreach (Part part in parts)
            {
                (part.body != null ? withBody : without).Add(part);
            }
            for (int i = 0; i < withBody.Count; i++)
            {
                for (int j = i + 1; j < withBody.Count; j++)
                {
                    CheckPair(withBody[i], withBody[j], axis, parts, now, started);
                }
                foreach (Part other in without)
                {
                    CheckPair(withBody[i], other, axis, parts, now, started);
                }
            }
            touching = now;
        }

        static void CheckPair(Part a, Part b, int axis, List<Part> parts, HashSet<(Collider, Collider)> now,
            List<Contact> started)
        {
            if (ReferenceEquals(a.body, b.body) || ignored[a.layer, b.layer])
            {
                return;
            }
            bool trigger = a.collider.isTrigger || b.collider.isTrigger;
            if (!trigger && !a.dynamic && !b.dynamic)
            {
                return;
            }
            // quick rejection on the bounds
            for (int k = 0; k < 3; k++)
            {
                if (Math.Abs(a.shape.center[k] - b.shape.center[k]) > a.shape.extents[k] + b.shape.extents[k] + Skin)
                {
                    return;
                }
            }
            Vector3 normal, point;
            float pen = Penetration(a.shape, b.shape, axis, a, b, out normal, out point);
            bool was = touching.Contains((a.collider, b.collider)) || touching.Contains((b.collider, a.collider));
            if (pen > Eps || (was && pen > -Skin))
            {
                now.Add((a.collider, b.collider));
            }
            if (pen <= Eps)
            {
                return;
            }
            if (!trigger)
            {
                Resolve(a, b, normal, pen, parts);
            }
            if (!was)
            {
                started.Add(new Contact { a = a, b = b, normal = normal, point = point, trigger = trigger });
            }
        }

        // Depth of overlap of a into b (negative: the gap between them) and the normal from b towards a.
        // For two boxes the overlap is undone along the axis of the current move when the move caused it,
        // else along the axis of least overlap.
        static float Penetration(Shape a, Shape b, int axis, Part pa, Part pb, out Vector3 normal, out Vector3 point)
        {
            if (a.sphere && b.sphere)
            {
                Vector3 d = a.center - b.center;
                float dist = d.magnitude;
                normal = dist > 1e-6f ? d / dist : Vector3.up;
                point = b.center + normal * b.radius;
                return a.radius + b.radius - dist;
            }
            if (!a.sphere && b.sphere)
            {
                float pen = Penetration(b, a, axis, pb, pa, out normal, out point);
                normal = -normal;
                return pen;
            }
            if (a.sphere)
            {
                Vector3 min = b.center - b.extents;
                Vector3 max = b.center + b.extents;
                Vector3 q = new Vector3(Mathf.Clamp(a.center.x, min.x, max.x), Mathf.Clamp(a.center.y, min.y, max.y),
                    Mathf.Clamp(a.center.z, min.z, max.z));
                Vector3 d = a.center - q;
                float dist = d.magnitude;
                if (dist > 1e-6f)
                {
                    normal = d / dist;
                    point = q;
                    return a.radius - dist;
                }
                int inner = 0;
                float least = float.MaxValue;
                for (int k = 0; k < 3; k++)
                {
                    float face = b.extents[k] - Math.Abs(a.center[k] - b.center[k]);
                    if (face < least)
                    {
                        least = face;
                        inner = k;
                    }
                }
                normal = Vector3.zero;
                normal[inner] = a.center[inner] >= b.center[inner] ? 1f : -1f;
                point = a.center;
                return a.radius + least;
            }
            Vector3 overlap = Vector3.zero;
            int chosen = 0;
            for (int k = 0; k < 3; k++)
            {
                overlap[k] = a.extents[k] + b.extents[k] - Math.Abs(a.center[k] - b.center[k]);
                if (overlap[k] < overlap[chosen])
                {
                    chosen = k;
                }
            }
            float depth = overlap[chosen];
            if (depth > 0f && axis >= 0 && pa != null && pb != null)
            {
                float before = a.extents[axis] + b.extents[axis]
                    - Math.Abs((a.center[axis] - pa.moved[axis]) - (b.center[axis] - pb.moved[axis]));
                if (before <= Eps && pa.moved[axis] != pb.moved[axis])
                {
                    chosen = axis;
                    depth = overlap[axis];
                }
            }
            normal = Vector3.zero;
            float side = a.center[chosen] - b.center[chosen];
            if (side == 0f && pa != null && pb != null)
            {
                side = pb.moved[chosen] - pa.moved[chosen];
            }
            normal[chosen] = side >= 0f ? 1f : -1f;
            point = Vector3.zero;
            for (int k = 0; k < 3; k++)
            {
                float lo = Math.Max(a.center[k] - a.extents[k], b.center[k] - b.extents[k]);
                float hi = Math.Min(a.center[k] + a.extents[k], b.center[k] + b.extents[k]);
                point[k] = (lo + hi) * 0.5f;
            }
            return depth;
        }

        // Pushes the bodies apart along the normal (by their inverse masses) and takes away the velocity
        // that goes into each other.
        static void Resolve(Part a, Part b, Vector3 normal, float pen, List<Part> parts)
        {
            float invA = a.dynamic ? 1f / (a.body.mass > 0 ? a.body.mass : 1f) : 0f;
            float invB = b.dynamic ? 1f / (b.body.mass > 0 ? b.body.mass : 1f) : 0f;
            float sum = invA + invB;
            if (sum == 0f)
            {
                return;
            }
            if (a.dynamic)
            {
                a.body.transform.position += normal * (pen * invA / sum);
            }
            if (b.dynamic)
            {
                b.body.transform.position -= normal * (pen * invB / sum);
            }
            Vector3 va = a.dynamic ? a.body.velocity : Vector3.zero;
            Vector3 vb = b.dynamic ? b.body.velocity : Vector3.zero;
            float into = Vector3.Dot(va - vb, normal);
            if (into < 0f)
            {
                float j = -into / sum;
                if (a.dynamic)
                {
                    a.body.velocity += normal * (j * invA);
                }
                if (b.dynamic)
                {
                    b.body.velocity -= normal * (j * invB);
                }
            }
            foreach (Part part in parts)
            {
                if (part.body != null && (ReferenceEquals(part.body, a.body) && a.dynamic || ReferenceEquals(part.body, b.body) && b.dynamic))
                {
                    part.shape = part.collider.GetShape();
                }
            }
        }

        static void Send(List<Contact> started)
        {
            foreach (Contact c in started)
            {
                if (c.trigger)
                {
                    Notify(c.a, "OnTriggerEnter", c.b.collider);
                    Notify(c.b, "OnTriggerEnter", c.a.collider);
                }
                else
                {
                    Notify(c.a, "OnCollisionEnter", MakeCollision(c.a, c.b, c.normal, c.point));
                    Notify(c.b, "OnCollisionEnter", MakeCollision(c.b, c.a, Vector3.zero - c.normal, c.point));
                }
            }
        }

        static Collision MakeCollision(Part self, Part other, Vector3 normal, Vector3 point)
        {
            return new Collision
            {
                gameObject = other.body != null ? other.body.gameObject : other.collider.gameObject,
                collider = other.collider,
                contacts = new[] { new ContactPoint(point, normal, self.collider, other.collider) }
            };
        }

        // The message goes to the collider's object, and to its rigidbody's object when that is another one.
        static void Notify(Part part, string message, object arg)
        {
            if (part.collider == null)
            {
                return;
            }
            GameObject own = part.collider.gameObject;
            own.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (part.body != null && !ReferenceEquals(part.body.gameObject, own))
            {
                part.body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Distance along the (unit) ray to the shape's surface; false when missed or when the ray starts inside.
        static bool RayHits(Vector3 origin, Vector3 dir, Shape shape, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (shape.sphere)
            {
                Vector3 oc = origin - shape.center;
                float c = oc.sqrMagnitude - shape.radius * shape.radius;
                if (c <= 0f)
                {
                    return false;
                }
                float b = Vector3.Dot(oc, dir);
                float disc = b * b - c;
                if (disc < 0f || b > 0f)
                {
                    return false;
                }
                t = -b - (float)Math.Sqrt(disc);
                normal = (origin + dir * t - shape.center).normalized;
                return true;
            }
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = 0;
            bool inside = true;
            for (int k = 0; k < 3; k++)
            {
                float min = shape.center[k] - shape.extents[k];
                float max = shape.center[k] + shape.extents[k];
                if (origin[k] < min || origin[k] > max)
                {
                    inside = false;
                }
                if (Math.Abs(dir[k]) < 1e-9f)
                {
                    if (origin[k] < min || origin[k] > max)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min - origin[k]) / dir[k];
                float t2 = (max - origin[k]) / dir[k];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = k;
                }
                exit = Math.Min(exit, t2);
            }
            if (inside || enter > exit || enter < 0f)
            {
                return false;
            }
            t = enter;
            normal[enterAxis] = dir[enterAxis] > 0 ? -1f : 1f;
            return true;
        }
    }
}
