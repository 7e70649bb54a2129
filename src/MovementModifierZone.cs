/*
 * Changes how entities inside the zone move: a speed multiplier, a jump height multiplier and an
 * unlimited-jumps switch. On entry it registers these with the entity's movement controller, and
 * on leaving it removes them again.
 */
using Photon.Pun;
using UnityEngine;

/// <summary>
/// This causes the player to change how they can move
/// </summary>
[DisallowMultipleComponent]
public class MovementModifierZone : EntityTrigger
{
    [Header("Character movement modifiers")]
    [Tooltip("Multiplies the movement speed of characters that have entered this zone")]
    public Vector2 MovementModifier = Vector2.one;

    [Tooltip("Change the height with which you can jump")]
    public float JumpHeightModifier = 1f;

    [Tooltip("Characters that have entered this zone toggle unlimited jumps on or off")]
    public bool UnlimitedJumps = false;

    protected override void TriggerEntered(CoreEntity entity)
    {
        if (entity.HasMovementController)
        {
            // The zone instance is the key, which lets RemoveMovementModifier take away exactly
            // this zone's entry.
            entity.MovementController.AddMovementModifier(this, MovementModifier, UnlimitedJumps, JumpHeightModifier);
        }
    }

    protected override void TriggerLeft(CoreEntity entity)
    {
        if (entity.HasMovementController)
        {
            entity.MovementController.RemoveMovementModifier(this);
        }
    }
}
