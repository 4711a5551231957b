// Stand-in for the Unity engine: plain physics. Non-kinematic bodies move by velocity and gravity each fixed step,
// box and sphere colliders report new overlaps as OnTriggerEnter/OnCollisionEnter, joints keep their offset; no solver.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        /// <summary>
        /// collisionDetectionMode is stored but never read: fast bodies are handled only by the
        /// substeps in Step, not by Unity's continuous detection modes.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void MoveRotation(Quaternion r) { rotation = r; }

        /// <summary>
        /// Velocity changes at once, so a read right after the call already sees it, whereas Unity
        /// applies the force during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }

        /// <summary>
        /// The position argument is ignored, so no torque is added, unlike Unity, where a force
        /// applied away from the center of mass also spins the body.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // The collider as an oriented box in world space (a sphere is its own bounding box, with radius).
        internal virtual void WorldBox(out Vector3 center, out Vector3[] axes, out Vector3 half) { center = transform.position; axes = Axes(); half = Vector3.zero; }
        internal virtual float Radius { get { return -1; } }

        internal Vector3[] Axes()
        {
            var r = transform.rotation;
            return new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
        }

        public Bounds bounds
        {
            get
            {
                WorldBox(out var c, out var axes, out var half);
                var ext = new Vector3(
                    Mathf.Abs(axes[0].x) * half.x + Mathf.Abs(axes[1].x) * half.y + Mathf.Abs(axes[2].x) * half.z,
                    Mathf.Abs(axes[0].y) * half.x + Mathf.Abs(axes[1].y) * half.y + Mathf.Abs(axes[2].y) * half.z,
                    Mathf.Abs(axes[0].z) * half.x + Mathf.Abs(axes[1].z) * half.y + Mathf.Abs(axes[2].z) * half.z);
                return new Bounds(c, ext * 2);
            }
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            WorldBox(out var c, out var axes, out var half);
            if (Radius >= 0)
            {
                var d = point - c;
                return d.magnitude <= Radius ? point : c + d.normalized * Radius;
            }
            var result = c;
            for (int i = 0; i < 3; i++)
            {
                float dist = Vector3.Dot(point - c, axes[i]);
                result += axes[i] * Mathf.Clamp(dist, -half[i], half[i]);
            }
            return result;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void WorldBox(out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            c = transform.TransformPoint(center);
            axes = Axes();
            var s = transform.lossyScale;
            half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override float Radius
        {
            get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }

        internal override void WorldBox(out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            c = transform.TransformPoint(center);
            axes = Axes();
            half = Vector3.one * Radius;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct JointSpring { public float spring; public float damper; public float targetPosition; }
    public struct JointLimits { public float min; public float max; }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, axis = Vector3.right, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true, enableCollision, enablePreprocessing = true;
        internal bool _bound;
        internal Transform _boundTo;
        internal Vector3 _offset;
        internal Quaternion _relative;

        // Keeps this body where it was relative to the connected body when the joint was made.
        internal void Follow()
        {
            // anchor, axis and connectedAnchor are never read: the body is locked rigidly to the
            // connected body and takes its velocity, rather than being held only at the anchor as
            // in Unity.
            var body = GetComponent<Rigidbody>();
            if (body == null) return;
            // Without a connected body (or once it is destroyed) the joint holds its body where it is in the world.
            var other = connectedBody ? connectedBody.transform : null;
            if (!_bound || !ReferenceEquals(other, _boundTo))
            {
                _bound = true;
                _boundTo = other;
                _offset = other ? other.InverseTransformPoint(body.position) : body.position;
                _relative = other ? Quaternion.Inverse(other.rotation) * body.rotation : body.rotation;
            }
            body.position = other ? other.TransformPoint(_offset) : _offset;
            body.rotation = other ? other.rotation * _relative : _relative;
            body.velocity = connectedBody ? connectedBody.velocity : Vector3.zero;
        }
    }

    /// <summary>
    /// useLimits, useSpring, spring and limits are never read, so the hinged body cannot swing
    /// about its axis as it would in Unity.
    /// </summary>
    public class HingeJoint : Joint
    {
        public bool useLimits, useSpring;
        public JointSpring spring;
        public JointLimits limits;
    }

    public struct LayerMask
    {
        static readonly string[] _names = new string[32];

        static LayerMask()
        {
            _names[0] = "Default"; _names[1] = "TransparentFX"; _names[2] = "Ignore Raycast"; _names[4] = "Water"; _names[5] = "UI";
        }

        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        public static int NameToLayer(string layerName) { return Array.IndexOf(_names, layerName); }

        // The project's layer settings: the start names its own layers (stand-in only).
        public static void Define(int layer, string layerName) { _names[layer] = layerName; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> _ignored = new HashSet<(Collider, Collider)>();
        static readonly bool[,] _ignoredLayers = new bool[32, 32];
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Engine.FixedStepped += Step;
            Host.ResetHooks += () => { _ignored.Clear(); _touching.Clear(); Array.Clear(_ignoredLayers, 0, _ignoredLayers.Length); gravity = new Vector3(0, -9.81f, 0); };
        }

        internal static void Init() {}

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { _ignored.Add((a, b)); _ignored.Add((b, a)); }
            else { _ignored.Remove((a, b)); _ignored.Remove((b, a)); }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            _ignoredLayers[layer1, layer2] = _ignoredLayers[layer2, layer1] = ignore;
        }

        static bool Live(Component c) { return c && c.gameObject.IsLive && c.gameObject.activeInHierarchy; }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var bodies = Engine.FindLive(typeof(Rigidbody), false).Cast<Rigidbody>().Where(b => !b.isKinematic).ToList();
            // Fast bodies move in small steps so thin colliders are not passed through.
            float fastest = bodies.Count == 0 ? 0 : bodies.Max(b => b.velocity.magnitude);
            int steps = Mathf.Clamp(Mathf.CeilToInt(fastest * dt / 0.05f), 1, 20);
            for (int i = 0; i < steps; i++)
            {
                float h = dt / steps;
                foreach (var b in bodies)
                {
                    if (!Live(b) || b.isKinematic || b.GetComponent<Joint>() != null) continue;
                    if (b.useGravity) b.velocity += gravity * h;
                    b.position += b.velocity * h;
                    if (b.angularVelocity.sqrMagnitude > 0)
                        b.rotation = Quaternion.AngleAxis(b.angularVelocity.magnitude * h * Mathf.Rad2Deg, b.angularVelocity.normalized) * b.rotation;
                }
                foreach (Joint j in Engine.FindLive(typeof(Joint), false)) j.Follow();
                DetectContacts();
            }
        }

        /// <summary>
        /// Only newly begun contacts produce messages here: no Stay or Exit calls are ever sent and
        /// overlapping colliders are never pushed apart, unlike Unity.
        /// </summary>
        static void DetectContacts()
        {
            var colliders = Engine.FindLive(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int k = i + 1; k < colliders.Length; k++)
                {
                    var a = colliders[i];
                    var b = colliders[k];
                    if (!Interacts(a, b) || !Overlap(a, b)) continue;
                    now.Add((a, b));
                    if (!_touching.Contains((a, b)) && !_touching.Contains((b, a))) entered.Add((a, b));
                }
            _touching = now;
            foreach (var (a, b) in entered)
            {
                if (!Live(a) || !Live(b)) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    SendTo(a, "OnTriggerEnter", b);
                    SendTo(b, "OnTriggerEnter", a);
                }
                else
                {
                    var point = (a.ClosestPoint(b.bounds.center) + b.ClosestPoint(a.bounds.center)) * 0.5f;
                    SendTo(a, "OnCollisionEnter", MakeCollision(a, b, point));
                    SendTo(b, "OnCollisionEnter", MakeCollision(b, a, point));
                }
            }
        }

        static Collision MakeCollision(Collider self, Collider other, Vector3 point)
        {
            var normal = (self.bounds.center - point).normalized;
            return new Collision
            {
                collider = other,
                contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } }
            };
        }

        // Unity sends contact messages to the collider's object and to its rigidbody's object.
        static void SendTo(Collider c, string message, object arg)
        {
            var targets = new List<GameObject> { c.gameObject };
            var body = c.attachedRigidbody;
            if (body && body.gameObject != c.gameObject) targets.Add(body.gameObject);
            // Only active and enabled behaviours receive these messages, whereas Unity also
            // delivers collision and trigger messages to disabled MonoBehaviours.
            foreach (var go in targets)
                foreach (var comp in go.GetComponents<MonoBehaviour>())
                    if (comp.isActiveAndEnabled) Engine.Send(comp, message, arg);
        }

        static bool Interacts(Collider a, Collider b)
        {
            var ra = a.attachedRigidbody;
            var rb = b.attachedRigidbody;
            if (ra == rb && ra != null) return false;
            if (_ignored.Contains((a, b)) || _ignoredLayers[a.gameObject.layer & 31, b.gameObject.layer & 31]) return false;
            if (a.isTrigger || b.isTrigger) return ra != null || rb != null;
            return (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
        }

        internal static bool Overlap(Collider a, Collider b)
        {
            if (a.Radius >= 0 && b.Radius >= 0)
            {
                a.WorldBox(out var ca, out _, out _);
                b.WorldBox(out var cb, out _, out _);
                return (ca - cb).magnitude <= a.Radius + b.Radius;
            }
            if (a.Radius >= 0 || b.Radius >= 0)
            {
                var sphere = a.Radius >= 0 ? a : b;
                var box = sphere == a ? b : a;
                sphere.WorldBox(out var cs, out _, out _);
                return (box.ClosestPoint(cs) - cs).magnitude <= sphere.Radius;
            }
            return BoxesOverlap(a, b);
        }

        // Separating-axis test of two oriented boxes.
        static bool BoxesOverlap(Collider a, Collider b)
        {
            a.WorldBox(out var ca, out var aa, out var ha);
            b.WorldBox(out var cb, out var ab, out var hb);
            var axes = new List<Vector3>(aa.Concat(ab));
            foreach (var x in aa)
                foreach (var y in ab)
                {
                    var cross = Vector3.Cross(x, y);
                    if (cross.sqrMagnitude > 1e-8f) axes.Add(cross.normalized);
                }
            var d = cb - ca;
            foreach (var axis in axes)
            {
                float ra = Mathf.Abs(Vector3.Dot(aa[0], axis)) * ha.x + Mathf.Abs(Vector3.Dot(aa[1], axis)) * ha.y + Mathf.Abs(Vector3.Dot(aa[2], axis)) * ha.z;
                float rb = Mathf.Abs(Vector3.Dot(ab[0], axis)) * hb.x + Mathf.Abs(Vector3.Dot(ab[1], axis)) * hb.y + Mathf.Abs(Vector3.Dot(ab[2], axis)) * hb.z;
                if (Mathf.Abs(Vector3.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }
    }
}
