/*
 * Changes the owner's movement only while the weapon's fire animation runs. Firing start registers
 * a modifier on the owner's MovementController and firing stop removes it, and these subscriptions
 * last from authority activation to disable.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Change Movemement While Firing")]
public class ChangeMovementWhileFiring : WeaponMod
{
    [Tooltip("The movement modifier is a straightup mulitplier for the total current movement multipler (0 stops movement completely, 2 doubles your movement speed, mulitplicative with other movement modifiers).")]
    [SerializeField] protected float _movementMod = 1f;
    [SerializeField] protected bool _allowInfiniteJumps = false;
    [SerializeField] protected float _jumpMod = 1f;
    [SerializeField] protected float _knockbackModifier = 1f;

    public override void ActivateWeaponModAuthority()
    {
        base.ActivateWeaponModAuthority();
        _ownerWeapon.OnStartFiring += ApplyModifier;
        _ownerWeapon.OnStopFiring += RemoveModifier;
    }

    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();
        _ownerWeapon.OnStartFiring -= ApplyModifier;
        _ownerWeapon.OnStopFiring -= RemoveModifier;
    }

    public void ApplyModifier(int slot)
    {
        // Only the horizontal factor is scaled; the vertical factor stays 1. The modifier is keyed
        // by this mod instance, so RemoveModifier can find it again.
        _owner.MovementController.AddMovementModifier(this, new Vector2(_movementMod, 1f), _allowInfiniteJumps, _jumpMod, _knockbackModifier);
    }

    public void RemoveModifier(int slot)
    {
        // Removes the entry registered by ApplyModifier under the same key.
        _owner.MovementController.RemoveMovementModifier(this);
    }
}
