/*
 * Trigger volume that, while active, registers FocusBox with GameCamera as an additional focus
 * keyed by this volume, passing ApplyFocusAfterPlayers, and unregisters it by the same key when
 * removed.
 */
using UnityEngine;

public class CameraAdditionalFocusVolume : CameraVolume
{
    public Bounds FocusBox = new Bounds(Vector3.zero, new Vector3(5f, 5f, 0f));

    [Tooltip("A priority of 0 puts it after players, a priority of 1 or higher puts it above the players")]
    public bool ApplyFocusAfterPlayers;

    protected override void ApplyCameraEffect()
    {
        base.ApplyCameraEffect();

        GameCamera.AddAdditionalFocus(FocusBox, this, ApplyFocusAfterPlayers);
    }

    protected override void RemoveCameraEffect()
    {
        base.RemoveCameraEffect();

        GameCamera.RemoveAdditionalFocus(this);
    }
}
