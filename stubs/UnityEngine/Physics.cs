// Stand-in for the Unity engine (UnityEngine.PhysicsModule): colliders with simple shapes
// (sphere, box), rigidbodies moved by their velocity each step, and ray and
// overlap queries against the enabled colliders in the loaded scenes. Triggers are not detected:
// a test or host calls OnTriggerEnter/OnTriggerStay itself, as the engine would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Collider : Component
    {
        bool enabledValue = true;
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        /// <summary>Distance along the ray to the shape's surface, or -1 for a miss.</summary>
        internal virtual float RayDistance(Ray ray, float radius) => RayBox(ray, new Bounds(bounds.center, bounds.size + Vector3.one * radius * 2f));

        internal static float RayBox(Ray ray, Bounds b)
        {
            // tmin starts at 0, so a ray whose origin is inside the box hits at distance 0.
            // Unity's raycasts do not detect a collider that contains the ray's origin.
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], mn = b.min[i], mx = b.max[i];
                if (Mathf.Abs(d) < 1e-8f) { if (o < mn || o > mx) return -1f; continue; }
                float t1 = (mn - o) / d, t2 = (mx - o) / d;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return -1f;
            }
            return tmin;
        }
        internal static float RaySphere(Ray ray, Vector3 center, float r)
        {
            Vector3 oc = ray.origin - center;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
            // An origin inside the sphere likewise returns distance 0, where Unity would report no
            // hit for this collider.
            if (c <= 0f) return 0f;
            float disc = b * b - c;
            if (disc < 0f) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            return t >= 0f ? t : -1f;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * WorldRadius * 2f);
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = transform.TransformPoint(center), d = p - c;
            return d.magnitude <= WorldRadius ? p : c + d.normalized * WorldRadius;
        }
        internal override float RayDistance(Ray ray, float r) => RaySphere(ray, transform.TransformPoint(center), WorldRadius + r);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// The box is axis-aligned because the transform's rotation is ignored. Unity tests against
        /// the rotated box.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Only the mesh's bounding box, scaled but not rotated, is tested. Unity tests a
        /// MeshCollider against the mesh's triangles.
        /// </summary>
        public override Bounds bounds => sharedMesh != null ? new Bounds(transform.TransformPoint(sharedMesh.bounds.center), Vector3.Scale(sharedMesh.bounds.size, transform.lossyScale)) : new Bounds(transform.position, transform.lossyScale);
    }

    /// <summary>
    /// This collider keeps the base zero-size bounds at the object's position, so rays and overlaps
    /// only meet it at that point. Unity collides against the terrain's surface.
    /// </summary>
    public class TerrainCollider : Collider { }

    public class PhysicMaterial : Object { }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            foreach (GameObject go in SceneManager.AllSceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !(col.isTrigger && q == QueryTriggerInteraction.Ignore)) yield return col;
                }
            }
        }

        static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, q))
            {
                float d = c.RayDistance(ray, radius);
                if (d < 0f || d > maxDistance) continue;
                Vector3 p = ray.GetPoint(d);
                Vector3 normal = (p - c.bounds.center).normalized;
                if (c is BoxCollider || c is MeshCollider || c is TerrainCollider) normal = BoxNormal(c.bounds, p);
                hits.Add(new RaycastHit { point = p, distance = d, collider = c, normal = normal });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static Vector3 BoxNormal(Bounds b, Vector3 p)
        {
            Vector3 best = Vector3.up; float bestD = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float dMin = Mathf.Abs(p[i] - b.min[i]), dMax = Mathf.Abs(p[i] - b.max[i]);
                Vector3 n = Vector3.zero;
                if (dMin < bestD) { bestD = dMin; n[i] = -1f; best = n; }
                n = Vector3.zero;
                if (dMax < bestD) { bestD = dMax; n[i] = 1f; best = n; }
            }
            return best;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray, out _, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(ray, 0f, maxDistance, layerMask, q);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Linecast(start, end, out _, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        /// <summary>
        /// orientation is ignored, and the query box is tested against each collider's axis-aligned
        /// bounds. Unity rotates the query box and tests the collider's actual shape.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return Colliders(layerMask, q).Where(c => box.Intersects(c.bounds)).ToArray();
        }

        /// <summary>One physics step: non-kinematic rigidbodies move by their velocity (no gravity:
        /// there is no ground to stop them).</summary>
        internal static void SimulateStep()
        {
            foreach (GameObject go in SceneManager.AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                Rigidbody rb = go.GetComponent<Rigidbody>();
                if (rb == null || rb.isKinematic) continue;
                go.transform.position += rb.velocity * Time.fixedDeltaTime;
            }
        }
    }
}
