/*
 * While the owning weapon fires, spawns a networked LightningConnEffect whenever firing starts and
 * hands the spawned object the owner and weapon if it has a ChainedProjectileComponent.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(menuName = "Custom/WeaponMods/ChainedDamage")]
public class ChainedDamage : WeaponMod
{
    public GameObject LightningConnEffect;

    public override void ActivateWeaponModAuthority()
    {
        base.ActivateWeaponModAuthority();
        _ownerWeapon.OnStartFiring += StartEffect;
    }

    void StartEffect(int slot)
    {
        if (LightningConnEffect)
        {

            var lighting = GGWPUNUtility.PUNInstantiate(LightningConnEffect);

            // If the networked instantiation yields nothing, no component lookup is attempted.
            if (!lighting)
            {
                return;
            }
            ChainedProjectileComponent ChainProjectile = lighting.GetComponent<ChainedProjectileComponent>();

            if (ChainProjectile)
            {
                ChainProjectile.SetOwner(_owner, _ownerWeapon);
            }
        }
    }

    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();
        _ownerWeapon.OnStartFiring -= StartEffect;
    }
}
