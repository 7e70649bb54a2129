/*
 * While the owning weapon is firing, registers a physics modifier on the owner's physics component
 * and can turn off two-way collision. Both are undone when firing stops. Activation hooks the
 * apply and remove handlers to the weapon's start and stop firing events, and disabling unhooks
 * them.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Change Physics While Firing")]
public class ChangePhysicsWhileFiring : WeaponMod
{
	[Tooltip("overrides the friction of the character with the environment.")]
	public Vector2 FrictionOverride = new Vector2(0, 0);
	[Tooltip("Multiply the applied gravity by this value. This is cumulative with other gravity modifiers. 1.2 and 1.5 form a total multiplier of 1.7")]
	public Vector2 GravityModifier = new Vector2(1,1);
	[Tooltip("Applies a fixed velocity to any physics objects that enters this zone, mainly useful for conveyor belt mechanics")]
	public Vector2 AdditionalFixedVelocity = new Vector2(0, 0);

	[Header("Object Physics modifiers")]
	public bool OverrideFriction;
	public bool DisableTwoWayCollision;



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
		// Passes this asset as the key for the modifier, so the matching removal call takes out
		// exactly this entry.
		_owner.PhysicsComponent.AddPhysicsModifier(this, FrictionOverride, GravityModifier, AdditionalFixedVelocity, OverrideFriction);
		if(DisableTwoWayCollision)
		{
			_owner.PhysicsComponent.SetTwoWayCollision(false);
		}
	}

	public void RemoveModifier(int slot)
	{
		_owner.PhysicsComponent.RemovePhysicsModifier(this);
		// Turns two-way collision back on only when this mod's setting turned it off on start.
		if(DisableTwoWayCollision)
		{
			_owner.PhysicsComponent.SetTwoWayCollision(true);
		}
	}

}
