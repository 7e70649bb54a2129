// Stand-in for the Unity engine's 2D physics queries: the geometry behind them. There is no simulation; a
// query tests the colliders that exist right now. Every shape is taken as convex pieces (a circle as a
// 24-sided polygon around it, a polygon collider as its convex hull), and a shape cast is a ray cast
// against the Minkowski difference of a piece and the cast shape.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal struct ShapeHit
    {
        internal Collider2D collider;
        internal float distance;
        internal Vector2 normal;
        internal Vector2 point;
    }

    internal static class PhysicsShapes
    {
        private const int CircleSides = 24;
        private const float Epsilon = 1e-5f;

        // The enabled colliders on active objects that a query with this filter may find.
        internal static List<Collider2D> Candidates(int layerMask, bool useLayerMask, bool withTriggers, Rigidbody2D exceptBody, Collider2D exceptCollider)
        {
            List<Collider2D> result = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.isActiveAndEnabled || c == exceptCollider)
                {
                    continue;
                }
                if (useLayerMask && (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (c.isTrigger && !withTriggers)
                {
                    continue;
                }
                if (exceptBody != null && c.attachedRigidbody == exceptBody)
                {
                    continue;
                }
                result.Add(c);
            }
            return result;
        }

        internal static Vector2[] Circle(Vector2 center, float radius)
        {
            // Corners sit on a slightly larger circle so that the flat sides (one faces straight down)
            // lie at the radius.
            Vector2[] points = new Vector2[CircleSides];
            float step = 2f * Mathf.PI / CircleSides;
            // With 24 sides the step is 15 degrees, so corner = radius / cos(7.5°), about 1.0086 ×
            // radius; a radius of 1 puts the corners at about 1.0086. The engine's circle is
            // exact, so a query here can reach up to about 0.9% of the radius beyond it near a
            // corner.
            float corner = radius / Mathf.Cos(step / 2f);
            for (int i = 0; i < CircleSides; i++)
            {
                float angle = -Mathf.PI / 2f + step / 2f + i * step;
                points[i] = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * corner;
            }
            return points;
        }

        internal static Vector2[] Box(Vector2 center, Vector2 size, float angle)
        {
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
            Vector2 h = size * 0.5f;
            return new Vector2[]
            {
                center + (Vector2)(rotation * new Vector3(-h.x, -h.y, 0f)),
                center + (Vector2)(rotation * new Vector3(h.x, -h.y, 0f)),
                center + (Vector2)(rotation * new Vector3(h.x, h.y, 0f)),
                center + (Vector2)(rotation * new Vector3(-h.x, h.y, 0f))
            };
        }

        internal static Vector2[] Capsule(Vector2 center, Vector2 size, CapsuleDirection2D direction, float angle)
        {
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
            bool vertical = direction == CapsuleDirection2D.Vertical;
            float radius = (vertical ? size.x : size.y) * 0.5f;
            float half = Mathf.Max(0f, (vertical ? size.y : size.x) * 0.5f - radius);
            Vector2 axis = (Vector2)(rotation * (vertical ? new Vector3(0f, half, 0f) : new Vector3(half, 0f, 0f)));
            // The engine's capsule is exact, but here it is the hull of two 24-sided circles and
            // has the same facets. For example, vertical size (1, 3) gives radius 0.5 and circle
            // centres 1 above and below the middle; if the length is no greater than the width,
            // both circles coincide.
            List<Vector2> points = new List<Vector2>(Circle(center + axis, radius));
            points.AddRange(Circle(center - axis, radius));
            return Hull(points);
        }

        // The counter-clockwise convex hull (monotone chain).
        internal static Vector2[] Hull(List<Vector2> points)
        {
            points.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            List<Vector2> hull = new List<Vector2>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                for (int k = 0; k < points.Count; k++)
                {
                    Vector2 p = points[pass == 0 ? k : points.Count - 1 - k];
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= Epsilon * Epsilon)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            if (hull.Count == 0 && points.Count > 0)
            {
                hull.Add(points[0]);
            }
            return hull.ToArray();
        }

        private static float Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }

        // B minus A: A moved by t touches B where t lies on its boundary.
        private static Vector2[] Difference(Vector2[] b, Vector2[] a)
        {
            List<Vector2> points = new List<Vector2>(a.Length * b.Length);
            foreach (Vector2 pb in b)
            {
                foreach (Vector2 pa in a)
                {
                    points.Add(pb - pa);
                }
            }
            Vector2[] hull = Hull(points);
            if (hull.Length == 2)
            {
                // A flat difference (a segment) gets a hair of thickness so that it has sides.
                Vector2 d = (hull[1] - hull[0]).normalized;
                Vector2 n = new Vector2(-d.y, d.x) * Epsilon;
                return new Vector2[] { hull[0] - n, hull[1] - n, hull[1] + n, hull[0] + n };
            }
            return hull;
        }

        // Casts shape along direction (normalized) up to distance against one piece. An overlap at the start
        // is a hit at distance 0 with the normal of the nearest side.
        private static bool CastPiece(Vector2[] shape, Vector2[] piece, Vector2 direction, float distance, out float hitDistance, out Vector2 normal)
        {
            hitDistance = 0f;
            normal = Vector2.zero;
            Vector2[] m = Difference(piece, shape);
            if (m.Length < 3)
            {
                return false;
            }
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            Vector2 enterNormal = Vector2.zero;
            float leastDepth = float.PositiveInfinity;
            Vector2 leastNormal = Vector2.zero;
            for (int i = 0; i < m.Length; i++)
            {
                Vector2 edge = m[(i + 1) % m.Length] - m[i];
                Vector2 n = new Vector2(edge.y, -edge.x).normalized;
                float depth = Vector2.Dot(n, m[i]);
                if (depth < leastDepth)
                {
                    leastDepth = depth;
                    leastNormal = n;
                }
                float denom = Vector2.Dot(n, direction);
                if (Mathf.Abs(denom) < Epsilon)
                {
                    if (depth < -Epsilon)
                    {
                        return false;
                    }
                    continue;
                }
                float t = depth / denom;
                if (denom < 0f)
                {
                    if (t > enter)
                    {
                        enter = t;
                        enterNormal = n;
                    }
                }
                else if (t < exit)
                {
                    exit = t;
                }
            }
            // Well inside: an overlap. On the boundary, only a move into the piece hits it.
            if (leastDepth > Epsilon)
            {
                hitDistance = 0f;
                normal = leastNormal;
                return true;
            }
            if (float.IsNegativeInfinity(enter) || enter > exit + Epsilon || enter < -1e-3f || enter > distance)
            {
                return false;
            }
            hitDistance = Mathf.Max(0f, enter);
            normal = enterNormal;
            return true;
        }

        private static Vector2 Support(Vector2[] shape, Vector2 offset, Vector2 towards)
        {
            float best = float.NegativeInfinity;
            foreach (Vector2 p in shape)
            {
                best = Mathf.Max(best, Vector2.Dot(p, towards));
            }
            Vector2 sum = Vector2.zero;
            int count = 0;
            foreach (Vector2 p in shape)
            {
                if (Vector2.Dot(p, towards) >= best - 1e-3f)
                {
                    sum += p;
                    count++;
                }
            }
            return sum / count + offset;
        }

        // The hits of shape moved along direction, nearest first, one per collider.
        internal static List<ShapeHit> Cast(List<Vector2[]> shape, Vector2 direction, float distance, List<Collider2D> candidates)
        {
            List<ShapeHit> hits = new List<ShapeHit>();
            direction = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            // Unlike the engine, which casts unbounded for an infinite distance, this stub caps
            // every cast at 1e6 units, so nothing farther than that is found.
            if (float.IsInfinity(distance) || distance > 1e6f)
            {
                distance = 1e6f;
            }
            foreach (Collider2D c in candidates)
            {
                bool found = false;
                ShapeHit best = new ShapeHit();
                foreach (Vector2[] piece in c.WorldPieces())
                {
                    foreach (Vector2[] part in shape)
                    {
                        float t;
                        Vector2 n;
                        if (CastPiece(part, piece, direction, distance, out t, out n) && (!found || t < best.distance))
                        {
                            found = true;
                            best.collider = c;
                            best.distance = t;
                            best.normal = n;
                            best.point = Support(part, direction * t, -n);
                        }
                    }
                }
                if (found)
                {
                    hits.Add(best);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        internal static bool Overlaps(List<Vector2[]> shape, Collider2D c)
        {
            foreach (Vector2[] piece in c.WorldPieces())
            {
                foreach (Vector2[] part in shape)
                {
                    float t;
                    Vector2 n;
                    if (CastPiece(part, piece, Vector2.zero, 0f, out t, out n) || Contains(part, piece))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Shapes that only touch, or a point on a piece's side, count as overlapping.
        private static bool Contains(Vector2[] part, Vector2[] piece)
        {
            Vector2[] m = Difference(piece, part);
            for (int i = 0; i < m.Length; i++)
            {
                Vector2 edge = m[(i + 1) % m.Length] - m[i];
                Vector2 n = new Vector2(edge.y, -edge.x).normalized;
                if (Vector2.Dot(n, m[i]) < -Epsilon)
                {
                    return false;
                }
            }
            return m.Length >= 3;
        }

        internal static int Fill(List<ShapeHit> hits, RaycastHit2D[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = ToRaycastHit(hits[i]);
            }
            return count;
        }

        internal static RaycastHit2D ToRaycastHit(ShapeHit hit)
        {
            RaycastHit2D result = new RaycastHit2D();
            // Only collider, distance, normal and point are set here; the fraction and centroid
            // that the engine's hits carry are not filled in by this stub.
            result.m_Collider = hit.collider;
            result.m_Distance = hit.distance;
            result.m_Normal = hit.normal;
            result.m_Point = hit.point;
            return result;
        }

        // The signed distance between two shapes (negative when they overlap), with the normal pointing from
        // the point on b to the point on a.
        internal static ColliderDistance2D Distance(List<Vector2[]> a, List<Vector2[]> b)
        {
            ColliderDistance2D best = new ColliderDistance2D();
            bool found = false;
            foreach (Vector2[] pa in a)
            {
                foreach (Vector2[] pb in b)
                {
                    Vector2[] m = Difference(pb, pa);
                    if (m.Length < 3)
                    {
                        continue;
                    }
                    float signed;
                    Vector2 outward;
                    Nearest(m, out signed, out outward);
                    if (!found || signed < best.distance)
                    {
                        found = true;
                        Vector2 pointA = Support(pa, Vector2.zero, -outward);
                        best.distance = signed;
                        best.normal = signed < 0f ? -outward : outward;
                        best.pointA = pointA;
                        best.pointB = pointA - outward * signed;
                    }
                }
            }
            return best;
        }

        // The origin's signed distance to polygon m (negative inside) and the unit direction from m's nearest
        // boundary point to the origin (outside), or of the nearest side's outward normal (inside).
        private static void Nearest(Vector2[] m, out float signed, out Vector2 direction)
        {
            float leastDepth = float.PositiveInfinity;
            Vector2 leastNormal = Vector2.zero;
            bool inside = true;
            float nearest = float.PositiveInfinity;
            Vector2 nearestPoint = Vector2.zero;
            for (int i = 0; i < m.Length; i++)
            {
                Vector2 a = m[i];
                Vector2 b = m[(i + 1) % m.Length];
                Vector2 edge = b - a;
                Vector2 n = new Vector2(edge.y, -edge.x).normalized;
                float depth = Vector2.Dot(n, a);
                if (depth < 0f)
                {
                    inside = false;
                }
                if (depth < leastDepth)
                {
                    leastDepth = depth;
                    leastNormal = n;
                }
                float t = Mathf.Clamp01(Vector2.Dot(-a, edge) / edge.sqrMagnitude);
                Vector2 p = a + edge * t;
                if (p.sqrMagnitude < nearest)
                {
                    nearest = p.sqrMagnitude;
                    nearestPoint = p;
                }
            }
            if (inside)
            {
                signed = -leastDepth;
                direction = leastNormal;
                return;
            }
            signed = Mathf.Sqrt(nearest);
            direction = signed > 0f ? -nearestPoint / signed : leastNormal;
        }
    }
}
