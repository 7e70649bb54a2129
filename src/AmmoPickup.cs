/*
 * Gives ammunition to the equipped weapon of the chosen category when a player enters the pickup.
 * It goes either to the entering entity or, with GiveAmmoToAllPlayers, to every local player
 * character. The amount is the weapon's default pickup size scaled by PickupSize. It goes into
 * reserve ammo when the weapon has a reserve cap, otherwise into the clip. A full weapon plays the
 * failed effect, which the base class timer throttles, and the pickup is reported as not taken.
 */
using UnityEngine;

public class AmmoPickup : Pickup
{
    public bool            GiveAmmoToAllPlayers;
    public WeaponCategory  AmmoCategory  = WeaponCategory.PhysicsProjectile;
    [Range(  0.0f,   2.0f)]
    public float           PickupSize    = 1.0f;  // what percentage of a "default" pickup will this be

    protected override bool DoOnEnterPlayer(CoreEntity entity)
    {
        // With sharing on, the pickup counts as taken if at least one local player received ammo;
        // the entering entity is only served if it is one of them.
        if (GiveAmmoToAllPlayers == true)
        {
            bool bReturn = false;
            foreach (CoreEntity otherPlayer in LevelManager.LocalPlayerCharacters)
            {
                if (GiveAmmoToEntity(otherPlayer) == true)
                {
                    bReturn = true;
                }
            }
            return bReturn;
        }
        return GiveAmmoToEntity(entity);
    }

    private void PlayPickupFailedFx(CoreEntity entity)
    {
        // Starting FailedTimer clears _canPlayFailedFX for _PickupFailedDelay seconds, so a full
        // player standing in the trigger does not respawn the effect on every retry.
        if (_canPlayFailedFX)
        {
            FXOnPickupFailed.SpawnFX(entity.PivotPosition, Quaternion.identity, entity.transform);
            _coroutine = StartCoroutine(FailedTimer());
        }
    }

    public bool GiveAmmoToEntity(CoreEntity entity)
    {
        if (entity == null || entity.HasWeaponManagerComponent == false)
        {
            return false;
        }

        Weapon weapon = entity.WeaponManagerComponent.GetEquippedWeapon(AmmoCategory);
        if (weapon == null)
        {
            return false;
        }

        // Rounded up, e.g. PickupSize 0.5 with a default of 5 gives 2.5, which becomes 3; any
        // positive size yields at least one round.
        int AddingAmmo = Mathf.CeilToInt(PickupSize * weapon.DefaultAmmoPickupSize);
        // A positive reserve cap sends ammo outside the clip; zero or less means the weapon is
        // treated as clip-only.
        if (weapon.MaxAmmoOutsideOfClip > 0)
        {
            if (weapon.AmmoOutOfClip >= weapon.MaxAmmoOutsideOfClip)
            {
                PlayPickupFailedFx(entity);
                return false;
            }
            weapon.ChangeAmmoOutsideClip(AddingAmmo);
        }
        else if (weapon.AmmoInClip >= weapon.ClipSize)
        {
            PlayPickupFailedFx(entity);
            return false;
        }
        else
        {
            weapon.ChangeAmmoInClip(AddingAmmo);
        }

        FXOnPickup?.SpawnFX(entity.PivotPosition, Quaternion.identity, entity.transform);

        return true;
    }
}
