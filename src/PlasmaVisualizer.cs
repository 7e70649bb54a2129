/*
 * Drives a fill bar from a plasma weapon mod's overheat timing. SetOwner subscribes to the weapon
 * manager's slot 0 switch event and checks the default active weapon at once. Each check enables
 * this component and listens to the weapon's fire event when a Plasma mod is found, and otherwise
 * disables it and unsubscribes from that weapon.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlasmaVisualizer : OwnedEntityUI
{
    [SerializeField]
    protected Image _plasmaBar;
    protected Plasma _plasmaMod;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        WeaponManagerComponent weaponManager = owner.WeaponManagerComponent;
        if (weaponManager == null)
        {
            Debug.LogError(owner.name + ": WeaponManager == NULL");
            return;
        }

        weaponManager.OnSwitchWeapons[0] += LookForPlasmaMod;

        // Passes null as the old weapon, since no switch has happened yet.
        LookForPlasmaMod(null, weaponManager.DefaultActiveWeapon, 0);
    }

    protected virtual void LookForPlasmaMod(Weapon old, Weapon newWeapon, int slot)
    {
        _plasmaMod = null;
        _plasmaMod = newWeapon.ActiveModInstances.Find(c => c is Plasma) as Plasma;
        if (_plasmaMod != null)
        {
            this.enabled = true;
            newWeapon.OnFire += UpdateImage;
        }
        else
        {
            this.enabled = false;
            newWeapon.OnFire -= UpdateImage;
        }
    }

    protected virtual void UpdateImage(int slot)
    {
        // Fraction of the overheat window used since firing started. For example, 1.5 s after
        // StartFireTime with a TimeUntilOverheat of 3 gives 0.5. The value is clamped to 0..1
        // before it fills the bar.
        float progression = (Time.time - _plasmaMod.StartFireTime) / _plasmaMod.TimeUntilOverheat;
        progression = Mathf.Clamp(progression, 0, 1);
        _plasmaBar.fillAmount = progression;
    }
}
