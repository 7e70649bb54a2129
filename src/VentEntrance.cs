/*
 * A data-only component that holds a vent's entry and exit points and the direction to face at the
 * start.
 */
using UnityEngine;

public class VentEntrance : MonoBehaviour
{
    public Vector2 Entry = Vector2.zero;
    public Vector2 Exit = Vector2.zero;
    public StartingFacingDirection Facing = StartingFacingDirection.Left;
}
