/*
 * In Awake, checks once whether ProfileManager has the weapon category unlocked. It sets any
 * Selectable on this object to match and activates only the assigned object for the matching
 * state. An unlock that happens later is not picked up.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableIfWeaponCategoryLocked : MonoBehaviour
{
    [SerializeField]
    protected WeaponCategory _weaponCategory = WeaponCategory.Shoota;


    [SerializeField]
    protected GameObject EnableOnUnlocked;
    [SerializeField]
    protected GameObject EnableOnLocked;



    private void Awake()
    {
        bool hasUnlocked = ProfileManager.HasUnlockedWeaponCategory(_weaponCategory);
        if (GetComponent<Selectable>())
        {
            GetComponent<Selectable>().interactable = hasUnlocked;
        }

        if (EnableOnLocked)
        {
            EnableOnLocked.SetActive(!hasUnlocked);
        }

        if (EnableOnUnlocked)
        {
            EnableOnUnlocked.SetActive(hasUnlocked);
        }
    }
}
