// Stand-in for the Unity engine's Rigidbody2D (plain: keeps its settings and velocity, no simulation).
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
        None = 0,
        Interpolate = 1
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep = 0
    }

    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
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

        public int Cast(Vector2 direction, RaycastHit2D[] results)
        {
            return 0;
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance)
        {
            return 0;
        }

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            return 0;
        }

        // No physics world, so no other collider is ever measured against.
        public ColliderDistance2D Distance(Collider2D collider)
        {
            return new ColliderDistance2D();
        }

        public int GetContacts(Collider2D[] colliders)
        {
            return 0;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            return 0;
        }
    }
}
