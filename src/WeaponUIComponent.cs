/*
 * A base for weapon display pieces. On Awake each one finds the nearest parent WeaponUIContainer,
 * shows its weapon if one is already linked, and subscribes to later link changes and purchase
 * events. It unsubscribes when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class WeaponUIComponent : MonoBehaviour
{
    protected WeaponUIContainer _context;

    public abstract void OnLinkWeapon(Weapon weapon);
    protected virtual void Awake()
    {
        _context = GetComponentInParent<WeaponUIContainer>();
        if(_context)
        {
            if(_context.LinkedWeapon)
            {
                // Catches up on a weapon linked before this component woke, since the event only
                // fires on later changes.
                OnLinkWeapon(_context.LinkedWeapon);
            }
            _context.OnLinkedWeapon += OnLinkWeapon;
            _context.OnWeaponBoughtEvent += OnWeaponBought;
        }
    }

    /// <summary>
    /// Does nothing by default; subclasses override it to react to a purchase.
    /// </summary>
    protected virtual void OnWeaponBought()
    {
    }

    protected virtual void OnDestroy()
    {
        if (_context)
        {
            _context.OnLinkedWeapon -= OnLinkWeapon;
        }

        if (_context)
        {
            _context.OnWeaponBoughtEvent -= OnWeaponBought;
        }
    }
}
