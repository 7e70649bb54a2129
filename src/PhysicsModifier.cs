/*
 * Holds one set of physics adjustments tied to the Object that applies them: a per-axis gravity
 * multiplier, an optional friction override that is used only when OverrideFriction is set, and a
 * fixed velocity to add. The defaults leave gravity unscaled, do not override friction and add no
 * velocity.
 */
using UnityEngine;

[System.Serializable]
public class PhysicsModifier
{
    public Object Source;
    public bool OverrideFriction = false;
    public Vector2 GravityModifier = Vector2.one;
    public Vector2 FrictionOverride = Vector2.zero;
    public Vector2 FixedAdditionalVelocity = Vector2.zero;

    public PhysicsModifier(Object source)
    {
        this.Source = source;
    }

    public PhysicsModifier(Object source, Vector2 frictionOverride, Vector2 gravityMod, Vector2 fixedAdditionalVelocityMod, bool overrideFriction)
    {
        this.Source = source;
        this.FrictionOverride = frictionOverride;
        this.GravityModifier = gravityMod;
        this.FixedAdditionalVelocity = fixedAdditionalVelocityMod;
        this.OverrideFriction = overrideFriction;
    }

    public override string ToString()
    {
        return $"Modifier source {Source} GravMod {GravityModifier} Friction override: {FrictionOverride} FixedAdditionalVelocity: {FixedAdditionalVelocity}";
    }
}
