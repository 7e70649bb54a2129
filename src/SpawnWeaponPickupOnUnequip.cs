/*
 * When the mod is disabled on the authority, a Pickup is spawned over the network at the owner's
 * sense position. Its visual is mirrored to the owner's facing, it receives the clip ammo and the
 * drop FX plays.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/SpawnWeaponPickupOnUnequip")]
public class SpawnWeaponPickupOnUnequip : WeaponMod
{
    public GameObject Pickup;
    public FXDescription OnDropFX;

    #region override default methods
    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();

        if (Pickup)
        {
            GameObject spawnedObject = GGWPUNUtility.PUNInstantiate(Pickup, _owner.AimingComponent.SensePosition, Quaternion.identity);
            WeaponPickup pickupComp = spawnedObject.GetComponent<WeaponPickup>();
            if(pickupComp && pickupComp.LinkedVisual)
            {
                Vector3 scale = pickupComp.LinkedVisual.transform.localScale;
                // The absolute x scale times FacingDirection makes the sign follow the facing; for
                // example, a scale of -2 with facing 1 becomes 2.
                scale.x = Mathf.Abs(scale.x)*_owner.AimingComponent.FacingDirection;
                pickupComp.LinkedVisual.transform.localScale = scale;
            }
            // Negative clip ammo is passed on as 0.
            spawnedObject.GetComponent<WeaponPickup>()?.Init(_ownerWeapon.AmmoInClip >= 0 ? _ownerWeapon.AmmoInClip : 0);

            if(OnDropFX != null && OnDropFX.HasContent())
            {
                OnDropFX.SpawnFX(_owner.transform.position, _owner.transform.rotation);
            }
        }
    }
    #endregion
}
