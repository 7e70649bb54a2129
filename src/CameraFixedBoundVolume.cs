/*
 * Trigger volume that registers its Bounds with GameCamera as a fixed-bound constraint, keyed by
 * this volume, while active, and removes it afterward.
 */
using UnityEngine;

public class CameraFixedBoundVolume : CameraVolume
{
    public Bounds Bounds = new Bounds(Vector3.zero, new Vector3(5f, 5f, 0f));

    protected override void ApplyCameraEffect()
    {
        base.ApplyCameraEffect();

        GameCamera.AddFixedBoundConstraint(Bounds, this);
    }

    protected override void RemoveCameraEffect()
    {
        base.RemoveCameraEffect();

        GameCamera.RemoveFixedBoundConstraint(this);
    }
}
