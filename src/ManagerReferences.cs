/*
 * Serves as a single settings asset that holds Addressables references to the game's manager and
 * library assets, and hands them out through static properties. Every static property goes through
 * Initialize, which loads the asset from Resources on first use and caches it in a static field.
 * The properties return AssetReferenceT handles, not loaded objects, so callers still load the
 * target assets through Addressables themselves. If no asset named "ManagerReferences" can be
 * loaded from a Resources folder, Initialize returns null and every property yields null because
 * of the null-conditional access.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// The menu entry's default file name matches the path Initialize loads. An asset saved under
/// another name, or outside a Resources folder, will not be found.
/// </summary>
[CreateAssetMenu(fileName = "ManagerReferences", menuName = "Custom/ManagerReferences asset")]
public class ManagerReferences : ScriptableObject
{
    /// <summary>
    /// Cached result of the Resources load, shared by all static properties. It stays null after a
    /// failed load, so the next property access tries the load again.
    /// </summary>
    private static ManagerReferences _instance;

    [SerializeField]
    protected AssetReferenceT<GGWPUNAnimationReferenceManager> _animationReferenceManagerReference = null;

    [SerializeField]
    protected AssetReferenceT<GlobalReferences> _globalReferencesAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<InputGlyphCollection> _inputglyphCollectionAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<VersusSettingsLibrary> _versusSettingsLibraryAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<GGWPUNWeaponReferenceManager> _WeaponReferenceManagerAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<PUNHatReferenceManager> _hatReferenceManagerAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<AchievementManager> _achievementManagerAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<StatManager> _statManagerAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<EntityTagCollection> _entityTagCollectionAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<FXSurfaceLibrary> _FXSurfaceLibraryAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<ZENMERENGlobalSettings> _globalSettingsAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<LevelCollection> _levelCollectionAssetReference = null;

    [SerializeField]
    protected AssetReferenceT<NetworkingVersion> _networkingVersionAssetReference = null;

    /// <summary>
    /// Each of these getters calls Initialize and then reads one serialized field. An unassigned
    /// field in the asset returns null, the same as a missing asset.
    /// </summary>
    public static AssetReferenceT<GGWPUNAnimationReferenceManager> AnimationReferenceManagerReference { get { return Initialize()?._animationReferenceManagerReference; } }
    public static AssetReferenceT<GlobalReferences> GlobalReferencesAssetReference { get { return Initialize()?._globalReferencesAssetReference; } }
    public static AssetReferenceT<InputGlyphCollection> InputglyphCollectionAssetReference { get { return Initialize()?._inputglyphCollectionAssetReference; } }
    public static AssetReferenceT<VersusSettingsLibrary> VersusSettingsLibraryAssetReference { get { return Initialize()?._versusSettingsLibraryAssetReference; } }
    public static AssetReferenceT<GGWPUNWeaponReferenceManager> WeaponReferenceManagerAssetReference { get { return Initialize()?._WeaponReferenceManagerAssetReference; } }
    public static AssetReferenceT<PUNHatReferenceManager> HatReferenceManagerAssetReference { get { return Initialize()?._hatReferenceManagerAssetReference; } }
    public static AssetReferenceT<AchievementManager> AchievementManagerAssetReference { get { return Initialize()?._achievementManagerAssetReference; } }
    public static AssetReferenceT<StatManager> StatManagerAssetReference { get { return Initialize()?._statManagerAssetReference; } }
    public static AssetReferenceT<EntityTagCollection> EntityTagCollectionAssetReference { get { return Initialize()?._entityTagCollectionAssetReference; } }
    public static AssetReferenceT<FXSurfaceLibrary> FXSurfaceLibraryAssetReference { get { return Initialize()?._FXSurfaceLibraryAssetReference; } }
    public static AssetReferenceT<ZENMERENGlobalSettings> GlobalSettingsAssetReference { get { return Initialize()?._globalSettingsAssetReference; } }
    public static AssetReferenceT<LevelCollection> LevelCollectionAssetReference { get { return Initialize()?._levelCollectionAssetReference; } }
    public static AssetReferenceT<NetworkingVersion> NetworkingVersionAssetReference { get { return Initialize()?._networkingVersionAssetReference; } }

    /// <summary>
    /// Loads lazily. Only the first call that finds the asset pays for Resources.Load, and later
    /// calls return the cached instance. Unity's overloaded null check also treats an unloaded or
    /// destroyed instance as null, so in that case the asset is loaded again.
    /// </summary>
    private static ManagerReferences Initialize()
    {
        if (_instance == null)
        {
            _instance = Resources.Load<ManagerReferences>("ManagerReferences");
        }
        return _instance;
    }
}
