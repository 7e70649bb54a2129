/// <summary>
/// Trigger volume that hands its CameraMovementOverride to GameCamera, keyed by this volume, while
/// active and removes it by that key on deactivation.
/// </summary>
public class CameraMovementOverrideVolume : CameraVolume
{
    public CameraMovementOverride MovementOverride = new CameraMovementOverride();

    protected override void ApplyCameraEffect()
    {
        base.ApplyCameraEffect();
        GameCamera.AddCameraMovementOverride(MovementOverride, this);
    }

    protected override void RemoveCameraEffect()
    {
        base.RemoveCameraEffect();
        GameCamera.RemoveCameraMovementOverride(this);
    }
}
