using I2.Loc;
using UnityEngine;

/// <summary> Label telling the player which weapon they're currently using </summary>
[RequireComponent(typeof(Localize))]
public class ActiveWeaponNameLabel : OwnedEntityUI
{
    /// <summary> Linking to the weapon manager's swap event </summary>
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        owner.WeaponManagerComponent.OnSwitchWeapons[0] += OnSwitchWeapons;
        // Calling the handler directly shows the default weapon's name before the first switch.
        OnSwitchWeapons(null, owner.WeaponManagerComponent.DefaultActiveWeapon, 0);
    }

    /// <summary> Switching the weapon name </summary>
    private void OnSwitchWeapons(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        if (newWeapon != null)
        {
            GetComponent<Localize>().SetTerm(newWeapon.Name.mTerm);
        }
    }

    /// <summary> Removing the owned entity from our weapon swap event </summary>
    public override void UnlinkOwner()
    {
        if (Owner)
            Owner.WeaponManagerComponent.OnSwitchWeapons[0] -= OnSwitchWeapons;
        base.UnlinkOwner();
    }

    /// <summary> Removing the change weapon event </summary>
    private void OnDestroy()
    {
        // OnDestroy unsubscribes as well, so a label destroyed without UnlinkOwner does not leave
        // a handler on the weapon manager.
        if (Owner)
            Owner.WeaponManagerComponent.OnSwitchWeapons[0] -= OnSwitchWeapons;
    }
}
