/*
 * Drives a hinge toward a target angle like a spring. Each physics step it takes the wrapped,
 * signed error between the joint angle and the target and turns it into a torque scaled by
 * strength. It then adds a damping torque that opposes the motion. The torque goes to the
 * connected body when there is one, and otherwise to the hinge's own Rigidbody2D. If the
 * HingeJoint2D is gone, the component destroys itself. In the editor it draws the target direction
 * as a gizmo.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(HingeJoint2D))]
public class HingeSpring2D : MonoBehaviour
{
    public float strength = 1f;
    [Range(0f, 0.9f)] public float damping = 0.5f;
    public bool showGizmos = true;
    public float relativeTargetAngle;

    /// <summary>
    /// Fixed scale, applied together with damping to the opposing torque in both branches of
    /// FixedUpdate.
    /// </summary>
    private const float magicNumber = 0.145444f;
    [HideInInspector]
    public HingeJoint2D hj;

    private Vector3 globalAnchor
    {
        get { return hj.attachedRigidbody.transform.TransformPoint(hj.anchor); }
    }
    private Vector3 globalConnectedAnchor
    {
        get { return hj.connectedBody.transform.TransformPoint(hj.connectedAnchor); }
    }

    void Awake()
    {
        hj = GetComponent<HingeJoint2D>();
    }

    void FixedUpdate()
    {
        if (!hj)
        {
            Destroy(this);
            return;
        }

        if (hj.connectedBody != null)
        {
            // Example: relativeTargetAngle 30 and referenceAngle 0 give a target of 210. A
            // jointAngle of 200 then gives 200 - 210 = -10, which wrapAngle keeps as -10, so the
            // torque is -10 * strength.
            float targetRelativeToAnchor = this.relativeTargetAngle + 180 - this.hj.referenceAngle;
            float wrappedDiff = wrapAngle(this.hj.jointAngle - targetRelativeToAnchor);

            // If the body will turn farther this step than the remaining error, the spring torque
            // is dropped and only damping acts.
            if (Mathf.Abs(Velocity_Converted_To_Degrees_In_Next_Frame(this.hj.connectedBody.angularVelocity)) > Mathf.Abs(wrappedDiff))
                wrappedDiff = 0;

            var torque = wrappedDiff * strength;
            hj.connectedBody.AddTorque(torque);

            // Damping opposes the current angular velocity plus the torque just added, scaled by
            // damping, which the inspector limits to 0 through 0.9.
            var addedVel = hj.connectedBody.angularVelocity + torque;
            this.hj.connectedBody.AddTorque(-addedVel * magicNumber * damping);
        }

        else
        {
            float targetRelativeToAnchor = this.relativeTargetAngle + 180 - this.hj.referenceAngle;
            float wrappedDiff = this.wrapAngle(this.hj.jointAngle - targetRelativeToAnchor);

            if (Mathf.Abs(Velocity_Converted_To_Degrees_In_Next_Frame(this.hj.attachedRigidbody.angularVelocity)) > Mathf.Abs(wrappedDiff))
                wrappedDiff = 0;

            float torque = wrappedDiff * this.strength;
            this.hj.attachedRigidbody.AddTorque(torque);
            float addedVel = this.hj.attachedRigidbody.angularVelocity + torque;
            this.hj.attachedRigidbody.AddTorque(-addedVel * magicNumber * this.damping);
        }
    }

    /// <summary>
    /// Rigidbody2D angular velocity is in degrees per second, so this gives the degrees covered in
    /// one fixed step.
    /// </summary>
    private float Velocity_Converted_To_Degrees_In_Next_Frame(float velocity)
    {
        return velocity * Time.fixedDeltaTime;
    }

    void OnDrawGizmos()
    {
        if (showGizmos && this.hj != null && this.hj.connectedBody != null)
        {
            Gizmos.DrawWireSphere(this.globalConnectedAnchor, 0.05f);
            Gizmos.DrawLine(this.globalAnchor, this.globalAnchor + this.transform.TransformDirection(new Vector3(Mathf.Cos((relativeTargetAngle - this.hj.referenceAngle + 90) * Mathf.Deg2Rad), Mathf.Sin((relativeTargetAngle - this.hj.referenceAngle + 90) * Mathf.Deg2Rad))));
        }
        else if (showGizmos && this.hj != null && this.hj.connectedBody == null)
        {
            Gizmos.DrawWireSphere(this.hj.connectedAnchor, 0.05f);
            Gizmos.DrawLine(this.globalAnchor, this.globalAnchor + new Vector3(Mathf.Cos((relativeTargetAngle - this.hj.referenceAngle - 90) * Mathf.Deg2Rad), -Mathf.Sin((relativeTargetAngle - this.hj.referenceAngle - 90) * Mathf.Deg2Rad)));
        }
    }

    /// <summary>
    /// Wraps the given angle into the range (-180, 180]. The given angle
    /// must be in degrees.
    /// </summary>
    private float wrapAngle(float angle)
    {
        // Example: 370 becomes 10 and -190 becomes 170; exactly 360 stays 360 here and then maps
        // to 0.
        while (angle < 0.0f)
            angle += 360.0f;
        while (angle > 360.0f)
            angle -= 360.0f;

        return angle > 180 ? angle - 360 : angle;
    }
}
