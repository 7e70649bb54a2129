/*
 * Trigger volume that registers its OrthoSizeOverride with GameCamera, keyed by this volume, while
 * active and removes that registration when the effect ends.
 */
using UnityEngine;

public class CameraOrthoSizeOverrideVolume : CameraVolume
{
    public OrthoSizeOverride OrthoSizeOverride;

    protected override void ApplyCameraEffect()
    {
        base.ApplyCameraEffect();

        GameCamera.AddCameraOrthoSizeOverride(OrthoSizeOverride, this);
    }

    protected override void RemoveCameraEffect()
    {
        base.RemoveCameraEffect();

        GameCamera.RemoveCameraOrthoSizeOverride(this);
    }
}
