/*
 * Text label showing the owner's weapon name. SetOwner writes the default active weapon's name and
 * subscribes to the first OnSwitchWeapons entry, so each switch writes the new weapon's name.
 */
using TMPro;
using UnityEngine;

public class WeaponVisualizer : OwnedEntityUI
{
    [Header("Scene objects")]
    [SerializeField] protected TMP_Text _weaponText;
    protected WeaponManagerComponent _weaponManagerComponent;


    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        // Without a text target it stops before subscribing, keeping the component but showing
        // nothing.
        if (_weaponText == null)
        {
            Debug.LogWarning(owner.name + ": WeaponVisualizer does not have a Weapon text assigned in the editor");
            return;
        }

        if (!owner.HasWeaponManagerComponent)
        {
            Debug.LogWarning(owner.name + ": No WeaponManager to add the visualizer to");
            // Here only this component is removed, not its object.
            Destroy(this);
            return;
        }

        _weaponManagerComponent = owner.WeaponManagerComponent;

        _weaponManagerComponent.OnSwitchWeapons[0] += ChangeWeaponText;

        if (_weaponManagerComponent.DefaultActiveWeapon)
        {
            _weaponText.text = _weaponManagerComponent.DefaultActiveWeapon.Name;
        }
    }

    protected void ChangeWeaponText(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        _weaponText.text = newWeapon.Name;
    }

}
