using UnityEngine;

/// <summary> Simple behaviour that allows for more complicated positioning and effects set up by an artist by attaching a GameObject to the entity's UI tree </summary>
public class OverheadEntityFollower : OwnedEntityUI
{

    /// <summary> Additional element pushing the overhead UI up above the entity's pivot point </summary>
    [Header("Information"), SerializeField]
    public Vector2 OverheadUIOffset = new Vector2(0f, 2f);

    /// <summary> Update event for frame-lateness </summary>
    private void LateUpdate()
    {
        // Skipped while a level loads, when the camera or the owner may be in the middle of being
        // torn down.
        if (!GameCamera.MainCamera || GGWPUNLevelLoadManager.LoadingLevel)
            return;

        // The offset is in world units above the pivot; the z of the result keeps the camera
        // distance, which a screen-space canvas ignores.
        Vector3 screenPoint = GameCamera.MainCamera.WorldToScreenPoint(Owner.PivotPosition + OverheadUIOffset);
        transform.position = screenPoint;
    }
}
