/*
 * Collectable that unlocks a weapon in the profile, then makes every local player select it in
 * their loadout, refresh their weapons and equip it. Awake replaces the base check, so visibility
 * depends on the weapon being unlocked, not on the pickup being registered.
 */
using UnityEngine;

public class WeaponUnlockPickup : CollectablePickup
{
	public Weapon UnlockedWeapon;

    protected override void Awake()
    {
        if (ProfileManager.HasUnlockedWeapon(UnlockedWeapon))
        {
            Destroy(gameObject);
        }
    }

    protected override void DoOnEnterPlayer(CoreEntity entity)
    {
        // With no weapon assigned nothing is recorded, but TriggerEntered still destroys the
        // pickup.
        if (!UnlockedWeapon)
        {
            return;
        }

        base.DoOnEnterPlayer(entity);

        ProfileManager.UnlockWeapon(UnlockedWeapon);

        foreach (CoreEntity enterer in LevelManager.LocalPlayerCharacters)
        {
            enterer.Owner.Loadout.SetSelectedWeapon(UnlockedWeapon.Category, UnlockedWeapon);
            enterer.PlayerWeaponManagerComponent.UpdateWeaponLoadout();
            enterer.WeaponManagerComponent.EquipWeapon(UnlockedWeapon);
        }
    }
}
