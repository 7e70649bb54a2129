/*
 * Serializable rule that clamps a camera bounds' center so its edges stay inside Bounds on each
 * side chosen in ConstraintDirection, optionally measured relative to a transform.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraConstraint
{
    [BitMask(typeof(Direction))]
    public Direction ConstraintDirection = Direction.ED_Left;

    public bool ForceConstraint;
    public Bounds Bounds = new Bounds(Vector3.zero, new Vector3(5f, 5f, 0f));

    public void Constrain(ref Bounds bounds, Transform relativeTransform)
    {
        var pos2 = (Vector2)bounds.center;

        if (relativeTransform)
        {
            pos2 -= (Vector2)relativeTransform.position;
        }

        // Example for Left: Bounds.min.x is -2.5, so a view with extents.x 1 centered at x -3
        // moves to -1.5. If Left and Right both apply and the view is wider than Bounds, Right
        // runs later and wins.
        if (ConstraintDirection.CompareBitmask(Direction.ED_Left))
        {
            pos2.x = Mathf.Max(pos2.x, Bounds.min.x + bounds.extents.x);
        }

        if (ConstraintDirection.CompareBitmask(Direction.ED_Right))
        {
            pos2.x = Mathf.Min(pos2.x, Bounds.max.x - bounds.extents.x);
        }

        if (ConstraintDirection.CompareBitmask(Direction.ED_Down))
        {
            pos2.y = Mathf.Max(pos2.y, Bounds.min.y + bounds.extents.y);
        }

        if (ConstraintDirection.CompareBitmask(Direction.ED_Up))
        {
            pos2.y = Mathf.Min(pos2.y, Bounds.max.y - bounds.extents.y);
        }

        if (relativeTransform)
        {
            pos2 += (Vector2)relativeTransform.position;
        }

        bounds.center = pos2;
    }
}
