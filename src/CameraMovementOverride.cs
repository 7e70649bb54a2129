/*
 * Serializable set of optional camera speed overrides; each flag independently decides whether its
 * value replaces the caller's.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraMovementOverride
{
    public bool OverrideCameraMovement;
    [HideInInspectorIfNot("OverrideCameraMovement")]
    public float MovementSpeedOverride = 1f;

    public bool OverrideCameraSmoothMovement;
    [HideInInspectorIfNot("OverrideCameraSmoothMovement")]
    public Vector2 CameraMovementSmoothSpeedOverride = new Vector2(4f, 12f);

    /// <summary>
    /// Writes through the ref arguments only where a flag is set, e.g. OverrideCameraMovement alone
    /// replaces movementSpeed and leaves cameraMovementSmoothSpeed unchanged.
    /// </summary>
    public void OverrideMovementSpeed(ref float movementSpeed, ref Vector2 cameraMovementSmoothSpeed)
    {
        if (OverrideCameraMovement)
        {
            movementSpeed = MovementSpeedOverride;
        }

        if (OverrideCameraSmoothMovement)
        {
            cameraMovementSmoothSpeed = CameraMovementSmoothSpeedOverride;
        }
    }
}
