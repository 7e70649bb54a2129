/*
 * Holds serialized references to prefabs, windows, message box descriptions, localized strings and
 * dictionaries that the rest of the game reads through static properties. Initialize loads the
 * single asset on first use through AddressableUtility, from the reference held by
 * ManagerReferences, and caches it in _instance; each static getter calls it before reading its
 * field. While no asset is loaded, most getters give null or a default value instead of a field,
 * and a later call tries the load again. The values are set on the asset in the inspector, grouped
 * by the Header attributes.
 */
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A class that references various game objects or prefabs.
/// The single instance is loaded through the addressable asset reference held by ManagerReferences
/// </summary>
[CreateAssetMenu(fileName = "GlobalReferences", menuName = "Custom/GlobalReferences asset")]
public class GlobalReferences : ScriptableObject
{
    /// <summary>
    /// Cached loaded asset; it stays null until a load succeeds, which is why most getters guard
    /// against it.
    /// </summary>
    private static GlobalReferences _instance;

    /// <summary>
    /// Prefabs that other managers instantiate; GameManager.CreateGame instantiates the game
    /// manager prefab and SpawnLocalPlayer uses the player prefab.
    /// </summary>
    [SerializeField] private GameManager _gameManagerPrefab;
    [SerializeField] private GameCamera _gameCameraPrefab;
    [SerializeField] private ZENMERENPlayer _playerToSpawn;
    [SerializeField] private GameObject _cameraPlayerToSpawn;
    [SerializeField] private InputManager _inputManagerPrefab;
    [SerializeField] private QFSW.QC.QuantumConsole _quantumConsole;
    [SerializeField] private GameObject _playMakerPhotonProxyPrefab;

    [Header("UI")]
    [SerializeField] private Canvas _canvasPrefab;
    [SerializeField] private RewiredEventSystem _eventSystemPrefab;

    [Header("Pause menu windows")]
    [SerializeField] private UIWindow _defaultPauseWindowPrefab;
    [SerializeField] private UIWindow _demoPauseWindowPrefab;
    [SerializeField] private UIWindow _conventionDemoPauseWindowPrefab;
    [SerializeField] private UIWindow _versusPauseWindowPrefab;
    [SerializeField] private UIWindow _defaultStoreWindowPrefab;
    [SerializeField] private MessageBox _defaultMessageBoxPrefab;
    [SerializeField] private GameObject _defaultPopUpPrefab;
    /// <summary>
    /// The initializer only supplies the value for a newly created asset; a value saved on the
    /// asset replaces it.
    /// </summary>
    [SerializeField] private string _pauseWindowName = "PauseWindow";
    [SerializeField] private MessageBoxDescriptionTwoOptions _hotJoinMessageBoxDescription;
    [SerializeField] private MessageBoxDescriptionOneOption _genericConnectionFailMessage;
    [SerializeField] private MessageBoxDescriptionOneOption _kickedByHostFailMessage;
    [SerializeField] private MessageBoxDescriptionOneOption _connectionTimeoutErrorMessage;
    [SerializeField] private MessageBoxDescriptionOneOption _roomFullErrorMessage;


    [Header("Main menu windows")]
    [SerializeField] private UIWindow _defaultMainMenuWindow;
    [SerializeField] private UIWindow _demoMainMenuWindow;
    [SerializeField] private UIWindow _conventionDemoMainMenuWindow;

    [Header("Thank you windows")]
    [SerializeField] private UIWindow _thankYouWindow;
    [SerializeField] private UIWindow _demoThankYouWindow;
    [SerializeField] private UIWindow _conventionDemoThankYouWindow;

    [Header("HUD")]
    [SerializeField] private WeaponWheelWindow _weaponWheelWindowPrefab;
    [SerializeField] private GameObject _defaultEncounterUIPrefab;

    [Header("Cursor")]
    [SerializeField] private Texture2D _menuCursor;
    /// <summary>
    /// Zero unless the asset sets another value; the getter also returns zero when no asset is
    /// loaded.
    /// </summary>
    [SerializeField] private Vector2 _menuCursorHotspot = Vector2.zero;

    [Header("Lobby windows")]
    [SerializeField] private UIWindow _defaultOfflineCampaignLobby;
    [SerializeField] private UIWindow _defaultOfflineCampaignDemoLobby;
    [SerializeField] private UIWindow _defaultOfflineCampaignConventionDemoLobby;

    [SerializeField] private UIWindow _defaultOnlineCampaignLobby;
    [SerializeField] private UIWindow _defaultOnlineCampaignDemoLobby;
    [SerializeField] private UIWindow _defaultOfflineVersusLobby;
    [SerializeField] private UIWindow _defaultOnlineVersusLobby;

    [Header("Xbox windows")]
    [SerializeField] private UIWindow _signInWindow;

    [Header("Player info cards")]
    [SerializeField] private GameObject _defaultPlayerCard;
    [SerializeField] private I2.Loc.LocalizedString _respawnMessage = null;
    [SerializeField] private I2.Loc.LocalizedString _waitForRespawnMessage = null;
    [SerializeField] private GameObject _defaultTutorialInformationCard;
    [SerializeField] private GameObject _defaultInteractionInformationCard;

