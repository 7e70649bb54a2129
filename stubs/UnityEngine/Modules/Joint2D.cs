// Stand-in for the Unity engine's 2D joints (plain: keep their settings; no physics world solves them).
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponent<Rigidbody2D>(); }
        }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        public JointAngleLimits2D limits;
        public bool useLimits;

        // No body ever turns, so the joint stays at its reference angle.
        public float referenceAngle
        {
            get { return 0f; }
        }

        public float jointAngle
        {
            get { return 0f; }
        }
    }

    public struct JointAngleLimits2D
    {
        public float min { get; set; }
        public float max { get; set; }
    }
}
