/*
 * Sets off the configured explosion at the owner's position, pointed upward, each time the owning
 * weapon fires while the mod is active.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Explode on Fire")]
public class ExplodeOnFire : WeaponMod
{
    public ExplosionDescription ExplosionDescription;

	public override void ActivateWeaponModAuthority()
	{
		base.ActivateWeaponModAuthority();
		_ownerWeapon.OnFire += Explode;

	}

	 void Explode(int slot)
	{
            ExplosionDescription.Explode(_owner.transform.position,Vector2.up,_owner);

    }

	public override void DisableWeaponModAuthority()
	{
		_ownerWeapon.OnFire -= Explode;
        base.DisableWeaponModAuthority();
		
	}
}
