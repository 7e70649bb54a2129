/*
 * Once, on Awake, when the parent's Y scale is zero or negative, negates the Z component of the
 * target's rotation quaternion.
 */
using UnityEngine;

public class ChangeRotationBasedOnParentScale : MonoBehaviour
{
    public GameObject ObjectToRotate;

    void Awake()
    {
        if (ObjectToRotate != null && transform.parent.localScale.y <= 0)
        {            
            var originalRotation = ObjectToRotate.transform.rotation;
            // For a pure Z rotation this mirrors the angle, e.g. 30° becomes -30°.
            ObjectToRotate.transform.rotation = new Quaternion(originalRotation.x, originalRotation.y, originalRotation.z * -1, originalRotation.w);
        }
    }
}
