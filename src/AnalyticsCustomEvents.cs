using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

#region Event Infrastructure

public class AnalyticsCustomEvents
{
    /// <summary>
    /// Lists the event names sent as custom events. PlayerSnapshotEventName is not in this list.
    /// </summary>
    public static string[] CustomNames =
    {
        MovementEventName,
        PlayerDeathEventName,
        PlayerDamageEventName,
        WeaponSwapEventName,
        EnemyDeathEventName,
        SpecialAbilityEventName,
        WaaaghEventName,
        LevelSectionCompleteEventName,
        DashUsedEventName
    };
    public const string PlayerSnapshotEventName = "PlayerSnapshot";
    public const string MovementEventName = "Movement";
    public const string PlayerDeathEventName = "PlayerDeath";
    public const string PlayerDamageEventName = "PlayerDamage";
    public const string WeaponSwapEventName = "WeaponSwap";
    public const string EnemyDeathEventName = "EnemyDeath";
    public const string SpecialAbilityEventName = "SpecialAbilityUsed";
    public const string WaaaghEventName = "WaaaghTriggered";
    public const string LevelSectionCompleteEventName = "LevelSectionComplete";
    public const string DashUsedEventName = "DashUsed";

    /// <summary>
    /// Each event's dictionary starts with the time since level load and the active scene path, and
    /// builders then add their own keys. Keys must not repeat, since Dictionary.Add throws on a
    /// duplicate key.
    /// </summary>
    public static Dictionary<string, object> CreateInformationDictionary()
    {
        Dictionary<string, object> information = new Dictionary<string, object>();

        information.Add("CurrentTime", Time.timeSinceLevelLoad);
        information.Add("CurrentScenePath", SceneManager.GetActiveScene().path);

        return information;
    }

    /// <summary>
    /// [Event Name: Movement] Creates the dictionary of information that needs to be sent for the
    /// movement event
    /// Information in this Dictionary: CurrentTime, CurrentScene, PlayerIndex, PlayerPosition
    /// </summary>
    /// <param name="id">Player ID</param>
    /// <param name="pos">Current position of player</param>
    /// <returns>Dictionary of custom parameters</returns>
    public static Dictionary<string, object> CreateMovementEventInformation(
        int id,
        Vector2 pos)
    {
        Dictionary<string, object> info = CreateInformationDictionary();

        info.Add("PlayerIndex", id);
        info.Add("PlayerPosition", pos);

        return info;
    }

    /// <summary>
    /// [Event Name: PlayerDeath] Creates the dictionary of information that needs to be sent for
    /// the player death event
    /// Information in this Dictionary: CurrentTime, CurrentScene, KillerName, PlayerInfo Dictionary
    /// </summary>
    /// <param name="killerName">String representing killer name</param>
    /// <param name="playerInfo">Snapshot of player information</param>
    /// <returns>Dictionary of custom parameters</returns>
    public static Dictionary<string, object> CreatePlayerDeathEventInformation(
        string killerName,
        PlayerSnapshot playerInfo)
    {
        Dictionary<string, object> info = CreateInformationDictionary();

        info.Add("KillerName", killerName);
        // PlayerSnapshot adds PlayerIndex, CharacterClass, ActiveWeapon, PlayerPosition and
        // PlayerHealth, so callers must not add those keys themselves.
        playerInfo.AddToDictionary(ref info);

        return info;
    }

    /// <summary>
    /// [Event Name: PlayerDamage] Creates the dictionary of information that needs to be sent for
    /// the player damage event
    /// Information in this Dictionary: CurrentTime, CurrentScene, Attacker name, Amt. of damage dealt,
    /// PlayerInfo Dictionary
    /// </summary>
    /// <param name="attackerName">String representing attacker name</param>
    /// <param name="amtDamage">Amount of damage dealt</param>
    /// <param name="playerInfo">Snapshot of player information</param>
    /// <returns>Dictionary of custom parameters</returns>
    public static Dictionary<string, object> CreatePlayerDamageEventInformation(
        string attackerName,
        float amtDamage,
        PlayerSnapshot playerInfo)
    {
        Dictionary<string, object> info = CreateInformationDictionary();


        info.Add("Attacker", attackerName);
        info.Add("Damage", amtDamage);
        playerInfo.AddToDictionary(ref info);

        return info;
    }

