// Stand-in for the engine's physics (UnityEngine rigid bodies, wheels, colliders, queries): flat ground at y = 0, no collision response; not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    /// <summary>
    /// A body integrated each fixed step. Forces are gathered until the step; gravity pulls it down
    /// to the ground plane, where it rests; its WheelColliders carry it and push it.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag = 0f;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic = false;
        [SerializeField] private Vector3 m_CenterOfMass;
        private Vector3 m_Velocity, m_AngularVelocity, pendingDv, pendingDw;

        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }
        public Vector3 centerOfMass { get => m_CenterOfMass; set => m_CenterOfMass = value; }

        // Moment of inertia about any axis through the centre of mass, per unit of mass (m²):
        // about that of a 4 m by 1.8 m car body.
        internal const float InertiaPerMass = 1.6f;
        internal float Mass => Mathf.Max(mass, 1e-4f);
        internal float Inertia => Mass * InertiaPerMass;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            pendingDv += Change(force, mode, Mass);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            pendingDw += Change(torque, mode, Inertia);
        }

        static Vector3 Change(Vector3 v, ForceMode mode, float inertia)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * (Time.fixedDeltaTime / inertia);
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / inertia;
                default: return v;
            }
        }

        internal void Simulate(float dt, List<WheelCollider> wheels, List<Collider> colliders)
        {
            Vector3 v = m_Velocity + pendingDv, w = m_AngularVelocity + pendingDw;
            pendingDv = pendingDw = Vector3.zero;
            if (isKinematic)
                return;
            Transform t = transform;
            if (useGravity)
                v += PhysicsWorld.Gravity * dt;
            Vector3 com = t.TransformPoint(m_CenterOfMass);
            var grounded = wheels.Where(x => x.TouchesGround).ToList();
            foreach (var wheel in wheels)
                if (!wheel.TouchesGround)
                    wheel.Airborne();
            if (grounded.Count > 0)
            {
                w = new Vector3(0, w.y, 0);
                SolveWheels(grounded, ref v, ref w, com, dt);
                // Air drag, so the speed a motor can reach stays bounded.
                v -= v * (PhysicsWorld.AirDrag * v.magnitude * dt / Mass);
            }
            v *= Mathf.Clamp01(1f - drag * dt);
            w *= Mathf.Clamp01(1f - angularDrag * dt);

            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 1e-5f)
            {
                Quaternion dq = Quaternion.AngleAxis(angle, w.normalized);
                t.position = com + dq * (t.position - com);
                t.rotation = dq * t.rotation;
            }
            t.position += v * dt;

            // Hold the body on the ground plane: its lowest wheel or collider may not go below 0.
            float low = float.PositiveInfinity;
            foreach (var wheel in wheels)
                low = Mathf.Min(low, wheel.transform.position.y - wheel.Radius);
            foreach (var c in colliders)
                if (!c.isTrigger)
                    low = Mathf.Min(low, c.bounds.min.y);
            if (float.IsPositiveInfinity(low))
                low = t.position.y;
            if (low <= 0.001f)
            {
                if (low < 0)
                    t.position += new Vector3(0, -low, 0);
                if (v.y < 0)
                    v.y = 0;
                w = new Vector3(0, w.y, 0);
                if (wheels.Count > 0)
                {
                    // Standing on its wheels: the body is held level, turning only about up.
                    Vector3 f = t.forward;
                    t.rotation = Quaternion.Euler(0, Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
                }
            }
            m_Velocity = v;
            m_AngularVelocity = w;
        }

        /// <summary>
        /// Planar tyre contacts by sequential impulses: motor force along each wheel's steered
        /// forward, brake and rolling resistance that can stop but not reverse the rolling speed,
        /// and sideways grip that cancels sideways speed up to the sideways friction limit
        /// (stiffness × extremumValue × load). Front wheel steer turns the body through these.
        /// </summary>
        void SolveWheels(List<WheelCollider> ws, ref Vector3 v, ref Vector3 w, Vector3 com, float dt)
        {
            int n = ws.Count;
            float m = Mass, inertia = Inertia, load = m * -PhysicsWorld.Gravity.y / n;
            var fwd = new Vector3[n];
            var side = new Vector3[n];
            var r = new Vector3[n];
            var latMax = new float[n];
            var lonMax = new float[n];
            var latAcc = new float[n];
            var lonAcc = new float[n];
            var drive = new float[n];
            var grip = new float[n];
            for (int i = 0; i < n; i++)
            {
                WheelCollider c = ws[i];
                Vector3 f = c.transform.rotation * Quaternion.Euler(0, c.steerAngle, 0) * Vector3.forward;
                f.y = 0;
                fwd[i] = f.sqrMagnitude > 1e-6f ? f.normalized : Vector3.forward;
                side[i] = new Vector3(fwd[i].z, 0, -fwd[i].x);
                r[i] = c.transform.position - com;
                r[i].y = 0;
                grip[i] = Mathf.Max(0, c.forwardFriction.extremumValue * c.forwardFriction.stiffness * load);
                latMax[i] = Mathf.Max(0, c.sidewaysFriction.extremumValue * c.sidewaysFriction.stiffness * load) * dt;
                lonMax[i] = Mathf.Min(Mathf.Abs(c.brakeTorque) / c.Radius + PhysicsWorld.RollingResistance * load, grip[i]) * dt;
                drive[i] = Mathf.Clamp(c.motorTorque / c.Radius, -grip[i], grip[i]);
                Push(ref v, ref w, r[i], fwd[i] * (drive[i] * dt), m, inertia);
            }
            for (int iter = 0; iter < 8; iter++)
                for (int i = 0; i < n; i++)
                {
                    Solve(ref v, ref w, r[i], side[i], latMax[i], ref latAcc[i], m, inertia);
                    Solve(ref v, ref w, r[i], fwd[i], lonMax[i], ref lonAcc[i], m, inertia);
                }
            for (int i = 0; i < n; i++)
            {
                Vector3 vw = PointVelocity(v, w, r[i]);
                ws[i].Grounded(Vector3.Dot(vw, fwd[i]), Vector3.Dot(vw, side[i]), drive[i] + lonAcc[i] / dt, grip[i]);
            }
        }

        static Vector3 PointVelocity(Vector3 v, Vector3 w, Vector3 r)
        {
            return v + new Vector3(w.y * r.z, 0, -w.y * r.x);
        }

        static void Push(ref Vector3 v, ref Vector3 w, Vector3 r, Vector3 j, float m, float inertia)
        {
            v += j / m;
            w.y += (r.z * j.x - r.x * j.z) / inertia;
        }

        // One contact row: cancels the speed along dir at r, the accumulated impulse kept within ±max.
        static void Solve(ref Vector3 v, ref Vector3 w, Vector3 r, Vector3 dir, float max, ref float acc, float m, float inertia)
        {
            float arm = r.z * dir.x - r.x * dir.z;
            float k = 1f / m + arm * arm / inertia;
            float lambda = -Vector3.Dot(PointVelocity(v, w, r), dir) / k;
            float old = acc;
            acc = Mathf.Clamp(old + lambda, -max, max);
            Push(ref v, ref w, r, dir * (acc - old), m, inertia);
        }
    }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    public struct WheelHit
    {
        public Collider collider;
        public float forwardSlip, sidewaysSlip;
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null)
                        return rb;
                }
                return null;
            }
        }

        /// <summary>World-space box around the collider.</summary>
        public virtual Bounds bounds => PhysicsWorld.WorldBox(transform, Vector3.zero, Vector3.one);

        internal bool Live => enabled && gameObject.activeInHierarchy;

        // Distance along a unit ray to where it enters the collider, or -1 (origin inside: no hit).
        internal virtual float RayEnter(Vector3 o, Vector3 d, out Vector3 normal)
        {
            return PhysicsWorld.RayBox(bounds, o, d, out normal);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => PhysicsWorld.WorldBox(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 o = transform.TransformPoint(Vector3.zero);
                return radius * Mathf.Max(Mathf.Max((transform.TransformPoint(Vector3.right) - o).magnitude,
                    (transform.TransformPoint(Vector3.up) - o).magnitude), (transform.TransformPoint(Vector3.forward) - o).magnitude);
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2 * WorldRadius));

        internal override float RayEnter(Vector3 o, Vector3 d, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            float rad = WorldRadius;
            normal = Vector3.zero;
            Vector3 oc = o - c;
            if (oc.sqrMagnitude <= rad * rad)
                return -1;
            float b = Vector3.Dot(oc, d), disc = b * b - (oc.sqrMagnitude - rad * rad);
            if (disc < 0)
                return -1;
            float dist = -b - Mathf.Sqrt(disc);
            if (dist < 0)
                return -1;
            normal = (o + d * dist - c).normalized;
            return dist;
        }
    }

    /// <summary>No mesh geometry: the box of the MeshFilter's mesh on this object, or a unit box.</summary>
    public class MeshCollider : Collider
    {
        public override Bounds bounds => Renderer.LocalMeshBounds(gameObject, out Vector3 c, out Vector3 s)
            ? PhysicsWorld.WorldBox(transform, c, s) : base.bounds;
    }

    /// <summary>
    /// A plain wheel on the ground plane (a child of its body). It touches the ground when its centre
    /// is within radius + suspensionDistance of it; its pose is its transform.
    /// </summary>
    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public float mass = 20f;
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve
        { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve
        { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        private float m_Rpm, m_ForwardSlip, m_SidewaysSlip, spinAngle;

        public float rpm => m_Rpm;
        public bool isGrounded => TouchesGround;

        internal float Radius => Mathf.Max(radius, 0.05f);
        internal bool TouchesGround => Live && transform.position.y <= Radius + Mathf.Max(0, suspensionDistance);

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default;
            if (!TouchesGround)
                return false;
            hit.collider = PhysicsWorld.GroundAt(transform.position);
            hit.forwardSlip = m_ForwardSlip;
            hit.sidewaysSlip = m_SidewaysSlip;
            return true;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(spinAngle, steerAngle, 0);
        }

        // Results of a step on the ground: lon/lat = speed at the wheel along its forward and side,
        // force = longitudinal force the ground gave, grip = its friction limit.
        internal void Grounded(float lon, float lat, float force, float grip)
        {
            float demand = Mathf.Abs(motorTorque) / Radius;
            if (grip > 0 && demand > grip)
                m_ForwardSlip = Mathf.Sign(motorTorque) * (forwardFriction.extremumSlip + Mathf.Min((demand - grip) / grip, 1f));
            else if (Mathf.Abs(brakeTorque) / Radius > grip && Mathf.Abs(lon) > 0.5f)
                m_ForwardSlip = -Mathf.Sign(lon);
            else
                m_ForwardSlip = grip > 0 ? force / grip * forwardFriction.extremumSlip : 0;
            m_SidewaysSlip = Mathf.Abs(lon) + Mathf.Abs(lat) < 0.3f ? 0 : Mathf.Atan2(lat, Mathf.Abs(lon) + 0.5f);
            // The tyre surface runs ahead of the ground by the forward slip (behind it when braking).
            SetRpm((lon + m_ForwardSlip * Mathf.Max(Mathf.Abs(lon), 1f)) / (2 * Mathf.PI * Radius) * 60f);
        }

        internal void Airborne()
        {
            m_ForwardSlip = m_SidewaysSlip = 0;
            SetRpm(m_Rpm * 0.98f);
        }

        void SetRpm(float value)
        {
            m_Rpm = value;
            spinAngle = Mathf.Repeat(spinAngle + value * 6f * Time.fixedDeltaTime, 360f);
        }

        internal override float RayEnter(Vector3 o, Vector3 d, out Vector3 normal)
        {
            normal = Vector3.zero;
            return -1;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    /// <summary>What one side of a new contact is told: the other collider and the impact.</summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public Transform transform { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        /// <summary>Reduced mass times the closing speed along the contact normal.</summary>
        public Vector3 impulse { get; internal set; }
        /// <summary>The impulse over the receiving body's mass: the speed change the hit is worth to it.</summary>
        public Vector3 impactForceSum { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    /// <summary>Queries against the colliders' world boxes (spheres exactly). The ground plane is not a collider.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out _, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = Cast(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            return Cast(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<Collider>();
            foreach (Collider c in PhysicsWorld.QueryColliders(DefaultRaycastLayers))
            {
                Bounds b = c.bounds;
                Vector3 lo = b.min, hi = b.max;
                Vector3 q = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
                if ((q - position).sqrMagnitude <= radius * radius)
                    found.Add(c);
            }
            return found.ToArray();
        }

        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f)
                return hits.ToArray();
            Vector3 d = direction.normalized;
            foreach (Collider c in PhysicsWorld.QueryColliders(layerMask))
            {
                float dist = c.RayEnter(origin, d, out Vector3 normal);
                if (dist >= 0 && dist <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + d * dist, normal = normal, distance = dist, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    /// <summary>A joint holding a part; here only its presence matters (removing it frees the part).</summary>
    public class HingeJoint : Component
    {
    }

    /// <summary>The stand-in's simulation, driven by the frame loop.</summary>
    internal static class PhysicsWorld
    {
        internal static readonly Vector3 Gravity = new Vector3(0, -9.81f, 0);
        internal const float AirDrag = 0.4f;            // N per (m/s)²
        internal const float RollingResistance = 0.015f; // of the wheel's load

        static GameObject ground;
        static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        static readonly List<(Collider, Bounds)> floors = new List<(Collider, Bounds)>();

        /// <summary>
        /// The collider a wheel at this point stands on: a static collider whose top is the ground
        /// plane (as found at the last step), else a stand-in ground object made on first use.
        /// </summary>
        internal static Collider GroundAt(Vector3 p)
        {
            foreach (var (c, b) in floors)
                if (c != null && p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z)
                    return c;
            if (ground == null)
            {
                ground = new GameObject("Ground");
                Object.DontDestroyOnLoad(ground);
                var box = ground.AddComponent<BoxCollider>();
                box.center = new Vector3(0, -0.5f, 0);
                box.size = new Vector3(1e5f, 1f, 1e5f);
            }
            return ground.GetComponent<BoxCollider>();
        }

        static IEnumerable<Collider> LiveColliders()
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.Live && !(c is WheelCollider) && c.gameObject != ground);
        }

        internal static IEnumerable<Collider> QueryColliders(int layerMask)
        {
            // Objects carry no layer here: every collider is on layer 0 (Default).
            return (layerMask & 1) != 0 ? LiveColliders() : Enumerable.Empty<Collider>();
        }

        internal static void Step(float dt)
        {
            var wheels = Object.FindObjectsOfType<WheelCollider>().Where(w => w.Live).ToList();
            var colliders = LiveColliders().ToList();
            var owners = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            floors.Clear();
            foreach (Collider c in colliders)
                if (owners[c] == null && !c.isTrigger && Mathf.Abs(c.bounds.max.y) < 0.05f)
                    floors.Add((c, c.bounds));
            var wheelsOf = wheels.ToLookup(w => w.attachedRigidbody);
            var collidersOf = colliders.ToLookup(c => owners[c]);
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
                rb.Simulate(dt, wheelsOf[rb].ToList(), collidersOf[rb].ToList());
            Contacts(colliders, owners);
        }

        // Overlapping pairs by world boxes: trigger enter/stay/exit when either is a trigger, collision
        // enter when neither is and at least one is a moving (non-kinematic) body.
        static void Contacts(List<Collider> cs, Dictionary<Collider, Rigidbody> owners)
        {
            var boxes = cs.Select(c => c.bounds).ToList();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < cs.Count; i++)
                for (int j = i + 1; j < cs.Count; j++)
                {
                    Collider a = cs[i], b = cs[j];
                    Rigidbody ra = owners[a], rb = owners[b];
                    if (a.gameObject == b.gameObject || (ra != null && ra == rb) || !Overlap(boxes[i], boxes[j]))
                        continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic)))
                        continue;
                    var key = touching.ContainsKey((b, a)) ? (b, a) : (a, b);
                    bool fresh = !touching.ContainsKey(key);
                    now[key] = trigger;
                    if (trigger)
                    {
                        if (fresh)
                            Tell(key.Item1, key.Item2, "OnTriggerEnter");
                        Tell(key.Item1, key.Item2, "OnTriggerStay");
                    }
                    else if (fresh)
                    {
                        Collide(a, ra, b, rb, boxes[i], boxes[j]);
                        Collide(b, rb, a, ra, boxes[j], boxes[i]);
                    }
                }
            foreach (var pair in touching)
                if (pair.Value && !now.ContainsKey(pair.Key) && pair.Key.Item1 != null && pair.Key.Item2 != null)
                    Tell(pair.Key.Item1, pair.Key.Item2, "OnTriggerExit");
            touching.Clear();
            foreach (var pair in now)
                touching[pair.Key] = pair.Value;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
        }

        static void Tell(Collider a, Collider b, string message)
        {
            Send(a, message, b);
            Send(b, message, a);
        }

        // A message to a collider's object, and to its body's object when that is another one.
        static void Send(Collider to, string message, object arg)
        {
            if (to == null)
                return;
            Rigidbody rb = to.attachedRigidbody;
            to.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (rb != null && rb.gameObject != to.gameObject)
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // Tells `self` that it was hit by `other`.
        static void Collide(Collider self, Rigidbody selfBody, Collider other, Rigidbody otherBody, Bounds mine, Bounds theirs)
        {
            Vector3 lo = Vector3.Max(mine.min, theirs.min), hi = Vector3.Min(mine.max, theirs.max);
            Vector3 overlap = hi - lo, gap = mine.center - theirs.center;
            Vector3 normal;
            if (overlap.x <= overlap.y && overlap.x <= overlap.z)
                normal = new Vector3(gap.x >= 0 ? 1 : -1, 0, 0);
            else if (overlap.y <= overlap.z)
                normal = new Vector3(0, gap.y >= 0 ? 1 : -1, 0);
            else
                normal = new Vector3(0, 0, gap.z >= 0 ? 1 : -1);
            Vector3 rel = Velocity(selfBody) - Velocity(otherBody);
            float ms = Moving(selfBody) ? selfBody.Mass : float.PositiveInfinity;
            float mo = Moving(otherBody) ? otherBody.Mass : float.PositiveInfinity;
            float reduced = float.IsPositiveInfinity(ms) ? mo : float.IsPositiveInfinity(mo) ? ms : ms * mo / (ms + mo);
            Vector3 impulse = normal * (reduced * Mathf.Abs(Vector3.Dot(rel, normal)));
            var col = new Collision
            {
                collider = other,
                gameObject = otherBody != null ? otherBody.gameObject : other.gameObject,
                transform = otherBody != null ? otherBody.transform : other.transform,
                contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = normal } },
                relativeVelocity = rel,
                impulse = impulse,
                impactForceSum = impulse / (float.IsPositiveInfinity(ms) ? mo : ms)
            };
            Send(self, "OnCollisionEnter", col);
        }

        static bool Moving(Rigidbody rb) => rb != null && !rb.isKinematic;
        static Vector3 Velocity(Rigidbody rb) => rb != null ? rb.velocity : Vector3.zero;

        internal static void AfterFrame()
        {
            AI.NavMeshAgent.MoveAll(Time.deltaTime);
            Animator.Advance(Time.deltaTime);
            Renderer.UpdateVisibility();
        }

        /// <summary>World box around a local box of a transform (its eight corners).</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + Vector3.Scale(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f), size);
                Vector3 p = t.TransformPoint(corner);
                lo = Vector3.Min(lo, p);
                hi = Vector3.Max(hi, p);
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>Slab test of a unit ray against a box: entry distance, or -1 (also when the origin is inside).</summary>
        internal static float RayBox(Bounds b, Vector3 o, Vector3 d, out Vector3 normal)
        {
            normal = Vector3.zero;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
            foreach (Vector3 axis in axes)
            {
                float oa = Vector3.Dot(o, axis), da = Vector3.Dot(d, axis), la = Vector3.Dot(b.min, axis), ha = Vector3.Dot(b.max, axis);
                if (Mathf.Abs(da) < 1e-9f)
                {
                    if (oa < la || oa > ha)
                        return -1;
                    continue;
                }
                float t1 = Mathf.Min((la - oa) / da, (ha - oa) / da), t2 = Mathf.Max((la - oa) / da, (ha - oa) / da);
                if (t1 > enter)
                {
                    enter = t1;
                    normal = da > 0 ? -axis : axis;
                }
                exit = Mathf.Min(exit, t2);
            }
            return enter >= 0 && enter <= exit ? enter : -1;
        }
    }
}
