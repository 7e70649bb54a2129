// Stand-in for the Unity engine's Physics2D (plain: no simulation; rays and collider casts meet the colliders placed
// in the scene, each taken as its bounds; other queries find nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);

        public static Vector2 gravity = DefaultGravity;

        // EngineLoop.Reset (for tests) brings back the default gravity.
        static Physics2D()
        {
            EngineLoop.ResetDone += () => gravity = DefaultGravity;
        }

        // No project settings are loaded, so every layer collides with every layer (the engine's default).
        public static int GetLayerCollisionMask(int layer)
        {
            if (layer < 0 || layer > 31)
            {
                throw new System.ArgumentOutOfRangeException("layer", "Layer numbers must be in the range 0 to 31.");
            }
            return -1;
        }

        // Rays hit triggers too and a ray starting inside a collider hits it at distance 0 (the engine's defaults).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Sweep(new Bounds(origin, Vector3.zero), direction, distance, layerMask, true, null);
        }

        // Moves the box along the direction and returns the colliders it meets, nearest first; colliders of the
        // casting collider's body are skipped.
        internal static RaycastHit2D[] Sweep(Bounds box, Vector2 direction, float distance, int layerMask, bool useTriggers, Collider2D self)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            direction = direction.normalized;
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.enabled || (collider.isTrigger && !useTriggers) || (layerMask & (1 << collider.gameObject.layer)) == 0
                    || (self != null && (collider == self || (self.attachedRigidbody != null && collider.attachedRigidbody == self.attachedRigidbody))))
                {
                    continue;
                }
                Bounds other = collider.bounds;
                float[] dir = { direction.x, direction.y };
                float[] start = { box.center.x, box.center.y };
                float[] min = { other.min.x - box.extents.x, other.min.y - box.extents.y };
                float[] max = { other.max.x + box.extents.x, other.max.y + box.extents.y };
                float enter = 0f;
                float exit = distance;
                Vector2 normal = -direction;
                bool missed = false;
                for (int axis = 0; axis < 2 && !missed; axis++)
                {
                    if (Mathf.Abs(dir[axis]) < 1e-6f)
                    {
                        missed = start[axis] <= min[axis] || start[axis] >= max[axis];
                        continue;
                    }
                    float near = ((dir[axis] > 0f ? min[axis] : max[axis]) - start[axis]) / dir[axis];
                    float far = ((dir[axis] > 0f ? max[axis] : min[axis]) - start[axis]) / dir[axis];
                    if (near > enter)
                    {
                        enter = near;
                        normal = axis == 0 ? new Vector2(-Mathf.Sign(dir[0]), 0f) : new Vector2(0f, -Mathf.Sign(dir[1]));
                    }
                    exit = Mathf.Min(exit, far);
                    missed = enter > exit;
                }
                if (missed)
                {
                    continue;
                }
                RaycastHit2D hit = new RaycastHit2D();
                hit.m_Collider = collider;
                hit.m_Distance = enter;
                hit.m_Normal = normal;
                Vector2 centre = (Vector2)box.center + direction * enter;
                hit.m_Point = new Vector2(Mathf.Clamp(centre.x - normal.x * box.extents.x, other.min.x, other.max.x), Mathf.Clamp(centre.y - normal.y * box.extents.y, other.min.y, other.max.y));
                hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            int count = Mathf.Min(hits.Length, results.Length);
            System.Array.Copy(hits, results, count);
            return count;
        }

        public static RaycastHit2D CapsuleCast(Vector2 origin, Vector2 size, CapsuleDirection2D capsuleDirection, float angle, Vector2 direction, float distance, int layerMask)
        {
            return new RaycastHit2D();
        }

        public static int CapsuleCast(Vector2 origin, Vector2 size, CapsuleDirection2D capsuleDirection, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results)
        {
            return 0;
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return 0;
        }

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return 0;
        }

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            return 0;
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            return 0;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return null;
        }
    }

    public enum CapsuleDirection2D
    {
        Vertical = 0,
        Horizontal = 1
    }

    public struct RaycastHit2D
    {
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal float m_Distance;
        internal Collider2D m_Collider;

        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider2D collider { get { return m_Collider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
        }
    }

    public struct ContactPoint2D
    {
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal float m_Separation;

        public Vector2 point { get { return m_Point; } }
        public Vector2 normal { get { return m_Normal; } }
        public float separation { get { return m_Separation; } }
    }

    public class Collision2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_RelativeVelocity;
        internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];

        public Collider2D collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Vector2 relativeVelocity { get { return m_RelativeVelocity; } }
        public ContactPoint2D[] contacts { get { return m_Contacts; } }

        public ContactPoint2D GetContact(int index)
        {
            return m_Contacts[index];
        }
    }
}
