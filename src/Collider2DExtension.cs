/*
 * True when both corners of the other box lie inside this collider's bounds, meaning the box is
 * fully contained.
 */
using UnityEngine;

public static class Collider2DExtension
{
    public static bool IsWithinBounds(this Collider2D coll, Bounds other)
    {
        return coll.bounds.Contains(other.min) && coll.bounds.Contains(other.max);
    }
}
