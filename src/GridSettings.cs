/*
 * Holds grid settings as a Unity asset created from the editor's Create menu. It covers movement
 * limits for jumps and drops, the offset and merge thresholds, weight and split values, and
 * switches and colours for debug drawing. Unity serializes its public fields, so values saved in
 * an asset replace these initializers, while the two const members are fixed and never serialized.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GridSettings", menuName = "GARRITRO/Create GridSettings")]
public class GridSettings : ScriptableObject
{
    public bool ShowDebugMessages;
    public Collider2D MarkedCollider = null;

    //Bewegungseinstellungen
    public float JumpMaxX = 2f;
    public float JumpDistanceMin = 0.45f;
    public float JumpDistanceMax = 4.5f;
    public float DropDistanceMax = 7;

    //Offset
    public float Offset = 0.2f;

    public Vector2 MergeRange = new Vector2(0.7f, 0.5f);
    public float MinAngle = 5f;

    public float SplitEdgeDistance = 10f;

    public float DangerousWeightMultiplier = 5f;

    /// <summary>
    /// Because they are const, these values are shared by every asset and cannot be edited per
    /// asset.
    /// </summary>
    public const float MinJumpNormal = 0.85f;
    public const int MinAmountWalkChecks = 5;

    public bool DrawCheckpointBounds = true;
    public bool DrawExclusionBounds = true;
    public bool DrawLiveNodeBounds = true;
    public bool DrawEdgeWeightMultiplierZones = true;
    public bool DrawLiveNodeEdges = true;

    public Color NodeColor = Color.yellow;
    public Color ValidEdgeColor = Color.green;
    public Color InvalidEdgeColor = Color.red;
    public Color EditedNodeColor = Color.blue;
    public Color EditedEdgeColor = Color.cyan;
    public Color DangerEdgeColor = new Color(0.7f, 0, 0, 1);
    public Color ModifiedEdgeColor = new Color(0f, 0.3f, 0.7f, 1f);
    public Color ErrorNodeColor = new Color(0.7f, 0.5f, 0, 1);
    public Color ProxyEdgeColor = Color.gray;
    public Color NextCheckpointConnectionColor = Color.grey;
    public Color PrevCheckpointConnectionColor = Color.grey;
    /// <summary>
    /// The area colours use an alpha of 1 / 2.5, which is 0.4, so drawn areas stay see-through.
    /// </summary>
    public Color LiveAreaColor = new Color(0f, 0.7f, 1, 1 / 2.5f);
    public Color StaticAreaColor = new Color(0.6f, 1, 0.6f, 1 / 2.5f);
    public Color BoundsColor = new Color(0.3f, 0.3f, 0.3f, 1 / 2.5f);
    public Color DangerZoneColor = new Color(1f, 0.8f, 0.8f, 1 / 2.5f);

    /// <summary>
    /// Sets seven of the values; every other field keeps its initializer.
    /// </summary>
    public GridSettings(float jumpMaxX, float jumpDistMin, float jumpDistMax, float dropDistMax, float offset,
        Vector2 mergeRange, float minChangeAngle)
    {
        JumpMaxX = jumpMaxX;
        JumpDistanceMin = jumpDistMin;
        JumpDistanceMax = jumpDistMax;
        DropDistanceMax = dropDistMax;
        Offset = offset;
        MergeRange = mergeRange;
        MinAngle = minChangeAngle;
    }
}