    [SerializeField] private I2.Loc.LocalizedString _defaultWaitingForPlayersText = null;

    [Header("Class Descriptions")]
    [SerializeField] private CharacterClassDictionary _characterClasses = new CharacterClassDictionary();
    /// <summary>
    /// A newly created asset starts with a single StormBoy entry that has no description assigned
    /// yet.
    /// </summary>
    [SerializeField] private CharacterClassDictionary _demoCharacterClasses = new CharacterClassDictionary() { { CharacterClassId.StormBoy, null } };

    [Header("Clan Descriptions")]
    [SerializeField] private CharacterClanDescriptionDictionary _characterClanDescriptions = new CharacterClanDescriptionDictionary();

    [Header("Loading messages")]
    [SerializeField] private I2.Loc.LocalizedString _prepareLevelLoad = null;
    [SerializeField] private I2.Loc.LocalizedString _cleanup = null;
    [SerializeField] private I2.Loc.LocalizedString _loadAndSync = null;
    [SerializeField] private I2.Loc.LocalizedString _generatingPrefabPool = null;
    [SerializeField] private I2.Loc.LocalizedString _waitingForHostResponse = null;

    public static GlobalReferences Initialize()
    {
        // Loading is attempted only while nothing is cached, so the asset reference is resolved
        // once per run unless the load gave null.
        if (_instance == null)
        {
            // Whatever the load returns is stored, and a null result leaves the next call to try
            // again.
            _instance = AddressableUtility.InstantiateForceLoad<GlobalReferences>(ManagerReferences.GlobalReferencesAssetReference);
        }

        // Returning the instance lets callers test it directly, as the loading message getters do
        // with the bool conversion.
        return _instance;
    }

    /// <summary>
    /// GameManager.CreateGame instantiates the prefab returned here.
    /// </summary>
    public static GameManager GameManagerPrefab
    {
        get 
        { 
            Initialize();
            // The null-conditional yields null instead of throwing when no asset could be loaded;
            // the other reference-typed getters follow the same pattern.
            return _instance?._gameManagerPrefab; 
        }
    }

    public static GameCamera GameCameraPrefab 
    {
        get
        {
            Initialize();
            return _instance?._gameCameraPrefab;
        }
    }

    /// <summary>
    /// GameManager.SpawnLocalPlayer passes this prefab to its networked instantiate call.
    /// </summary>
    public static ZENMERENPlayer PlayerToSpawn 
    {
        get
        {
            Initialize();
            return _instance?._playerToSpawn;
        }
    }

    public static GameObject CameraPlayerToSpawn
    {
        get
        {
            Initialize();
            return _instance?._cameraPlayerToSpawn;
        }
    }

    public static InputManager InputManagerPrefab 
    {
        get 
        { 
            Initialize();
            return _instance?._inputManagerPrefab; 
        }
    }

    public static QFSW.QC.QuantumConsole QuantumConsole
    {
        get
        {
            Initialize();
            return _instance?._quantumConsole;
        }
    }

    public static GameObject PlayMakerPhotonProxyPrefab
    {
        get 
        { 
            Initialize();
            return _instance?._playMakerPhotonProxyPrefab; 
        }
    }

    public static Canvas CanvasPrefab
    {
        get
        {
            Initialize();
            return _instance?._canvasPrefab;
        }
    }

    public static RewiredEventSystem EventSystemPrefab 
    {
        get 
        { 
            Initialize();
            return _instance?._eventSystemPrefab; 
        }
    }

    public static UIWindow DefaultPauseWindowPrefab
    {
        get
        {
            Initialize();
            return _instance?._defaultPauseWindowPrefab;
        }
    }

    public static UIWindow VersusPauseWindowPrefab
    {
        get
        {
            Initialize();
            return _instance?._versusPauseWindowPrefab;
        }
    }

    public static UIWindow DefaultStoreWindowPrefab
    {
        get
        {
            Initialize();
            return _instance?._defaultStoreWindowPrefab;
        }
    }

    public static MessageBox DefaultMessageBoxPrefab
    {
        get
        {
            Initialize();
            return _instance?._defaultMessageBoxPrefab;
        }
    }

    public static GameObject DefaultPopUpPrefab
    {
        get
        {
            Initialize();
            return _instance?._defaultPopUpPrefab;
        }
    }

    public static string PauseWindowName
    {
        // When no asset is loaded this gives null, not the serialized default name.
        get
        {
            Initialize();
            return _instance?._pauseWindowName;
        }
    }

    public static MessageBoxDescriptionTwoOptions HotJoinMessageBoxDescription
    {
        get
        {
            Initialize();
            // The ternary with Unity's bool conversion lets these description getters give default
            // when nothing is loaded.
            return _instance ? _instance._hotJoinMessageBoxDescription : default;
        }
    }

