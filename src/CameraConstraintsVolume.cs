/// <summary>
/// Trigger volume that adds its CameraConstraint to GameCamera, keyed by this volume, while active,
/// removes it by that key, and answers true to FlipLocalOnlyWhenDead.
/// </summary>
public class CameraConstraintsVolume : CameraVolume
{
    public CameraConstraint Constraint = new CameraConstraint();

    protected override void ApplyCameraEffect()
    {
        base.ApplyCameraEffect();

        GameCamera.AddCameraConstraint(Constraint, this);
    }

    protected override void RemoveCameraEffect()
    {
        base.RemoveCameraEffect();

        GameCamera.RemoveCameraConstraint(this);
    }

    protected override bool FlipLocalOnlyWhenDead()
    {
        return true;
    }
}
