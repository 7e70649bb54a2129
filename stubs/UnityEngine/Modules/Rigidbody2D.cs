// Stand-in for the Unity engine's Rigidbody2D (plain: keeps its settings and velocity; no simulation moves
// it, and its casts test the colliders that exist right now).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum RigidbodyInterpolation2D
    {
        Interpolate = 1
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep = 0
    }

    public enum CollisionDetectionMode2D
    {
        Continuous = 1
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public struct ColliderDistance2D
    {
        public Vector2 pointA { get; set; }
        public Vector2 pointB { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public RigidbodyType2D bodyType;
        public RigidbodySleepMode2D sleepMode;
        public RigidbodyInterpolation2D interpolation;
        public CollisionDetectionMode2D collisionDetectionMode;
        public bool useFullKinematicContacts;
        public Vector2 centerOfMass;

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position)
        {
            // The engine moves the body during the next physics step and, with interpolation,
            // smoothly. Here the transform moves at once, and velocity is neither used nor
            // changed.
            this.position = position;
        }

        // No physics step ever runs, so forces and torques move nothing.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
        }

        private List<Vector2[]> Shape()
        {
            List<Vector2[]> shape = new List<Vector2[]>();
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                if (c.isActiveAndEnabled && c.attachedRigidbody == this)
                {
                    shape.AddRange(c.WorldPieces());
                }
            }
            return shape;
        }

        // Without a filter, every layer the body's layer collides with, triggers included.
        private List<Collider2D> Candidates()
        {
            return PhysicsShapes.Candidates(Physics2D.GetLayerCollisionMask(gameObject.layer), true, true, this, null);
        }

        private List<Collider2D> Candidates(ContactFilter2D contactFilter)
        {
            return PhysicsShapes.Candidates(contactFilter.layerMask, contactFilter.useLayerMask, contactFilter.useTriggers, this, null);
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results)
        {
            return Cast(direction, results, float.PositiveInfinity);
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance)
        {
            return PhysicsShapes.Fill(PhysicsShapes.Cast(Shape(), direction, distance, Candidates()), results);
        }

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            return PhysicsShapes.Fill(PhysicsShapes.Cast(Shape(), direction, distance, Candidates(contactFilter)), results);
        }

        public ColliderDistance2D Distance(Collider2D collider)
        {
            return PhysicsShapes.Distance(Shape(), collider.WorldPieces());
        }

        // No simulation keeps contacts, so the colliders touching the body now are its contacts.
        public int GetContacts(Collider2D[] colliders)
        {
            int count = 0;
            List<Vector2[]> shape = Shape();
            foreach (Collider2D c in Candidates())
            {
                if (count < colliders.Length && PhysicsShapes.Overlaps(shape, c))
                {
                    colliders[count++] = c;
                }
            }
            return count;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            List<Vector2[]> shape = Shape();
            foreach (Collider2D c in Candidates(contactFilter))
            {
                if (PhysicsShapes.Overlaps(shape, c))
                {
                    results.Add(c);
                }
            }
            return results.Count;
        }
    }
}
