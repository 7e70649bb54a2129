/*
 * Pushes the owner opposite to the weapon's aim each time it fires, provided the owner has a
 * movement controller.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/KnockbackOnFire")]
public class KnockbackOnFire : WeaponMod
{
    public Vector2 KnockbackPower = new Vector2(5, 2);
    public override void ActivateWeaponModAuthority()
	{
		base.ActivateWeaponModAuthority();
		_ownerWeapon.OnFire += ApplyKnockback;
	}

	private void ApplyKnockback(int slot)
	{
        if (_owner.HasMovementController)
        {
            // Vector2 multiplication is per component, so aim (1, 0) with power (5, 2) gives a
            // knockback of (-5, 0).
            _owner.MovementController.Knockback(-_owner.AnimationComponent.GetAimDirection(WeaponSlot, 0) * KnockbackPower, false);
        }
    }

	public override void DisableWeaponModAuthority()
	{
		base.DisableWeaponModAuthority();
		_ownerWeapon.OnFire -= ApplyKnockback;
	}
}
