/*
 * On the authority, each positive change of clip ammo spawns ClipObject over the network at the
 * owner's sense position.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/SpawnOnReload")]
public class SpawnOnReload : WeaponMod
{
    public GameObject ClipObject;

    #region override default methods
    public override void ActivateWeaponModAuthority()
    {
        base.ActivateWeaponModAuthority();
        _ownerWeapon.OnChangeAmmoInClip += DropClip;
    }

    private void DropClip(int ammochange, int slot)
    {
        // Zero or negative changes, such as shots, spawn nothing.
        if (ammochange <= 0)
        {
            return;
        }
        GGWPUNUtility.PUNInstantiate(ClipObject, _owner.AimingComponent.SensePosition, Quaternion.identity);
    }

    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();
        _ownerWeapon.OnChangeAmmoInClip -= DropClip;
    }
    #endregion

}
