// Part of the Unity engine stand-in: rigidbodies moved in the fixed steps, axis-aligned box and sphere
// colliders that stop them, raycasts, and the OnCollisionEnter / OnTriggerEnter messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        internal Vector3 force;

        // ForceMode.Force on a mass of 1: the force acts over the next fixed step.
        public void AddForce(Vector3 force)
        {
            this.force += force;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Physics.Shape GetShape() => new Physics.Shape { center = transform.position };
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // The world box around the turned box (exact for turns of 90 degrees).
        internal override Physics.Shape GetShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Vector3 h = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            Quaternion r = t.rotation;
            Vector3 ax = r * Vector3.right;
            Vector3 ay = r * Vector3.up;
            Vector3 az = r * Vector3.forward;
            Vector3 e = Vector3.zero;
            for (int k = 0; k < 3; k++)
            {
                e[k] = Math.Abs(ax[k]) * h.x + Math.Abs(ay[k]) * h.y + Math.Abs(az[k]) * h.z;
            }
            return new Physics.Shape { center = t.position + r * Vector3.Scale(center, s), extents = e };
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Physics.Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            return Physics.Sphere(transform.position, radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))));
        }
    }

    public struct ContactPoint
    {
        // Points out of the other collider, towards the one receiving the message.
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        // The other object: its rigidbody's object if it has one, else the collider's.
        public GameObject gameObject { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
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

        internal static void Reset() => layers = BuiltInLayers();

        // A name not met before gets the next free layer (user layers from 8 on, then 3, 6, 7).
        public static int NameToLayer(string layerName)
        {
            int layer;
            if (layers.TryGetValue(layerName, out layer))
            {
                return layer;
            }
            // An unknown name takes a new layer here, whereas Unity's NameToLayer returns -1 for a
            // name not set up in the project. This version returns -1 only once every layer in
            // this list is in use.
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

        public static implicit operator int(LayerMask mask) => mask.value;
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

        internal static Shape Sphere(Vector3 center, float radius)
        {
            return new Shape { sphere = true, center = center, radius = radius, extents = new Vector3(radius, radius, radius) };
        }

        class Part
        {
            public Collider collider;
            public Rigidbody body;      // attached rigidbody (own or a parent's), or null when static
            public bool dynamic;        // has a non-kinematic rigidbody
            public Shape shape;
            public Vector3 moved;       // how far the body moved in the current pass
        }

        struct Contact
        {
            public Part a;
            public Part b;
            public Vector3 normal;      // from b towards a
            public bool trigger;
        }

        static bool[,] ignored = new bool[32, 32];
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Engine.Start: forgets layers, ignored layer pairs and touching pairs.
        internal static void Reset()
        {
            LayerMask.Reset();
            ignored = new bool[32, 32];
            touching.Clear();
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("IgnoreLayerCollision: layer numbers must be 0..31");
                return;
            }
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        // Nearest hit within maxDistance on the mask's layers (triggers too, not colliders the ray starts in).
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            bool found = false;
            float best = maxDistance;
            foreach (Part part in LiveParts(layerMask))
            {
                float t;
                if (RayHits(origin, dir, part.shape, out t) && t <= best)
                {
                    found = true;
                    best = t;
                    hitInfo.transform = part.body != null ? part.body.transform : part.collider.transform;
                }
            }
            return found;
        }

        // Colliders on the layers of the mask that touch or overlap the sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            Shape sphere = Sphere(position, radius);
            return LiveParts(layerMask).Where(part => Penetration(part.shape, sphere, -1, null, null, out _) >= 0f)
                .Select(part => part.collider).ToArray();
        }

        // One fixed step: forces, then sub-steps that move along x, z and y, each move checked, then the messages.
        internal static void Step(float dt)
        {
            List<Part> parts = LiveParts();
            List<Rigidbody> bodies = new List<Rigidbody>();
            float fastest = 0f;
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (Moves(body))
                {
                    // Velocity changes only through AddForce here, with no gravity, drag or mass.
                    // Unity by default pulls each non-kinematic body with Physics.gravity.
                    body.velocity += body.force * dt;
                    body.force = Vector3.zero;
                    bodies.Add(body);
                    fastest = Math.Max(fastest, body.velocity.magnitude * dt);
                }
            }
            int substeps = Math.Min(MaxSubsteps, Math.Max(1, (int)Math.Ceiling(fastest / MaxMovePerSubstep)));
            float h = dt / substeps;
            for (int s = 0; s < substeps; s++)
            {
                List<Contact> started = new List<Contact>();
                bool checkedOnce = false;
                // Unity's physics does not split a move by axis like this; it moves each body
                // along its whole velocity at once.
                foreach (int k in new[] { 0, 2, 1 })
                {
                    bool anyMoved = false;
                    foreach (Part part in parts)
                    {
                        part.moved = Vector3.zero;
                    }
                    foreach (Rigidbody body in bodies)
                    {
                        float d = Moves(body) ? body.velocity[k] * h : 0f;
                        if (d == 0f)
                        {
                            continue;
                        }
                        Vector3 move = Vector3.zero;
                        move[k] = d;
                        body.transform.position += move;
                        anyMoved = true;
                        foreach (Part part in parts.Where(p => ReferenceEquals(p.body, body)))
                        {
                            part.moved = move;
                        }
                    }
                    // y, the last axis, checks even when nothing moved
                    if (anyMoved || (k == 1 && !checkedOnce))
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

        static bool Moves(Rigidbody body) => body != null && !body.isKinematic && body.gameObject.activeInHierarchy;

        static bool Live(Collider collider) => collider != null && collider.enabled && collider.gameObject.activeInHierarchy;

        // Live colliders on the layers of the mask, with their attached rigidbody and world shape.
        static List<Part> LiveParts(int layerMask = -1)
        {
            List<Part> parts = new List<Part>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!Live(collider) || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                Rigidbody body = null;
                for (Transform t = collider.transform; t != null && body == null; t = t.parent)
                {
                    body = t.GetComponent<Rigidbody>();
                }
                parts.Add(new Part { collider = collider, body = body });
            }
            parts.ForEach(Refresh);
            return parts;
        }

        // Drops colliders destroyed, disabled or deactivated by the scripts, and refreshes the others.
        static List<Part> Alive(List<Part> parts)
        {
            List<Part> alive = parts.FindAll(part => Live(part.collider));
            alive.ForEach(Refresh);
            return alive;
        }

        static void Refresh(Part part)
        {
            part.dynamic = part.body != null && !part.body.isKinematic;
            part.shape = part.collider.GetShape();
        }

        // Finds the touching pairs, pushes bodies out of what they overlap, and notes the pairs that started.
        static void Check(List<Part> parts, int axis, List<Contact> started)
        {
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            List<Part> withBody = parts.FindAll(part => part.body != null);
            List<Part> without = parts.FindAll(part => part.body == null);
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
            if (ReferenceEquals(a.body, b.body) || ignored[a.collider.gameObject.layer, b.collider.gameObject.layer])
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
            Vector3 normal;
            float pen = Penetration(a.shape, b.shape, axis, a, b, out normal);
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
                started.Add(new Contact { a = a, b = b, normal = normal, trigger = trigger });
            }
        }

        // Depth of overlap of a into b (negative: the gap between them) and the normal from b towards a.
        static float Penetration(Shape a, Shape b, int axis, Part pa, Part pb, out Vector3 normal)
        {
            if (a.sphere && b.sphere)
            {
                Vector3 d = a.center - b.center;
                float dist = d.magnitude;
                normal = dist > 1e-6f ? d / dist : Vector3.up;
                return a.radius + b.radius - dist;
            }
            if (!a.sphere && b.sphere)
            {
                float pen = Penetration(b, a, axis, pb, pa, out normal);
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
                    return a.radius - dist;
                }
                // the sphere's centre is inside the box: out through the nearest face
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
            // two boxes part along the current move if it caused the overlap, else along the least overlap
            if (overlap[chosen] > 0f && axis >= 0 && pa != null && pb != null)
            {
                float before = a.extents[axis] + b.extents[axis]
                    - Math.Abs((a.center[axis] - pa.moved[axis]) - (b.center[axis] - pb.moved[axis]));
                if (before <= Eps && pa.moved[axis] != pb.moved[axis])
                {
                    chosen = axis;
                }
            }
            float side = a.center[chosen] - b.center[chosen];
            if (side == 0f && pa != null && pb != null)
            {
                side = pb.moved[chosen] - pa.moved[chosen];
            }
            normal = Vector3.zero;
            normal[chosen] = side >= 0f ? 1f : -1f;
            return overlap[chosen];
        }

        // Pushes the moving bodies apart (in equal shares) and takes away their velocity into each other.
        static void Resolve(Part a, Part b, Vector3 normal, float pen, List<Part> parts)
        {
            float sum = (a.dynamic ? 1f : 0f) + (b.dynamic ? 1f : 0f);
            Vector3 push = normal * (pen / sum);
            if (a.dynamic)
            {
                a.body.transform.position += push;
            }
            if (b.dynamic)
            {
                b.body.transform.position -= push;
            }
            Vector3 va = a.dynamic ? a.body.velocity : Vector3.zero;
            Vector3 vb = b.dynamic ? b.body.velocity : Vector3.zero;
            // Only the velocity into the other body is removed, with no bounce, no friction and no
            // turning. A body therefore keeps its full sliding speed along a surface, whereas
            // Unity's default physics material applies friction and collisions can spin a body.
            float into = Vector3.Dot(va - vb, normal);
            if (into < 0f)
            {
                Vector3 stop = normal * (-into / sum);
                if (a.dynamic)
                {
                    a.body.velocity += stop;
                }
                if (b.dynamic)
                {
                    b.body.velocity -= stop;
                }
            }
            // the colliders of the moved bodies take their new places
            foreach (Part part in parts.Where(p => p.body != null
                && (ReferenceEquals(p.body, a.body) && a.dynamic || ReferenceEquals(p.body, b.body) && b.dynamic)))
            {
                part.shape = part.collider.GetShape();
            }
        }

        static void Send(List<Contact> started)
        {
            foreach (Contact c in started)
            {
                Notify(c.a, c.b, c.normal, c.trigger);
                Notify(c.b, c.a, Vector3.zero - c.normal, c.trigger); // zero minus: no -0 in the normal
            }
        }

        // Sends to the collider's object, and to its rigidbody's object when that is another one.
        static void Notify(Part self, Part other, Vector3 normal, bool trigger)
        {
            object arg = other.collider;
            if (!trigger)
            {
                // The Collision carries a single contact that holds only a normal. Unity's
                // Collision gives every contact point, with its position and separation.
                arg = new Collision
                {
                    gameObject = other.body != null ? other.body.gameObject : other.collider.gameObject,
                    contacts = new[] { new ContactPoint { normal = normal } }
                };
            }
            if (self.collider == null)
            {
                return;
            }
            // Only the Enter messages are sent here, and a pair that separates sends nothing.
            // Unity also sends OnCollisionStay, OnCollisionExit, OnTriggerStay and OnTriggerExit.
            string message = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
            GameObject own = self.collider.gameObject;
            own.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (self.body != null && !ReferenceEquals(self.body.gameObject, own))
            {
                self.body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Distance along the unit ray to the shape; false when missed or when the ray starts inside.
        static bool RayHits(Vector3 origin, Vector3 dir, Shape shape, out float t)
        {
            t = 0f;
            if (shape.sphere)
            {
                Vector3 oc = origin - shape.center;
                float c = oc.sqrMagnitude - shape.radius * shape.radius;
                float b = Vector3.Dot(oc, dir);
                float disc = b * b - c;
                if (c <= 0f || b > 0f || disc < 0f)
                {
                    return false;
                }
                t = -b - (float)Math.Sqrt(disc);
                return true;
            }
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            bool inside = true;
            for (int k = 0; k < 3; k++)
            {
                float min = shape.center[k] - shape.extents[k];
                float max = shape.center[k] + shape.extents[k];
                bool outside = origin[k] < min || origin[k] > max;
                inside &= !outside;
                if (Math.Abs(dir[k]) < 1e-9f)
                {
                    if (outside)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min - origin[k]) / dir[k];
                float t2 = (max - origin[k]) / dir[k];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            t = enter;
            return !inside && enter <= exit && enter >= 0f;
        }
    }
}
