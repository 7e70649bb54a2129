/*
 * Freezes the owner's physics while the owning weapon is firing and unfreezes it when firing
 * stops. It hooks the weapon's start and stop firing events on activation and unhooks them on
 * disable.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Freeze Physics While Firing")]
public class FreezePhysicsWhileFiring : WeaponMod
{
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
		_owner.PhysicsComponent.SetFreeze(true);
	}

	public void RemoveModifier(int slot)
	{
		_owner.PhysicsComponent.SetFreeze(false);
	}

}