    /// <summary>
    /// [Event Name: Weapon Swap] Creates the dictionary of information that needs to be sent for
    /// a weapon swap
    /// Information in this Dictionary: CurrentTime, CurrentScene, Amt. of damage dealt, Amt. of Kills, New Weapon, Old Weapon, Position
    /// </summary>
    /// <param name="damageDealt">Amount of damage dealt by old weapon</param>
    /// <param name="amtKills">Amount of kills with the old weapon</param>
    /// <param name="newWeapon">New weapon in string form</param>
    /// <param name="oldWeapon">Old weapon in string form</param>
    /// <param name="pos">Position of the player</param>
    /// <returns>Dictionary of custom parameters</returns>
    public static Dictionary<string, object> CreateWeaponSwapEventInformation(
        float damageDealt,
        int amtKills,
        string newWeapon,
        string oldWeapon,
        Vector2 pos)
    {
        Dictionary<string, object> info = CreateInformationDictionary();

        info.Add("DamageDealt", damageDealt);
        info.Add("AmountOfKills", amtKills);
        info.Add("OldWeapon", oldWeapon);
        info.Add("NewWeapon", newWeapon);
        info.Add("Position", pos);

        return info;
    }

    /// <summary>
    /// [Event Name: Enemy Death] Creates the dictionary of information that needs to be sent for an enemy death
    /// Information in this Dictionary: CurrentTime, CurrentScene, Position, Enemy name, Damage Dealt to player by this enemy
    /// </summary>
    /// <param name="pos">Position enemy died at</param>
    /// <param name="name">Name of the enemy</param>
    /// <param name="damageDealtToPlayer">Total amount of damage dealt to a player by this enemy</param>
    /// <returns>Dictionary of custom parameters</returns>
    public static Dictionary<string, object> CreateEnemyDeathEventInformation(
       Vector2 pos,
       string name,
       float damageDealtToPlayer)
    {
        Dictionary<string, object> info = CreateInformationDictionary();

        info.Add("Name", name);
        info.Add("Position", pos);
        info.Add("DamageDealtToPlayer", damageDealtToPlayer);

        return info;
    }

    /// <summary>
    /// [Event Name: Waaagh Triggered] Creates the dictionary of information that needs to be sent after a WAAAGH has been triggered
    /// Information in this Dictionary: CurrentTime, CurrentScene, Big WAAAGH boolean, Player info dictionary
    /// </summary>
    /// <param name="bigWaaagh">Boolean which is true if this waaagh is big</param>
    /// <param name="playerInfo">Snapshot of player information</param>
    /// <returns>Dictionary of custom parameters</returns>
    public static Dictionary<string, object> CreateWaaaghEventInformation(
        bool bigWaaagh,
        PlayerSnapshot playerInfo)
    {
        Dictionary<string, object> info = CreateInformationDictionary();

        info.Add("BigWaaagh", bigWaaagh);
        playerInfo.AddToDictionary(ref info);

        return info;
    }

    /// <summary>
    /// [Event Name: LevelSectionComplete] Creates the dictionary of information that needs to be sent after a level section is complete
    /// Information in this Dictionary: CurrentTime, CurrentScene, total damage dealt, total kills, total deaths
    /// </summary>
    /// <param name="totalDamageDealt">Total damage dealt by the player this section</param>
    /// <param name="amtDeaths">Total amount of deaths</param>
    /// <param name="amtKills">Total amount of kills</param>
    /// <param name="uniqueId">Some UID to identify the general level section</param>
    /// <returns>Dictionary of custom parameters</returns>
    public static Dictionary<string, object> CreateLevelSectionCompleteEventInformation(
        float totalDamageDealt,
        int amtDeaths,
        int amtKills,
        int uniqueId)
    {
        Dictionary<string, object> info = CreateInformationDictionary();

        info.Add("DamageDealt", totalDamageDealt);
        info.Add("AmountOfDeaths", amtDeaths);
        info.Add("AmountOfKills", amtKills);
        info.Add("UniqueID", uniqueId);

        return info;
    }
}

#endregion
