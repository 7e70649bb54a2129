// Stand-in for the Unity engine's 2D colliders (plain: shapes are kept, no simulation; a cast sweeps the collider's
// bounds against the other colliders placed in the scene).
using System.Collections.Generic;

namespace UnityEngine
{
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
                Vector3 scale = transform.lossyScale;
                Vector2 size = LocalSize();
                Vector3 center = transform.TransformPoint(offset);
                return new Bounds(center, new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
            }
        }

        internal virtual Vector2 LocalSize()
        {
            return Vector2.zero;
        }

        // Whether the point lies in the collider's shape, taken as its bounds (rotation is not applied).
        public bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            return ContainsPoint(point);
        }

        internal virtual bool ContainsPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            RaycastHit2D[] hits = Physics2D.Sweep(bounds, direction, distance, contactFilter.layerMask, contactFilter.useTriggers, this);
            int count = Mathf.Min(hits.Length, results.Length);
            System.Array.Copy(hits, results, count);
            return count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 LocalSize()
        {
            return size;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2 LocalSize()
        {
            return new Vector2(radius * 2f, radius * 2f);
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            Bounds b = bounds;
            float worldRadius = Mathf.Max(b.extents.x, b.extents.y);
            return ((Vector2)b.center - point).sqrMagnitude <= worldRadius * worldRadius;
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public CapsuleDirection2D direction;

        internal override Vector2 LocalSize()
        {
            return size;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
    }

    public class EdgeCollider2D : Collider2D
    {
    }
}
