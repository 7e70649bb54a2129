using System;

/// <summary>
/// A weapon info panel: its subcomponents follow the weapon selected on it.
/// </summary>
public class WeaponInfoTooltipParent : TooltipParent
{
    public Weapon SelectedWeapon { get; protected set; }

    public event Action<Weapon> OnSelectedWeapon;

    public void SetSelectedWeapon(Weapon weapon)
    {
        SelectedWeapon = weapon;
        OnSelectedWeapon?.Invoke(weapon);
    }
}
