using UnityEngine;

/// <summary>
/// Base for parts of a weapon info panel; each finds the nearest WeaponInfoTooltipParent above it
/// and follows its selected weapon.
/// </summary>
public abstract class WeaponInfoSubcomponent : MonoBehaviour
{
    protected WeaponInfoTooltipParent _context;

    protected abstract void UpdateWeapon(Weapon weapon);

    protected virtual void Awake()
    {
        _context = GetComponentInParent<WeaponInfoTooltipParent>();
        if (_context)
        {
            UpdateWeapon(_context.SelectedWeapon);
            _context.OnSelectedWeapon += UpdateWeapon;
        }
    }

    protected virtual void OnDestroy()
    {
        if (_context)
        {
            _context.OnSelectedWeapon -= UpdateWeapon;
        }
    }
}
