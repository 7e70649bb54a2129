/*
 * Mekk class that, once it has an owner, adds its extra MekkWeapon to that owner's arsenal.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Class_Mekk", menuName = "Custom/Character Classes/Mekk")]
public class CharacterClassMekk : CharacterClass
{
    [Header("Mekk settings")]
    public Weapon MekkWeapon;

    public override void SetOwner(CoreEntity newOwner)
    {
        base.SetOwner(newOwner);
        // No HasWeaponManagerComponent check is made here, so the owner must already have a weapon
        // manager.
        _owner.WeaponManagerComponent.AddWeaponToArsenal(MekkWeapon);
    }
}
