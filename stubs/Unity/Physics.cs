// Stand-in for Unity's physics, plain; not Unity (nor PhysX). Colliders are their world bounds;
// raycasts hit them by layer mask; trigger messages are sent on the frame two bounds start or stop
// overlapping; a Rigidbody's velocity moves it, up to the surface of solid colliders without a
// Rigidbody, and a CharacterController's Move moves its transform, resting on and blocked by solid
// colliders; there is no other collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Impulse and VelocityChange exist here, with Unity's values; Unity's ForceMode also has
    /// Force and Acceleration.
    /// </summary>
    public enum ForceMode { Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    public enum RigidbodyInterpolation { None, Interpolate }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component
    {
        public Collider() { Physics.Touch(); }
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);
        /// <summary>The collider's shape in its own space, before the transform.</summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 e = local.extents;
                    b.Encapsulate(transform.TransformPoint(local.center + new Vector3(
                        (i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get
            {
                var size = Vector3.one * (radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            // A disabled controller here still moves its transform by the whole motion and reports
            // no flags; Unity's Move on a disabled controller logs an error and does not move it.
            if (enabled)
            {
                // Sideways first: a solid collider higher than the step blocks the whole sideways move.
                var side = new Vector3(motion.x, 0f, motion.z);
                transform.position += side;
                float feet = bounds.min.y;
                if (Physics.Solids(this).Any(c => c.bounds.max.y > feet + stepOffset))
                {
                    transform.position -= side;
                    flags |= CollisionFlags.Sides;
                }
                transform.position += new Vector3(0f, motion.y, 0f);
                foreach (Collider c in Physics.Solids(this).ToList())
                {
                    Bounds mine = bounds, other = c.bounds;
                    if (motion.y <= 0f && other.max.y <= mine.min.y - motion.y + stepOffset)
                    {
                        transform.position += new Vector3(0f, other.max.y - mine.min.y, 0f);
                        flags |= CollisionFlags.Below;
                    }
                    else if (motion.y > 0f)
                    {
                        transform.position -= new Vector3(0f, mine.max.y - other.min.y, 0f);
                        flags |= CollisionFlags.Above;
                    }
                }
            }
            else transform.position += motion;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

    }

    public class Rigidbody : Component
    {
        public Rigidbody() { Physics.Touch(); }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        // As in Unity, a move is made by the next physics step, and the last one asked before it wins.
        private Vector3? movePosition;
        private Quaternion? moveRotation;
        public void MovePosition(Vector3 p) => movePosition = p;
        public void MoveRotation(Quaternion r) => moveRotation = r;
        public bool IsSleeping() => !isKinematic && velocity.sqrMagnitude < 1e-6f && angularVelocity.sqrMagnitude < 1e-6f;
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass : force;
        }
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic || freezeRotation) return;
            // An Impulse torque is divided by mass here; Unity divides it by the body's inertia
            // tensor instead.
            angularVelocity += mode == ForceMode.Impulse ? torque / mass : torque;
        }

        internal void Step(float dt)
        {
            if (movePosition.HasValue) transform.position = movePosition.Value;
            if (moveRotation.HasValue) transform.rotation = moveRotation.Value;
            movePosition = null;
            moveRotation = null;
            if (isKinematic || !gameObject.activeInHierarchy) return;
            Vector3 v = velocity + (useGravity ? Physics.gravity : Vector3.zero) * dt;
            v *= Mathf.Clamp01(1f - drag * dt);
            velocity = v;
            transform.position += v * dt;
            if (!freezeRotation && angularVelocity.sqrMagnitude > 0f)
            {
                angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            }
        }

        // After the step's collisions: each solid collider without a Rigidbody that the body went into
        // puts it back at its surface, along the axis it went in least, and takes its velocity into it.
        internal void Rest()
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            foreach (Collider mine in GetComponentsInChildren<Collider>(false).Where(c => c.enabled && !c.isTrigger && c.attachedRigidbody == this))
                foreach (Collider other in Physics.Colliders().Where(c => !c.isTrigger && !(c is CharacterController)
                             && c.attachedRigidbody == null && !Physics.Ignored(mine, c)).ToList())
                {
                    Bounds a = mine.bounds, b = other.bounds;
                    if (!a.Intersects(b)) continue;
                    int axis = 0;
                    float push = float.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        float depth = a.center[i] >= b.center[i] ? b.max[i] - a.min[i] : b.min[i] - a.max[i];
                        if (Mathf.Abs(depth) < Mathf.Abs(push)) (axis, push) = (i, depth);
                    }
                    Vector3 shift = Vector3.zero, v = velocity;
                    shift[axis] = push;
                    transform.position += shift;
                    if (v[axis] * push < 0f) v[axis] = 0f;
                    velocity = v;
                }
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit
    {
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> colliding = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Engine.ResetStatics += () =>
            {
                gravity = new Vector3(0f, -9.81f, 0f);
                ignored.Clear();
                touching.Clear();
                colliding.Clear();
            };
            Engine.FixedStep += dt =>
            {
                foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.Step(dt);
            };
            Engine.FixedStep += _ =>
            {
                SendCollisions();
                foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.Rest();
            };
            // Trigger messages go out once a frame, before Update; Unity sends them from its
            // physics step, so there a frame can see them zero or several times.
            Engine.BeforeUpdate += _ => SendTriggers();
        }

        /// <summary>Makes sure the per-frame physics work is registered once a scene uses physics.</summary>
        internal static void Touch() { }

        internal static IEnumerable<Collider> Colliders() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        internal static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));

        /// <summary>The solid colliders that a controller's bounds overlap now.</summary>
        internal static IEnumerable<Collider> Solids(Collider self) =>
            Colliders().Where(c => c != self && !c.isTrigger && !(c is CharacterController)
                && c.transform.root != self.transform.root && !Ignored(self, c) && c.bounds.Intersects(self.bounds));

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) ignored.Add((a, b));
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }
        /// <summary>
        /// Empty here, since bounds read the transforms each time they are asked; in Unity it
        /// pushes pending transform changes into the physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        private static void SendTriggers()
        {
            var live = Colliders().ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Any overlapping pair with a trigger counts here, with no Rigidbody needed;
                    // Unity sends trigger messages only when at least one of the two has a
                    // Rigidbody or is a CharacterController.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && !Ignored(a, b) && a.bounds.Intersects(b.bounds))
                        now.Add((a, b));
                }
            foreach (var pair in now) Notify(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching)
                if (!now.Contains(pair) && pair.Item1.Live && pair.Item2.Live) Notify(pair, "OnTriggerExit");
            touching = now;
        }

        // OnCollisionEnter on the physics step two solid colliders' bounds start overlapping, when one
        // of them has a non-kinematic Rigidbody.
        private static void SendCollisions()
        {
            var live = Colliders().Where(c => !c.isTrigger && !(c is CharacterController)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic)) && ra != rb
                        && !Ignored(a, b) && a.bounds.Intersects(b.bounds))
                        now.Add((a, b));
                }
            foreach (var (a, b) in now.Where(p => !colliding.Contains(p)).ToList())
            {
                Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                Vector3 relative = (ra != null ? ra.velocity : Vector3.zero) - (rb != null ? rb.velocity : Vector3.zero);
                DeliverCollision(a, new Collision { collider = b, relativeVelocity = relative });
                DeliverCollision(b, new Collision { collider = a, relativeVelocity = -relative });
            }
            colliding = now;
        }

        private static void DeliverCollision(Collider self, Collision collision)
        {
            // Only OnCollisionEnter is sent here; Unity also sends OnCollisionStay and
            // OnCollisionExit.
            foreach (MonoBehaviour mb in Receivers(self)) Engine.Send(mb, "OnCollisionEnter", collision);
        }

        private static void Notify((Collider a, Collider b) pair, string message)
        {
            Deliver(pair.a, pair.b, message);
            Deliver(pair.b, pair.a, message);
        }

        private static void Deliver(Collider self, Collider other, string message)
        {
            foreach (MonoBehaviour mb in Receivers(self))
                if (!other.destroyed) Engine.Send(mb, message, other);
        }

        // A collider's messages go to its own object and to its Rigidbody's, when that is another.
        private static List<MonoBehaviour> Receivers(Collider self)
        {
            var receivers = new List<MonoBehaviour>(self.gameObject.GetComponents<MonoBehaviour>());
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) receivers.AddRange(rb.gameObject.GetComponents<MonoBehaviour>());
            return receivers;
        }

        internal static bool Hit(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Bounds b = c.bounds;
            if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) return false;
            hit = new RaycastHit { distance = d, collider = c };
            return true;
        }

        // Queries hit triggers too, as with Unity's default queriesHitTriggers, unless told to ignore them.
        private static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)
                    && Hit(c, ray, maxDistance, out RaycastHit h))
                    hits.Add(h);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask, q);
            hit = all.FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask, q);
    }
}
