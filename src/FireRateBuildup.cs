/*
 * Ramps the weapon's fire rate multiplier from a starting value to a target value over a set time
 * of continuous fire. It does this through a weapon modifier that is added to the weapon manager
 * on activation. Starting to fire marks the ramp's start time, and each shot recomputes the
 * multiplier. Stopping or reloading drops it back to the start value. Every change is followed by
 * a recalculation so the manager applies it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Fire Rate Buildup")]
public class FireRateBuildup : WeaponMod
{
	public float StartingFireRate = 1;
	public float TargetFireRate = 1;
	public float FireRateBuildupDuration = 3f;

	protected WeaponModifier _weaponMod;
	protected float _startFiringTimestamp;

	public override void ActivateWeaponModAuthority()
	{
		base.ActivateWeaponModAuthority();
		_ownerWeapon.OnFire += OnFire;
		_ownerWeapon.OnStartFiring += OnStartFiring;
		_ownerWeapon.OnStopFiring += OnStopFiring;
		_ownerWeapon.OnStopReloading += OnReload;

		if (_weaponMod == null)
		{
			// Created once and kept, so later activations add the same modifier object again.
			_weaponMod = new WeaponModifier(StartingFireRate, 1);
		}

		_owner.WeaponManagerComponent.AddWeaponModifier(_weaponMod, WeaponSlot);


	}

	public override void DisableWeaponModAuthority()
	{
		base.DisableWeaponModAuthority();
		_ownerWeapon.OnFire -= OnFire;
		_ownerWeapon.OnStartFiring -= OnStartFiring;
		_ownerWeapon.OnStopFiring -= OnStopFiring;
		_ownerWeapon.OnStopReloading -= OnReload;

		_owner.WeaponManagerComponent.RemoveWeaponModifier(_weaponMod, WeaponSlot);
	}

	void OnStopFiring(int slot)
	{
		_weaponMod.FireRateMultiplier = StartingFireRate;
		_owner.WeaponManagerComponent.RecalculateWeaponModifier(slot);
	}

	void OnReload(int slot)
	{
		_weaponMod.FireRateMultiplier = StartingFireRate;
		_owner.WeaponManagerComponent.RecalculateWeaponModifier(slot);
		_startFiringTimestamp = Time.time;
	}

	void OnStartFiring(int slot)
	{
		_startFiringTimestamp = Time.time;
	}

	void OnFire(int slot)
	{
		if(_ownerWeapon.IsFiring)
		{
			// Mathf.Lerp clamps the fraction to 0..1, so the rate holds at the target. For
			// example, start 1, target 2, duration 3 and 1.5 s of firing give 1.5.
			_weaponMod.FireRateMultiplier = Mathf.Lerp(StartingFireRate, TargetFireRate, (Time.time - _startFiringTimestamp) / FireRateBuildupDuration);
			_owner.WeaponManagerComponent.RecalculateWeaponModifier(slot);
		}
	}
}
