// Stand-in for UnityEngine's physics queries (not the real engine): a ground plane at y = 0 plus axis-aligned BoxColliders; no simulation.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public partial class Collider : Component
    {
        public bool enabled = true, isTrigger;
        /// <summary>
        /// Colliders that do not override this, such as SphereCollider and CapsuleCollider here,
        /// report an empty box at the transform position. Unity gives the shape's world extent.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(center, s), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
            }
        }
    }

    public partial class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
    public partial class CapsuleCollider : Collider { public Vector3 center; public float radius = 0.5f, height = 2f; }
    public partial class MeshCollider : Collider { }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic, useGravity = true;
    }

    public static partial class Physics
    {
        /// <summary>
        /// Gravity defaults to (0, -30, 0) in this stub. Unity's default is (0, -9.81, 0).
        /// </summary>
        public static Vector3 gravity = new Vector3(0f, -30f, 0f);
        static Collider ground;

        static Collider Ground
        {
            get
            {
                if (ground) return ground;
                var g = new GameObject("Ground");
                Engine.Unregister(g);
                return ground = g.AddComponent<MeshCollider>();
            }
        }

        /// <summary>
        /// This stub ignores layerMask, so every layer is hit, and it tests only BoxColliders and
        /// the ground. Unity filters by layerMask and hits every collider shape.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            hitInfo.distance = float.PositiveInfinity;
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude == 0f) return false;
            if (d.y < -1e-6f && origin.y >= 0f && origin.y / -d.y <= maxDistance)
            {
                float t = origin.y / -d.y;
                hitInfo = new RaycastHit { point = new Vector3(origin.x + d.x * t, 0f, origin.z + d.z * t), normal = Vector3.up, distance = t, collider = Ground };
            }
            var ray = new Ray(origin, d);
            foreach (var b in Engine.FindAll<BoxCollider>())
            {
                var bb = b.bounds;
                if (!b.enabled || (b.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) || !b.gameObject.activeInHierarchy
                    || bb.Contains(origin) || !bb.IntersectRay(ray, out float t) || t > maxDistance || t >= hitInfo.distance) continue;
                Vector3 p = origin + d * t, n = Vector3.zero, rel = p - bb.center;
                float best = -1f;
                for (int i = 0; i < 3; i++)
                {
                    float e = bb.extents[i], k = e > 0 ? Mathf.Abs(rel[i]) / e : 1f;
                    if (k > best) { best = k; n = Vector3.zero; n[i] = Mathf.Sign(rel[i]); }
                }
                hitInfo = new RaycastHit { point = p, normal = n, distance = t, collider = b };
            }
            if (hitInfo.collider) return true;
            hitInfo = default;
            return false;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -5,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = -5, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -5, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Linecast(start, end, out _, layerMask, q);
    }
}