    public static MessageBoxDescriptionOneOption GenericConnectionFailMessage
    {
        get
        {
            Initialize();
            return _instance ? _instance._genericConnectionFailMessage : default;
        }
    }

    public static MessageBoxDescriptionOneOption KickedByHostFailMessage
    {
        get
        {
            Initialize();
            return _instance ? _instance._kickedByHostFailMessage : default;
        }
    }

    public static MessageBoxDescriptionOneOption ConnectionTimeoutErrorMessage
    {
        get
        {
            Initialize();
            return _instance ? _instance._connectionTimeoutErrorMessage : default;
        }
    }

    public static MessageBoxDescriptionOneOption RoomFullErrorMessage
    {
        get
        {
            Initialize();
            return _instance ? _instance._roomFullErrorMessage : default;
        }
    }

    public static UIWindow DefaultMainMenuWindow
    {
        get
        {
            Initialize();
            return _instance?._defaultMainMenuWindow;
        }
    }

    public static UIWindow ThankYouWindow
    {
        get
        {
            Initialize();
            return _instance?._thankYouWindow;
        }
    }

    public static UIWindow DefaultOfflineCampaignLobby
    {
        get
        {
            Initialize();
            return _instance?._defaultOfflineCampaignLobby;
        }
    }

    public static WeaponWheelWindow WeaponWheelWindowPrefab
    {
        get
        {
            Initialize();
            return _instance?._weaponWheelWindowPrefab;
        }
    }

    /// <summary>
    /// EncounterManager.StartEncounter uses this prefab when it is given no encounter UI of its
    /// own.
    /// </summary>
    public static GameObject DefaultEncounterUIPrefab
    {
        get
        {
            Initialize();
            return _instance?._defaultEncounterUIPrefab;
        }
    }

    public static Texture2D MenuCursor 
    { 
        get 
        { 
            Initialize();
            return _instance?._menuCursor; 
        }
    }

    public static Vector2 MenuCursorHotspot
    {
        get 
        {
            Initialize();
            // A null-conditional cannot yield a plain Vector2, so the bool test picks Vector2.zero
            // when no asset is loaded.
            return _instance ? _instance._menuCursorHotspot : Vector2.zero; 
        }
    }

    public static UIWindow DefaultOnlineCampaignLobby
    {
        get
        {
            Initialize();
            return _instance?._defaultOnlineCampaignLobby;
        }
    }

    public static UIWindow DefaultOfflineVersusLobby
    {
        get
        {
            Initialize();
            return _instance?._defaultOfflineVersusLobby;
        }
    }

    public static UIWindow DefaultOnlineVersusLobby
    {
        get
        {
            Initialize();
            return _instance?._defaultOnlineVersusLobby;
        }
    }

    public static UIWindow SignInWindow
    {
        get
        {
            Initialize();
            return _instance?._signInWindow;
        }
    }

    public static GameObject DefaultPlayerCard
    {
        get
        {
            Initialize();
            return _instance?._defaultPlayerCard;
        }
    }

    public static I2.Loc.LocalizedString RespawnMessage
    {
        get
        {
            Initialize();
            return _instance._respawnMessage;
        }
    }

    public static I2.Loc.LocalizedString WaitForRespawnMessage
    {
        get
        {
            Initialize();
            return _instance._waitForRespawnMessage;
        }
    }

    public static GameObject DefaultInteractionInformationCard
    {
        get
        {
            Initialize();
            return _instance?._defaultInteractionInformationCard;
        }
    }

    public static I2.Loc.LocalizedString DefaultWaitingForPlayersText
    {
        get
        {
            Initialize();
            // Falls back to default for the waiting text when no asset is loaded.
            return _instance ? _instance._defaultWaitingForPlayersText : default;
        }
    }

    public static CharacterClassDictionary CharacterClasses
    {
        get
        {
            Initialize();
            return _instance?._characterClasses;
        }
    }

    public static CharacterClanDescriptionDictionary CharacterClanDescriptions
    {
        get
        {
            Initialize();
            // Gives null when no asset is loaded, so callers must check before looking up a clan.
            return _instance?._characterClanDescriptions;
        }
    }

    public static I2.Loc.LocalizedString PrepareLevelLoad
    {
        get
        {
            // Initialize's result is tested with the bool conversion, so a failed load yields
            // default instead of reading a field.
            return (Initialize()) ? _instance._prepareLevelLoad : default;
        }
    }

    public static I2.Loc.LocalizedString Cleanup
    {
        get
        {
            return (Initialize()) ? _instance._cleanup : default;
        }
    }

    public static I2.Loc.LocalizedString LoadAndSync
    {
        get
        {
            return (Initialize()) ? _instance._loadAndSync : default;
        }
    }

    public static I2.Loc.LocalizedString GeneratingPrefabPool
    {
        get
        {
            return (Initialize()) ? _instance._generatingPrefabPool : default;
        }
    }

    public static I2.Loc.LocalizedString WaitingForHostResponse
    {
        get
        {
            // Follows the same guarded pattern as the other loading messages.
            return (Initialize()) ? _instance._waitingForHostResponse : default;
        }
    }
}
