// Stand-in for Unity's physics (UnityEngine): colliders as boxes, CharacterController, Rigidbody, raycasts, triggers, layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Approximates Unity physics with axis-aligned bounding boxes. Colliders report world-space
    /// boxes. Simulate moves rigidbodies and drops them onto the tops of static boxes.
    /// CharacterController.Move slides a box against solid boxes. Raycasts test boxes. Each trigger
    /// pair found by Simulate gets OnTriggerEnter when its overlap begins.
    /// </summary>
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Below = 4
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 point;

        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct LayerMask
    {
        private static readonly string[] _Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Floor", "Player", "Creature", "Ragdoll" };

        public static int NameToLayer(string layerName)
        {
            int index = Array.IndexOf(_Names, layerName);
            return string.IsNullOrEmpty(layerName) ? -1 : index;
        }
    }

    public class Collider : Component
    {
        private bool _Enabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t._Parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }

        internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }

        internal static float MaxScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get { return BoxBounds(transform, center, size); }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                float r = radius * MaxScale(transform);
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        private Vector3 _Velocity;
        private CollisionFlags _Flags;

        public Vector3 velocity
        {
            get { return _Velocity; }
        }

        public override Bounds bounds
        {
            get { return BoundsAt(transform.position); }
        }

        private Bounds BoundsAt(Vector3 position)
        {
            float s = MaxScale(transform);
            Vector3 c = position + transform.rotation * Vector3.Scale(transform.lossyScale, center);
            return new Bounds(c, new Vector3(radius * 2f * s, Mathf.Max(height, radius * 2f) * s, radius * 2f * s));
        }

        /// <summary>
        /// Treats the controller and obstacles as boxes rather than Unity's capsule. Blocked
        /// horizontal motion falls back to its x part alone, then its z part alone, and the box
        /// then snaps onto a top within stepOffset. CollisionFlags.Above is never set, and a rising
        /// controller passes through ceilings that Unity would block.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            var hits = new List<Collider>();
            var solids = Physics.Solids(this);
            _Flags = CollisionFlags.None;
            float step = stepOffset * MaxScale(transform);
            Vector3 pos = start;
            Vector3 flat = new Vector3(motion.x, 0f, motion.z);
            foreach (Vector3 attempt in new[] { flat, new Vector3(motion.x, 0f, 0f), new Vector3(0f, 0f, motion.z) })
            {
                Collider blocker = flat == Vector3.zero ? null : Blocker(solids, start, start + attempt, step);
                if (blocker == null)
                {
                    pos = start + attempt;
                    break;
                }
                _Flags |= CollisionFlags.Sides;
                if (!hits.Contains(blocker))
                {
                    hits.Add(blocker);
                }
            }
            float bottom = BoundsAt(start).min.y;
            pos.y += motion.y;
            Bounds moved = BoundsAt(pos);
            Collider ground = null;
            float groundTop = float.NegativeInfinity;
            foreach (Collider c in solids)
            {
                Bounds b = c.bounds;
                if (OverlapsFlat(moved, b) && b.max.y <= bottom + step + 0.001f && b.max.y > groundTop)
                {
                    ground = c;
                    groundTop = b.max.y;
                }
            }
            if (ground != null && motion.y <= 0f && moved.min.y <= groundTop + 0.001f)
            {
                pos.y += groundTop - moved.min.y;
                _Flags |= CollisionFlags.Below;
                hits.Add(ground);
            }
            transform.position = pos;
            _Velocity = Time.deltaTime > 0f ? (pos - start) / Time.deltaTime : Vector3.zero;
            foreach (Collider c in hits)
            {
                Vector3 point = c.ClosestPointOnBounds(pos);
                var hit = new ControllerColliderHit { collider = c, point = point };
                Engine.SendToBehaviours(gameObject, "OnControllerColliderHit", hit);
            }
            return _Flags;
        }

        private Collider Blocker(List<Collider> solids, Vector3 from, Vector3 to, float step)
        {
            Bounds before = BoundsAt(from);
            Bounds after = BoundsAt(to);
            foreach (Collider c in solids)
            {
                Bounds b = c.bounds;
                if (after.Intersects(b) && b.max.y > after.min.y + step && !before.Intersects(b))
                {
                    return c;
                }
            }
            return null;
        }

        private static bool OverlapsFlat(Bounds a, Bounds b)
        {
            return a.min.x < b.max.x && a.max.x > b.min.x && a.min.z < b.max.z && a.max.z > b.min.z;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;

        /// <summary>
        /// Changes velocity at once, scaling Force and Acceleration by Time.deltaTime; Unity
        /// accumulates forces for the next physics step over the fixed timestep. This stub has no
        /// VelocityChange mode.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force / mass * Time.deltaTime;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.deltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 pos = transform.position;
            float distance = Vector3.Distance(pos, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = (pos - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForce(dir * explosionForce * scale, mode);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        private static readonly bool[,] _Ignored = new bool[32, 32];
        private static HashSet<(Collider, Collider)> _Touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            _Ignored[layer1, layer2] = ignore;
            _Ignored[layer2, layer1] = ignore;
        }

        internal static List<Collider> Colliders()
        {
            var all = new List<Collider>();
            foreach (GameObject go in Engine._Objects)
            {
                if (!go._Destroyed && go.activeInHierarchy)
                {
                    foreach (Component c in go._Components)
                    {
                        if (c is Collider col && col.enabled && !col._Destroyed)
                        {
                            all.Add(col);
                        }
                    }
                }
            }
            return all;
        }

        internal static List<Collider> Solids(Collider self)
        {
            return Colliders().FindAll(c => !c.isTrigger && !c.transform.IsChildOf(self.transform) && !_Ignored[c.gameObject.layer, self.gameObject.layer]);
        }

        /// <summary>
        /// Tests only the collider's bounding box, so a sphere or rotated box is hit at its box,
        /// where Unity tests the real shape.
        /// </summary>
        internal static bool HitCollider(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Bounds b = c.bounds;
            float distance;
            if (b.Contains(ray.origin) || !b.IntersectRay(ray, out distance) || distance > maxDistance)
            {
                return false;
            }
            hit.point = ray.GetPoint(distance);
            hit.distance = distance;
            hit.collider = c;
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, distance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                RaycastHit hit;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && HitCollider(c, ray, distance, out hit))
                {
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var start = new Bounds(point1, Vector3.zero);
            start.Encapsulate(point2);
            start.Expand(radius * 2f);
            var ray = new Ray(start.center, direction);
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                Bounds b = c.bounds;
                float d = 0f;
                if (!start.Intersects(b))
                {
                    var grown = new Bounds(b.center, b.size + start.size);
                    if (!grown.IntersectRay(ray, out d) || d > distance || d < 0f)
                    {
                        continue;
                    }
                }
                Vector3 point = c.ClosestPointOnBounds(ray.GetPoint(d));
                hits.Add(new RaycastHit { point = point, distance = d, collider = c });
            }
            return hits.ToArray();
        }

        /// <summary>
        /// Rigidbodies never collide with one another or push anything; they only land on the tops
        /// of solids without a rigidbody. Of the contact messages only OnTriggerEnter is sent.
        /// Unity also sends OnTriggerStay, OnTriggerExit and the OnCollision messages.
        /// </summary>
        internal static void Simulate(float dt)
        {
            var bodies = new List<KeyValuePair<Rigidbody, Vector3>>();
            foreach (GameObject go in Engine._Objects)
            {
                Rigidbody body = go.GetComponent<Rigidbody>();
                if (body != null && !body.isKinematic && go.activeInHierarchy)
                {
                    if (body.useGravity)
                    {
                        body.velocity += gravity * dt;
                    }
                    body.velocity *= 1f / (1f + body.drag * dt);
                    bodies.Add(new KeyValuePair<Rigidbody, Vector3>(body, go.transform.position + body.velocity * dt));
                }
            }
            bodies.Sort((a, b) => Depth(a.Key.transform).CompareTo(Depth(b.Key.transform)));
            foreach (var pair in bodies)
            {
                pair.Key.transform.position = pair.Value;
                Land(pair.Key);
            }
            var touching = new HashSet<(Collider, Collider)>();
            List<Collider> all = Colliders();
            Bounds[] bounds = all.ConvertAll(c => c.bounds).ToArray();
            bool[] moves = all.ConvertAll(Moves).ToArray();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if ((a.isTrigger || b.isTrigger) && (moves[i] || moves[j]) && !ReferenceEquals(a.gameObject, b.gameObject)
                        && !_Ignored[a.gameObject.layer, b.gameObject.layer] && bounds[i].Intersects(bounds[j]))
                    {
                        touching.Add((a, b));
                    }
                }
            }
            HashSet<(Collider, Collider)> before = _Touching;
            _Touching = touching;
            foreach (var pair in touching)
            {
                if (!before.Contains(pair))
                {
                    if (pair.Item1 != null && pair.Item2 != null)
                    {
                        Engine.SendToBehaviours(pair.Item1.gameObject, "OnTriggerEnter", pair.Item2);
                    }
                    if (pair.Item1 != null && pair.Item2 != null)
                    {
                        Engine.SendToBehaviours(pair.Item2.gameObject, "OnTriggerEnter", pair.Item1);
                    }
                }
            }
        }

        private static bool Moves(Collider c)
        {
            return c is CharacterController || c.attachedRigidbody != null;
        }

        private static int Depth(Transform t)
        {
            return t._Parent == null ? 0 : 1 + Depth(t._Parent);
        }

        private static void Land(Rigidbody body)
        {
            Collider own = body.GetComponent<Collider>();
            if (own == null || own.isTrigger || body.velocity.y > 0f)
            {
                return;
            }
            Bounds b = own.bounds;
            float previousBottom = b.min.y - body.velocity.y * Time.deltaTime;
            foreach (Collider c in Solids(own))
            {
                Bounds g = c.bounds;
                if (c.attachedRigidbody == null && g.max.y <= previousBottom + 0.001f && g.max.y > b.min.y
                    && b.min.x < g.max.x && b.max.x > g.min.x && b.min.z < g.max.z && b.max.z > g.min.z)
                {
                    body.transform.position += new Vector3(0f, g.max.y - b.min.y, 0f);
                    // A fixed halving of horizontal speed stands in for Unity's friction and
                    // bounce from physic materials.
                    body.velocity = new Vector3(body.velocity.x * 0.5f, 0f, body.velocity.z * 0.5f);
                    return;
                }
            }
        }
    }
}
