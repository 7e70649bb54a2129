/*
 * Holds one movement adjustment: the object that applied it, an infinite-jump flag, and movement,
 * jump and knockback multipliers. The field defaults are identity values, but the constructor sets
 * every field.
 */
using UnityEngine;

public class MovementModifier
{
    /// <summary>
    /// Resolves to UnityEngine.Object because System is not imported, so a ScriptableObject such as
    /// a character class can be the source.
    /// </summary>
    public Object                 Source;
    public bool                   AllowInfiniteJumps;
    public Vector2                MovementMod       = Vector2.one;
    public float                  JumpMod          = 1.0f;
    public float                  KnockbackModifier = 1.0f;

    public MovementModifier(Object source, bool allowInfiniteJumps, Vector2 movementMod, float jumpMod, float knockbackModifier)
    {
        Source             = source;
        AllowInfiniteJumps = allowInfiniteJumps;
        MovementMod        = movementMod;
        JumpMod            = jumpMod;
        KnockbackModifier  = knockbackModifier;
    }
}
