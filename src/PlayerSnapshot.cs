/*
 * Captures a player's index, class, active weapon, position and health when constructed, and later
 * writes those captured values into an analytics event dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerSnapshot
{
    public int Index;
    public CharacterClassId Class;
    public Weapon Weapon;
    public Vector2 Position;
    public float Health;

    public PlayerSnapshot(CoreEntity player)
    {
        // The values are read once here, so a snapshot does not follow later changes to the
        // player.
        Index = player.Owner.LocalPlayerIndex;
        Class = player.Owner.Loadout.CharacterClass;
        Weapon = player.WeaponManagerComponent.GetActiveWeapon(WeaponManagerComponent.DEFAULT_WEAPON_SLOT);
        Position = player.transform.position;
        Health = player.HealthComponent.CurrentHealth;
    }

    /// <summary>
    /// Simple function for adding the information from this snapshot to the custom event dictionary
    /// </summary>
    /// <param name="dictionaryToFill"></param>
    public void AddToDictionary(ref Dictionary<string, object> dictionaryToFill)
    {
        if (dictionaryToFill == null)
            return;

        // Dictionary.Add throws if any of these five keys is already present, so the target must
        // not hold them beforehand.
        dictionaryToFill.Add("PlayerIndex", Index);
        dictionaryToFill.Add("CharacterClass", Class.ToString());
        dictionaryToFill.Add("ActiveWeapon", Weapon == null ? "None" : Weapon.Name.ToString());
        dictionaryToFill.Add("PlayerPosition", Position);
        dictionaryToFill.Add("PlayerHealth", Health);
    }
}
