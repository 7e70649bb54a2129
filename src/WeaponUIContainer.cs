/*
 * Holds the weapon that a group of UI components displays and tells them when it changes. A
 * separate event carries purchase notifications.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponUIContainer : MonoBehaviour
{
    protected Weapon _linkedWeapon;
    public Weapon LinkedWeapon
    {
        get { return _linkedWeapon; }
        set
        {
            // Setting the same weapon again raises no event, so listeners refresh only on a real
            // change.
            if (value == _linkedWeapon)
            {
                return;
            }

            _linkedWeapon = value;
            OnLinkedWeapon?.Invoke(_linkedWeapon);
        }
    }

    public OnLinkedWeaponEvent OnLinkedWeapon;
    public delegate void OnLinkedWeaponEvent(Weapon desc);
    
    public OnWeaponBought OnWeaponBoughtEvent;
    public delegate void OnWeaponBought();
}
