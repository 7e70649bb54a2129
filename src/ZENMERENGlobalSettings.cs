/*
 * Exposes one settings asset through static properties: weapon and hat lists, default class and
 * clans, player colours, prefab references, damage and difficulty multipliers, and retail flags.
 * The asset is loaded through AddressableUtility on first access and cached in _instance. Each
 * getter calls Initialize and, if nothing was loaded, returns a fallback such as an empty list or
 * dictionary, a four-slot array, StormBoy, null, zero or false. When loaded, getters hand back the
 * asset's own lists and dictionaries, so changes made through them alter the settings in memory.
 * Damage lookups combine the team table with the current difficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ZENMERENGlobalSettings", menuName = "Custom/ZENMERENGlobalSettings asset")]
public class ZENMERENGlobalSettings : ScriptableObject
{
    private static ZENMERENGlobalSettings _instance;

    #region SERIALIZE FIELDS

    [HeaderAttribute("Weapons")]
    [SerializeField]
    private List<Weapon> _allWeapons = new List<Weapon>();

    [SerializeField]
    private List<Weapon> _allBaseWeapons = new List<Weapon>();

    [SerializeField]
    private List<Weapon> _allMeleeWeapons = new List<Weapon>();

    [SerializeField]
    private List<Weapon> _allGrenades = new List<Weapon>();

    [SerializeField]
    private List<Weapon> _unlockedStartingWeapons = new List<Weapon>();

    [SerializeField]
    private List<Weapon> _unlockedDemoWeapons = new List<Weapon>();

    [SerializeField]
    private CharacterClassId _defaultClass;

    [HeaderAttribute("Player data")]
    [SerializeField]
    private List<HatDescription> _unlockedStartingHats = new List<HatDescription>();

    [SerializeField]
    private CharacterClassBoolDictionary _unlockedDemoClasses = new CharacterClassBoolDictionary();

    /// <summary>
    /// Four slots by default; the getter's fallback array has the same length, so indexing 0
    /// through 3 works on either path.
    /// </summary>
    [SerializeField]
    private CharacterClanId[] _defaultPlayerClans = new CharacterClanId[4];

    [SerializeField]
    private int _amountOfStartGrenades;

    [SerializeField]
    private Color[] _playerColours = new Color[4];

    [HeaderAttribute("GameObjects")]
    [SerializeField]
    private GameObject _defaultCampaignCanvasExtension;

    [SerializeField]
    private GameObject _defaultOffScreenIndicator;

    [SerializeField]
    private GameObject _defaultFadeToBlack;

    /// <summary>
    /// Flat square table of damage factors for each pair of teams, hidden in the inspector, read by
    /// GetTeamDamageMultiplier and replaced by the TeamDamageMultiplier setter.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private List<float> _teamDamageMultiplier = new List<float>();

    [HeaderAttribute("Difficulty")]
    [SerializeField]
    private float _additionalSpawnMultiplierPerAdditionalPlayer = 0.3f;

    /// <summary>
    /// Keyed by internal difficulty; GetDifficultyMultiplier uses Outgoing when players deal damage
    /// and Incoming when they take it.
    /// </summary>
    [SerializeField]
    private DifficultyMultiplierDictionary _difficultyMultiplier_Outgoing = new DifficultyMultiplierDictionary();

    [SerializeField]
    private DifficultyMultiplierDictionary _difficultyMultiplier_Incoming = new DifficultyMultiplierDictionary();

    [SerializeField]
    private DifficultyMultiplierDictionary _difficultyMultiplier_Spawns = new DifficultyMultiplierDictionary();

    [HeaderAttribute("Retail settings")]
    [SerializeField]
    private bool _versusEnabledForRetail;

    [SerializeField]
    private bool _onlineEnabledForRetail;
    #endregion

    #region PROPERTIES
    private static ZENMERENGlobalSettings Initialize()
    {
        if (_instance == null)
        {
            // A null load leaves _instance null, so the next access retries the load.
            _instance = AddressableUtility.InstantiateForceLoad<ZENMERENGlobalSettings>(ManagerReferences.GlobalSettingsAssetReference);
        }

        return _instance;
    }
    #endregion Properties

    #region WEAPONS PROPERTIES
    public static List<Weapon> AllWeapons
    {
        get
        {
            // Unity's object test treats a null instance as false; the fallback list is created
            // anew each time and never stored.
            if (!Initialize()) return new List<Weapon>();
            return _instance._allWeapons;
        }
    }

    public static List<Weapon> AllBaseWeapons
    {
        get
        {
            if (!Initialize()) return new List<Weapon>();
            return _instance._allBaseWeapons;
        }
    }

    public static List<Weapon> AllMeleeWeapons
    {
        get
        {
            if (!Initialize()) return new List<Weapon>();
            return _instance._allMeleeWeapons;
        }
    }

    public static List<Weapon> AllGrenades
    {
        get
        {
            if (!Initialize()) return new List<Weapon>();
            return _instance._allGrenades;
        }
    }

    public static List<Weapon> UnlockedStartingWeapons
    {
        get
        {
            if (!Initialize()) return new List<Weapon>();
            return _instance._unlockedStartingWeapons;
        }
    }

    public static List<Weapon> UnlockedDemoWeapons
    {
        get
        {
            if (!Initialize()) return new List<Weapon>();
            return _instance._unlockedDemoWeapons;
        }
    }
    #endregion Weapons Properties

    #region PLAYER RELATED PROPERTIES

    public static List<HatDescription> UnlockedStartingHats
    {
        get
        {
            if (!Initialize()) return new List<HatDescription>();
            return _instance._unlockedStartingHats;
        }
    }

    public static CharacterClassBoolDictionary UnlockedDemoClasses
    {
        get
        {
            if (!Initialize()) return new CharacterClassBoolDictionary();
            return _instance._unlockedDemoClasses;
        }
    }

    public static CharacterClassId DefaultClass
    {
        get
        {
            // Falls back to StormBoy when the asset is not loaded.
            if (!Initialize()) return CharacterClassId.StormBoy;
            return _instance._defaultClass;
        }
    }

    public static CharacterClanId[] DefaultPlayerClans
    {
        get
        {
            // The fallback is a new four-slot array holding the enum's default value.
            if (!Initialize()) return new CharacterClanId[4];
            return _instance._defaultPlayerClans;
        }
    }

    public static int AmountOfStartGrenades
    {
        get
        {
            if (!Initialize()) return 0;
            return _instance._amountOfStartGrenades;
        }
    }

    public static Color[] PlayerColours
    {
        get
        {
            // Fallback colours are four default Color values with every channel at zero.
            if (!Initialize()) return new Color[4];
            return _instance._playerColours;
        }
    }
    #endregion Player Related Properties

    public static GameObject DefaultCampaignCanvasExtension
    {
        get
        {
            // Prefab references come back null when the asset is not loaded.
            if (!Initialize()) return null;
            return _instance._defaultCampaignCanvasExtension;
        }
    }

    public static GameObject DefaultOffScreenIndicator
    {
        get
        {
            if (!Initialize()) return null;
            return _instance._defaultOffScreenIndicator;
        }
    }

    public static GameObject DefaultFadeToBlack
    {
        get
        {
            if (!Initialize()) return null;
            return _instance._defaultFadeToBlack;
        }
    }

    #region Damage Multiplier Methods
    public static List<float> TeamDamageMultiplier
    {
        get
        {
            if (!Initialize()) return new List<float>();
            return _instance._teamDamageMultiplier;
        }
        set
        {
            if (!Initialize())
            {
                _instance._teamDamageMultiplier = null;
                return;
            }
            else
            {
                // Replaces the whole table on the loaded instance; later lookups index into the
                // new list.
                _instance._teamDamageMultiplier = value;
                return;
            }

        }
    }

    public static float GetTeamDamageMultiplier(EntityTeam dealingDamage, EntityTeam takingDamage)
    {
        // Enum.GetValues orders the teams by underlying value, and each team's position is its row
        // and column in the flat table.
        Array enumValues = Enum.GetValues(typeof(EntityTeam));

        int dealIndex = Array.IndexOf(enumValues, dealingDamage);
        int takeIndex = Array.IndexOf(enumValues, takingDamage);

        // Example: with three teams, dealer position 1 and taker position 2 read entry 1 * 3 + 2 =
        // 5, so the list needs at least count * count entries.
        return TeamDamageMultiplier[dealIndex * enumValues.Length + takeIndex];
    }
    #endregion Damage Multiplier Methods

    #region Difficulty Properties
    public static float AdditionalSpawnMultiplierPerAdditionalPlayer
    {
        get
        {
            if (!Initialize()) return 0f;
            return _instance._additionalSpawnMultiplierPerAdditionalPlayer;
        }
    }

    public static DifficultyMultiplierDictionary DifficultyMultiplier_Outgoing
    {
        get
        {
            if (!Initialize()) return new DifficultyMultiplierDictionary();
            return _instance._difficultyMultiplier_Outgoing;
        }
        set
        {
            // When loaded, stores the given dictionary itself on the asset.
            if(Initialize())
                _instance._difficultyMultiplier_Outgoing = value;
            else
                _instance._difficultyMultiplier_Outgoing = null;
        }
    }

    public static DifficultyMultiplierDictionary DifficultyMultiplier_Incoming
    {
        get
        {
            if (!Initialize()) return new DifficultyMultiplierDictionary();
            return _instance._difficultyMultiplier_Incoming;
        }
        set
        {
            if (Initialize())
                _instance._difficultyMultiplier_Incoming = value;
            else
                _instance._difficultyMultiplier_Incoming = null;
        }
    }

    public static DifficultyMultiplierDictionary DifficultyMultiplier_Spawns
    {
        get
        {
            // Spawn multipliers are kept here but are not read by GetDifficultyMultiplier.
            if (!Initialize()) return new DifficultyMultiplierDictionary();
            return _instance._difficultyMultiplier_Spawns;
        }
        set
        {
            if (Initialize())
                _instance._difficultyMultiplier_Spawns = value;
            else
                _instance._difficultyMultiplier_Spawns = null;
        }
    }

    public static float GetDifficultyMultiplier(EntityTeam dealingDamage, EntityTeam takingDamage)
    {
        float multiplier = 1f;

        // Players hitting non-players use Outgoing, and non-players hitting players use Incoming,
        // both looked up by the current internal difficulty. Player-on-player and non-player pairs
        // get 1.
        if (dealingDamage == EntityTeam.ET_TEAM_1_Players && takingDamage != EntityTeam.ET_TEAM_1_Players)
            return DifficultyMultiplier_Outgoing[GameManager.GetCurrentInternalDifficulty()];
        else if (takingDamage == EntityTeam.ET_TEAM_1_Players && dealingDamage != EntityTeam.ET_TEAM_1_Players)
            return DifficultyMultiplier_Incoming[GameManager.GetCurrentInternalDifficulty()];
        else
            return multiplier;
    }
    #endregion Difficulty Properties

    public static bool VersusEnabledForRetail
    {
        get
        {
            // Both retail flags read false when the asset cannot be loaded.
            if (Initialize())
                return _instance._versusEnabledForRetail;
            else
                return false;
        }
    }

    public static bool OnlineEnabledForRetail
    {
        get
        {
            if (Initialize())
                return _instance._onlineEnabledForRetail;
            else
                return false;
        }
    }
}
