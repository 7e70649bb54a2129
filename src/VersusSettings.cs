/*
 * Holds the rules for a versus match as a ScriptableObject asset and carries them between players
 * in an online room. On the master client in a room, SyncValues packs lives, kills, time, the two
 * extended limits, the pickup and low-gravity flags, and up to twenty usable weapon hashes into a
 * 28-element array, then raises it as event code 3. ReceiveSyncData unpacks an array with that
 * layout, rebuilds the usable weapon list from the global weapon table and fires OnValueChange so
 * listeners refresh.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewVersusSettings", menuName = "Custom/Versus Settings")]
public class VersusSettings : ScriptableObject
{
    public delegate void SettingsValueUpdated();

    [Header("Base settings")]

    public Versus_Lives AmountOfLives = Versus_Lives.Unlimited;

    public Versus_Kills AmountOfKills = Versus_Kills.Five;

    public Versus_Time AmountOfTime = Versus_Time.Unlimited;

    public bool SuddenDeath = true;

    public float InvincibleTimeOnRespawn = 3;

    [Tooltip("These settings are unused by base versus matches but can be filled in for other gamemodes as an extension")]
    [Header("Extended base settings")]
    public Versus_MaxTime MaxTimeBasedEvent     = Versus_MaxTime.Twenty_Seconds;

    public Versus_MaxScore MaxScoreBasedEvent   = Versus_MaxScore.Unlimited;

    public string MaxTimeBasedEventLabel        = "";

    public string MaxScoreBasedEventLabel       = "";

    [Header("Pick ups")]

    public bool SpawnHealthSquigs   = true;

    public bool SpawnWaaaghPacks    = true;

    [Header("Extra settings")]

    public bool LowGravityMode      = false;

    /// <summary>
    /// Multiplier on the cached gravity in VersusLowGravityMode, which also derives the jump bonus
    /// from it as 2 minus this value.
    /// </summary>
    public float LowGravityAmount   = 0.4f;

    [Header("UI Prefabs")]

    public UIWindow VersusSettingsWindow;

    public GameObject VersusSettingsOverview;

    public OwnedEntityUI PlayerUI;

    public GameObject InGameUI;

    [Header("Manager Extension")]

    [Tooltip("A prefab which holds a script that will determine if the versus game has ended")]
    public VersusManagerExtension ManagerExtension;

    /// <summary>
    /// Static, so it is shared by every settings asset; raised after received values are applied
    /// and when a weapon toggle changes.
    /// </summary>
    public static SettingsValueUpdated OnValueChange;

    /// <summary>
    /// Sync these settings to all players, game manager controls the timing
    /// </summary>
    public void SyncValues()
    {
        // Only sync if the local player is the master client and if you're playing online
        if(GGWPUNRoomManager.InRoom == false || GGWPUNRoomManager.IsMasterClient == false)
        {
            // Offline and non-master clients stop here, so only the room's master client sends
            // settings.
            return;
        }

        List<Weapon> usableWeapons = VersusSettingsLibrary.GetUsableWeapons();
        // The layout is positional: indices 0–7 hold the settings below and 8–27 hold weapon
        // hashes, with 0 in slots past the weapon count. With 3 usable weapons, slots 8–10 carry
        // hashes and 11–27 carry 0; weapons beyond twenty are not sent. ReceiveSyncData reads the
        // same indices, so both must change together.
        object[] data = new object[]
        {
            AmountOfLives,
            AmountOfKills,
            AmountOfTime,
            MaxTimeBasedEvent,
            MaxScoreBasedEvent,
            SpawnHealthSquigs,
            SpawnWaaaghPacks,
            LowGravityMode,
            usableWeapons.Count > 0 ? usableWeapons[0].UniqueHash : 0,
            usableWeapons.Count > 1 ? usableWeapons[1].UniqueHash : 0,
            usableWeapons.Count > 2 ? usableWeapons[2].UniqueHash : 0,
            usableWeapons.Count > 3 ? usableWeapons[3].UniqueHash : 0,
            usableWeapons.Count > 4 ? usableWeapons[4].UniqueHash : 0,
            usableWeapons.Count > 5 ? usableWeapons[5].UniqueHash : 0,
            usableWeapons.Count > 6 ? usableWeapons[6].UniqueHash : 0,
            usableWeapons.Count > 7 ? usableWeapons[7].UniqueHash : 0,
            usableWeapons.Count > 8 ? usableWeapons[8].UniqueHash : 0,
            usableWeapons.Count > 9 ? usableWeapons[9].UniqueHash : 0,
            usableWeapons.Count > 10 ? usableWeapons[10].UniqueHash : 0,
            usableWeapons.Count > 11 ? usableWeapons[11].UniqueHash : 0,
            usableWeapons.Count > 12 ? usableWeapons[12].UniqueHash : 0,
            usableWeapons.Count > 13 ? usableWeapons[13].UniqueHash : 0,
            usableWeapons.Count > 14 ? usableWeapons[14].UniqueHash : 0,
            usableWeapons.Count > 15 ? usableWeapons[15].UniqueHash : 0,
            usableWeapons.Count > 16 ? usableWeapons[16].UniqueHash : 0,
            usableWeapons.Count > 17 ? usableWeapons[17].UniqueHash : 0,
            usableWeapons.Count > 18 ? usableWeapons[18].UniqueHash : 0,
            usableWeapons.Count > 19 ? usableWeapons[19].UniqueHash : 0,
        };

        GGWPUNUtility.RaiseEvent(3, data);
    }

    /// <summary>
    /// Retrieve the sync data
    /// </summary>
    public void ReceiveSyncData(object[] data)
    {
        // The casts assume the sender's layout and types; an array shorter than 28 elements or a
        // different type at an index throws.
        AmountOfLives       = (Versus_Lives)data[0];
        AmountOfKills       = (Versus_Kills)data[1];
        AmountOfTime        = (Versus_Time)data[2];
        MaxTimeBasedEvent   = (Versus_MaxTime)data[3];
        MaxScoreBasedEvent  = (Versus_MaxScore)data[4];
        SpawnHealthSquigs   = (bool)data[5];
        SpawnWaaaghPacks    = (bool)data[6];
        LowGravityMode      = (bool)data[7];

        List<Weapon> usableWeapons = new List<Weapon>(20);
        // Walks slots 8 to 27 in order, adding the first weapon in AllWeapons whose UniqueHash
        // equals the slot value, so the list keeps the sender's order.
        for (int i = 8; i < 28; i++)
        {
            // A hash with no match in ZENMERENGlobalSettings.AllWeapons adds nothing to the list.
            int weaponHash = (int)data[i];

            // If the name is null, there are no more weapons to set, this prevents the settings from resetting
            if (string.IsNullOrEmpty(this.name))
            {
                break;
            }

            foreach (Weapon weapon in ZENMERENGlobalSettings.AllWeapons)
            {
                if (weapon.UniqueHash == weaponHash)
                {
                    usableWeapons.Add(weapon);
                    break;
                }
            }
        }

        // Replaces the usable weapon list with the rebuilt one, which is shorter than the sender's
        // when hashes go unmatched.
        VersusSettingsLibrary.ForceUsableWeapons(usableWeapons);

        // Fires only after every field and the weapon list are applied.
        OnValueChange?.Invoke();
    }
}
