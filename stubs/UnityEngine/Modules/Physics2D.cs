// Stand-in for the Unity engine's Physics2D (plain: no simulation; a query finds the colliders that exist
// right now, and finds nothing where no collider is). The collision matrix comes from the game's
// ProjectSettings/Physics2DSettings.txt beside the game assembly, as the engine reads it from the project settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Each query builds a shape through PhysicsShapes, takes candidate colliders by layer mask,
    /// casts or overlaps the shape against them, and copies hits out with Fill. Gravity and the
    /// loaded collision matrix are the only stored state.
    /// </summary>
    public static class Physics2D
    {
        private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);

        public static Vector2 gravity = DefaultGravity;

        private static readonly int[] collisionMasks = LoadCollisionMatrix();

        // EngineLoop.Reset (for tests) brings back the default gravity.
        static Physics2D()
        {
            EngineLoop.ResetDone += () => gravity = DefaultGravity;
        }

        // Each line of the settings names two layers that do not collide; without the file every layer collides
        // with every layer (the engine's default).
        private static int[] LoadCollisionMatrix()
        {
            int[] masks = new int[32];
            Array.Fill(masks, -1);
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Physics2DSettings.txt");
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] pair = line.Split('|');
                if (line.StartsWith("#") || pair.Length != 2)
                {
                    continue;
                }
                int a = LayerMask.NameToLayer(pair[0].Trim());
                int b = LayerMask.NameToLayer(pair[1].Trim());
                masks[a] &= ~(1 << b);
                masks[b] &= ~(1 << a);
            }
            return masks;
        }

        public static int GetLayerCollisionMask(int layer)
        {
            if (layer < 0 || layer > 31)
            {
                throw new System.ArgumentOutOfRangeException("layer", "Layer numbers must be in the range 0 to 31.");
            }
            return collisionMasks[layer];
        }

        private static List<Collider2D> Candidates(int layerMask)
        {
            // Queries with a layer mask find triggers too, as the engine's default settings have it.
            return PhysicsShapes.Candidates(layerMask, true, true, null, null);
        }

        private static List<Vector2[]> Point(Vector2 point)
        {
            return new List<Vector2[]> { new Vector2[] { point } };
        }

        private static List<Vector2[]> CircleShape(Vector2 center, float radius)
        {
            return new List<Vector2[]> { PhysicsShapes.Circle(center, radius) };
        }

        /// <summary>
        /// Unity gives distance and layerMask default values and adds depth limits, but here every
        /// argument must be passed.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<ShapeHit> hits = PhysicsShapes.Cast(Point(origin), direction, distance, Candidates(layerMask));
            return hits.Count > 0 ? PhysicsShapes.ToRaycastHit(hits[0]) : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<ShapeHit> hits = PhysicsShapes.Cast(Point(origin), direction, distance, Candidates(layerMask));
            RaycastHit2D[] results = new RaycastHit2D[hits.Count];
            PhysicsShapes.Fill(hits, results);
            return results;
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return PhysicsShapes.Fill(PhysicsShapes.Cast(Point(origin), direction, distance, Candidates(layerMask)), results);
        }

        public static RaycastHit2D CapsuleCast(Vector2 origin, Vector2 size, CapsuleDirection2D capsuleDirection, float angle, Vector2 direction, float distance, int layerMask)
        {
            List<Vector2[]> shape = new List<Vector2[]> { PhysicsShapes.Capsule(origin, size, capsuleDirection, angle) };
            List<ShapeHit> hits = PhysicsShapes.Cast(shape, direction, distance, Candidates(layerMask));
            return hits.Count > 0 ? PhysicsShapes.ToRaycastHit(hits[0]) : new RaycastHit2D();
        }

        // With no distance the capsule is cast as far as it goes.
        public static int CapsuleCast(Vector2 origin, Vector2 size, CapsuleDirection2D capsuleDirection, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results)
        {
            List<Vector2[]> shape = new List<Vector2[]> { PhysicsShapes.Capsule(origin, size, capsuleDirection, angle) };
            List<Collider2D> candidates = PhysicsShapes.Candidates(contactFilter.layerMask, contactFilter.useLayerMask, contactFilter.useTriggers, null, null);
            return PhysicsShapes.Fill(PhysicsShapes.Cast(shape, direction, float.PositiveInfinity, candidates), results);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            return PhysicsShapes.Fill(PhysicsShapes.Cast(CircleShape(origin, radius), direction, distance, Candidates(layerMask)), results);
        }

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            List<Vector2[]> shape = new List<Vector2[]> { PhysicsShapes.Box(origin, size, angle) };
            return PhysicsShapes.Fill(PhysicsShapes.Cast(shape, direction, distance, Candidates(layerMask)), results);
        }

        /// <summary>
        /// Only the filter's layer mask and trigger setting count here, whereas Unity's
        /// ContactFilter2D can also filter by depth and normal angle.
        /// </summary>
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            List<Vector2[]> shape = CircleShape(point, radius);
            foreach (Collider2D c in PhysicsShapes.Candidates(contactFilter.layerMask, contactFilter.useLayerMask, contactFilter.useTriggers, null, null))
            {
                if (PhysicsShapes.Overlaps(shape, c))
                {
                    results.Add(c);
                }
            }
            return results.Count;
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            int count = 0;
            List<Vector2[]> shape = CircleShape(point, radius);
            foreach (Collider2D c in Candidates(layerMask))
            {
                if (count < results.Length && PhysicsShapes.Overlaps(shape, c))
                {
                    results[count++] = c;
                }
            }
            return count;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in Candidates(layerMask))
            {
                if (PhysicsShapes.Overlaps(Point(point), c))
                {
                    return c;
                }
            }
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

        public Vector2 point { get { return m_Point; } }
        public Vector2 normal { get { return m_Normal; } }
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
        /// <summary>
        /// Unity's useLayerMask is a public field. Here it is internal, so only SetLayerMask turns
        /// the mask on.
        /// </summary>
        internal bool useLayerMask;

        public bool useTriggers;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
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
        /// <summary>
        /// Unity allocates a new array each time contacts is read. This returns the same stored
        /// array, so changing its elements changes later reads and GetContact results.
        /// </summary>
        public ContactPoint2D[] contacts { get { return m_Contacts; } }

        public ContactPoint2D GetContact(int index)
        {
            return m_Contacts[index];
        }
    }
}
