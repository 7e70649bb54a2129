// Stand-in for the Unity engine's 2D colliders (plain: shapes are kept; no simulation, a cast tests the
// colliders that exist right now).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Colliders hold their shape as world-space point pieces, and PhysicsShapes tests those pieces
    /// for bounds, point overlap and casts.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        public Bounds bounds
        {
            get
            {
                List<Vector2[]> pieces = WorldPieces();
                if (pieces.Count == 0)
                {
                    return new Bounds(transform.TransformPoint(offset), Vector3.zero);
                }
                Vector2 min = pieces[0][0];
                Vector2 max = pieces[0][0];
                foreach (Vector2[] piece in pieces)
                {
                    foreach (Vector2 p in piece)
                    {
                        min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                        max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
                    }
                }
                Vector2 center = (min + max) * 0.5f;
                return new Bounds(new Vector3(center.x, center.y, transform.position.z), max - min);
            }
        }

        // The shape in world space, as convex pieces.
        internal virtual List<Vector2[]> WorldPieces()
        {
            return new List<Vector2[]>();
        }

        internal float WorldAngle()
        {
            Vector3 right = transform.right;
            return Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg;
        }

        internal Vector2 WorldScale()
        {
            Vector3 s = transform.lossyScale;
            return new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            return PhysicsShapes.Overlaps(new List<Vector2[]> { new Vector2[] { point } }, this);
        }

        // Casts this collider's shape; colliders on its own rigidbody are not found.
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            List<Collider2D> candidates = PhysicsShapes.Candidates(contactFilter.layerMask, contactFilter.useLayerMask, contactFilter.useTriggers, attachedRigidbody, this);
            return PhysicsShapes.Fill(PhysicsShapes.Cast(WorldPieces(), direction, distance, candidates), results);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override List<Vector2[]> WorldPieces()
        {
            Vector2 h = size * 0.5f;
            return new List<Vector2[]>
            {
                new Vector2[]
                {
                    transform.TransformPoint(offset + new Vector2(-h.x, -h.y)),
                    transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
                    transform.TransformPoint(offset + new Vector2(h.x, h.y)),
                    transform.TransformPoint(offset + new Vector2(-h.x, h.y))
                }
            };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override List<Vector2[]> WorldPieces()
        {
            Vector2 scale = WorldScale();
            return new List<Vector2[]> { PhysicsShapes.Circle(transform.TransformPoint(offset), radius * Mathf.Max(scale.x, scale.y)) };
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public CapsuleDirection2D direction;

        internal override List<Vector2[]> WorldPieces()
        {
            Vector2 scale = WorldScale();
            return new List<Vector2[]> { PhysicsShapes.Capsule(transform.TransformPoint(offset), new Vector2(size.x * scale.x, size.y * scale.y), direction, WorldAngle()) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        /// <summary>
        /// Unity's PolygonCollider2D accepts concave outlines and several paths. Here the single
        /// points array, if it has at least three points, becomes one piece through
        /// PhysicsShapes.Hull.
        /// </summary>
        internal override List<Vector2[]> WorldPieces()
        {
            List<Vector2> world = new List<Vector2>();
            foreach (Vector2 p in points)
            {
                world.Add(transform.TransformPoint(offset + p));
            }
            List<Vector2[]> pieces = new List<Vector2[]>();
            if (world.Count >= 3)
            {
                pieces.Add(PhysicsShapes.Hull(world));
            }
            return pieces;
        }
    }

    /// <summary>
    /// Unity's EdgeCollider2D has points and is hit by queries. This one gives no pieces, so
    /// queries never find it and its bounds have zero size at the offset.
    /// </summary>
    public class EdgeCollider2D : Collider2D
    {
    }
}
