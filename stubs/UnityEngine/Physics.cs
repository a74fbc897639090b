// Stands in for Unity's physics: Rigidbody and colliders as holders (no forces are integrated, nothing is pushed
// apart), world boxes of colliders, Physics.Raycast against those boxes, and trigger messages
// (OnTriggerEnter/Stay/Exit) for overlapping boxes, sent by Physics.Simulate once a frame, after Update.
// Layers: Unity's built-in ones plus the game's named layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5 }

    public struct LayerMask
    {
        // Unity's built-in layers, then the project's own (user layers start at 8); Bot and Police are 17 and 18,
        // the bot-body layers that CarController tests by number.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Road", "", "", "Player", "", "", "", "", "", "Bot", "Police" };

        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) : this() { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;

        /// <summary>Changes velocity as the force would over one fixed step (a body of mass 1).</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            bool perStep = mode == ForceMode.Force || mode == ForceMode.Acceleration;
            velocity += perStep ? force * Time.fixedDeltaTime : force;
        }
    }

    public class Collider : Component
    {
        public Collider() { Physics.Hook(); }
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        /// <summary>Local box of the shape (a unit box unless the shape says otherwise).</summary>
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.one); } }

        /// <summary>World-aligned box around the shape under this transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox;
                Vector3 e = local.extents;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<int> ignored = new HashSet<int>();
        static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();
        static bool hooked;

        /// <summary>Once a collider exists, each frame takes a physics step after its Update messages (Engine.Updated).</summary>
        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.Updated += () => Simulate(Time.fixedDeltaTime);
        }

        internal static void Reset() { touching.Clear(); ignored.Clear(); }

        static int Key(int layer1, int layer2) { return Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2); }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (ignore) ignored.Add(Key(layer1, layer2)); else ignored.Remove(Key(layer1, layer2));
        }

        static List<Collider> Live() { return Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList(); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>The nearest collider box (of a layer in layerMask) that the ray meets within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            bool found = false;
            foreach (var c in Live())
            {
                float d;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && Enter(ray, c.bounds, out d) && d <= best)
                {
                    best = d; found = true;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.origin + ray.direction * d };
                }
            }
            return found;
        }

        /// <summary>Slab test: the distance at which the ray enters the box (0 when it starts inside).</summary>
        static bool Enter(Ray ray, Bounds b, out float distance)
        {
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            float tMin = 0f, tMax = float.MaxValue;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(d[axis]) < 1e-8f) { if (o[axis] < lo[axis] || o[axis] > hi[axis]) return false; continue; }
                float t1 = (lo[axis] - o[axis]) / d[axis], t2 = (hi[axis] - o[axis]) / d[axis];
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        /// <summary>
        /// One physics step: pairs of overlapping boxes where one is a trigger and one has a Rigidbody get
        /// OnTriggerEnter (new), OnTriggerStay (still) and OnTriggerExit (parted) on both sides. Pairs whose
        /// collider is disabled or destroyed are dropped without a message, as in Unity.
        /// </summary>
        public static void Simulate(float step)
        {
            var all = Live();
            var boxes = all.Select(c => c.bounds).ToList();
            var bodies = all.Select(c => c.attachedRigidbody).ToList();
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            var messages = new List<KeyValuePair<string, KeyValuePair<Collider, Collider>>>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (!a.isTrigger && !b.isTrigger || ra == null && rb == null || ra != null && ra == rb) continue;
                    if (ra != null && !ra.detectCollisions || rb != null && !rb.detectCollisions) continue;
                    if (ignored.Contains(Key(a.gameObject.layer, b.gameObject.layer)) || !Overlap(boxes[i], boxes[j])) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? new KeyValuePair<Collider, Collider>(a, b) : new KeyValuePair<Collider, Collider>(b, a);
                    now.Add(pair);
                    messages.Add(new KeyValuePair<string, KeyValuePair<Collider, Collider>>(touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter", pair));
                }
            foreach (var pair in touching)
                if (!now.Contains(pair) && all.Contains(pair.Key) && all.Contains(pair.Value))
                    messages.Add(new KeyValuePair<string, KeyValuePair<Collider, Collider>>("OnTriggerExit", pair));
            touching = now;
            foreach (var m in messages)
            {
                Send(m.Value.Key, m.Key, m.Value.Value);
                Send(m.Value.Value, m.Key, m.Value.Key);
            }
        }

        static void Send(Collider to, string message, Collider other)
        {
            if (to == null || other == null) return;
            to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
