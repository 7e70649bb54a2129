/*
 * Declares the game's shared vocabulary: enums, small serializable structs, interfaces and
 * constant tables that carry no behaviour of their own. Other code uses them to pick modes, label
 * data and pass values around. Many enums set explicit numbers or use powers of two, so code and
 * serialized data depend on their numeric values, not on their order. The networking classes hold
 * fixed byte codes and short string keys, so editing one changes what is sent and looked up.
 */
using UnityEngine;

using System;

using I2.Loc;

using Spine.Unity;


public struct AdditionalFocusDescription
{
    public MonoBehaviour Source;
    public Bounds Bounds;
    public bool PostPlayerPriority;
}

public enum AimSmoothingMethod
{
    SmoothDamp,
    SmoothLerp,
    NoSmoothing,
}

public enum AnimationStateType
{
    Firing,
    Reload,
    Stumble,
    Death,
}

public enum AudioTypes
{
    Master,
    Music,
    Effects,
    Background,
    Voice,
}

public enum AvailableRegions
{
    best,
    eu,
    us,
    asia,
    za,
    sa,
}

public enum BodyPart
{
    None,
    Feet,
    Body,
    Head,
}


[Serializable]
public enum CharacterClanId
{
    Clan_BadMoons,
    Clan_Goffs,
    Clan_DeathSkullz,
    Clan_EvilSunz,
    /// <summary>
    /// Count is set to -1, so it lies outside the 0 to 3 range the four clans take and isn't the
    /// number of clans.
    /// </summary>
    Count = -1,
}

[Serializable]
public enum CharacterClassId
{
    StormBoy,
    FlashGit,
    WeirdBoy,
    BeastSnagga,
}

public enum ColliderType
{
    Capsule,
    Box,
}

public enum CustomEvents
{
    Movement,
    PlayerDeath,
    PlayerDamage,
    WeaponSwap,
    EnemyDeath,
    SpecialAbilityUsed,
    WaaaghTriggered,
    LevelSectionComplete,
    DashUsed,
}


public enum CustomPlayerProperty
{
    FINISHED_LOADING,
    CLEANING_INSTANTIATE_OBJECTS,
    PREPARING_CUTSCENE,
    CUTSCENE_PLAYING,
    SKIP_CUTSCENE_VOTE,
    WAITING_TO_LOAD_LEVEL,
}

public enum DamageZoneDirection
{
    AwayFromPoint,
    TowardsPoint,
    InDirection,
}

public enum DebugInformationDrawType
{
    NoInformation,
    OnSelected,
    Always,
}

public enum Difficulty
{
    Easy,
    Normal,
    Hard,
}

public enum Difficulty_Internal
{
    /// <summary>
    /// Easy through Hard keep the numbers 0 to 2 that Difficulty gives them, so a Difficulty value
    /// casts straight to the matching entry here. Base sits below them at -1, and Ultra at 3 has no
    /// Difficulty counterpart.
    /// </summary>
    Base     = -1,
    Easy     =  0,
    Normal   =  1,
    Hard     =  2,
    Ultra    =  3,
}

[Serializable]
public enum Direction
{
    /// <summary>
    /// Each direction is a separate bit, so directions can be OR-ed together, e.g. ED_Up | ED_Right
    /// = 9. Without a Flags attribute, ToString prints such a combination as its number.
    /// </summary>
    ED_None = 0,
    ED_Up = 1,
    ED_Down = 2,
    ED_Left = 4,
    ED_Right = 8,
}

[Serializable]
public enum EDamageType
{
    EDT_Physical,
    EDT_Fire,
    EDT_Shock,
    EDT_Acid,
    NONE,
}

public enum EdgeModifierType
{
    None   = 0,
    /// <summary>
    /// Weight is given 50 while Block and Stop take 1 and 2, so Weight's numeric value sorts after
    /// both of them even though it is declared first.
    /// </summary>
    Weight = 50,
    Block  = 1,
    Stop   = 2,
}

public enum EdgeType
{
    /// <summary>
    /// Numbering starts at 1 and the later members count up from there: Jump is 2, Walk_Tiny 3,
    /// Walk_Small 4, Walk_Medium 5, Walk_Big 6, Walk_All 7 and Proxy 8. No member has the value 0,
    /// which is what default(EdgeType) produces.
    /// </summary>
    DropDown = 1,
    Jump,

    Walk_Tiny,
    Walk_Small,
    Walk_Medium,
    Walk_Big,
    Walk_All,

    Proxy,
}

public enum EntitySizeType
{
    Tiny,
    Small,
    Medium,
    Big,
}

[Serializable]
public enum EntityTeam
{
    /// <summary>
    /// Teams are powers of two, so a set of teams fits in one int mask, e.g. Players | Enemies = 6,
    /// and a team is in a mask when the bitwise AND of the two is non-zero.
    /// </summary>
    ET_TEAM_0_Environment = 1,
    ET_TEAM_1_Players     = 2,
    ET_TEAM_2_Enemies     = 4,
    ET_TEAM_3             = 8,
    ET_TEAM_4             = 16
}

public enum FSMPlayerTargets
{
    TriggeredPlayer,
    LocalPlayers,
    AllPlayers,
}

public enum FXImpactProjectileType
{
    /// <summary>
    /// Values are fixed explicitly, so the declaration order here doesn't match the numeric order 0
    /// to 6. Stored numbers keep their meaning if members are moved.
    /// </summary>
    Fire            = 4,
    Electric        = 5,
    Laser           = 3,
    ExplosiveBullet = 1,
    NormalBullet    = 0,
    RocketBullet    = 2,
    Force           = 6,
}

public enum FXImpactType
{
    NormalImpact  = 1,
    /// <summary>
    /// CriticalImpact takes 0, so it is the value an uninitialized FXImpactType field holds, not
    /// NormalImpact.
    /// </summary>
    CriticalImpact = 0,
}

public enum FXSurfaceType
{
	/// <summary>
	/// Every surface has a fixed number, so serialized surface settings keep their meaning if
	/// members are reordered. Custom at 0 is what an unset field holds.
	/// </summary>
	Custom = 0,
	Default = 1,
	Metal = 2,
	Wood = 3,
	Stone = 4,
	Glass = 5,
	Liquid = 6,
	Flesh = 7,
	Electrical = 8,
	Steam = 9,
	Dirt = 10,
	Concrete = 11,
	Rock = 12,
	Grate = 13,
	Planks = 14,
    EnergyShield = 15,
}

public enum FootstepEventType
{
    Generic,
    Left,
    Right,
}

public enum FramerateSetting
{
    /// <summary>
    /// Custom is 0 and so is the default value. Unlimited uses -1, below every other member.
    /// </summary>
    Custom    = 0,
    Low       = 30,
    Base      = 60,
    High      = 144,
    Unlimited = -1,
}

/// <summary>
/// The event codes are bytes and must stay distinct, since events of this kind can only be told
/// apart by their value.
/// </summary>
public static class ZENMERENNetworkingDefines
{
    // Events
    public const byte Event_LoadLevel = 1;
    public const byte Event_ReturnToLobby = 2;
    public const byte Event_VersusSettingsSync = 3;
}


/// <summary>
/// The room property keys are two-character strings from C0 to C6. Each one must stay distinct and
/// unchanged wherever a property is written or read under it.
/// </summary>
public static class ZENMERENRoomPropertyDefines
{
    public const string DISPLAY_NAME        = "C0";
    public const string VERSION             = "C1";

    public const string PLATFORM            = "C2";

    public const string CURRENTLEVEL        = "C3";
    public const string CURRENTCHECKPOINT   = "C4";

    public const string CURRENTGAMEMODE     = "C5";

    public const string GAMESTATUS          = "C6";
}


public enum GameModeType
{
    /// <summary>
    /// CAMPAIGN is the only member and takes the value 0.
    /// </summary>
    CAMPAIGN = 0,
}

public enum GameModeFilterSetting
{
    All,
    Campaign,
    Versus,
}

public interface IGridObject
{
    void OnGridUpdate();
}

public interface IImplementResetting
{
    void ResetForReuse();
    void ForceAwake();
    void ForceStart();
}

public interface IOwnedEntityUI
{
    CoreEntity Owner { get; set; }

    void SetOwner(CoreEntity owner);
    void UnlinkOwner();
}

public interface ISettingsControl
{
    public void RevertValue();
    public void ResetValue();
    public void ApplyValue();
    public void OnAppliedConfirmed();
}

public enum InformationBarPosition
{
    Top,
    Bottom,
}

[Serializable]
public struct LaserBeamDescription
{
    public GameObject LaserBeamPrefab;
    public Vector2 LaserBeamOffset;
}

public enum LeaderboardTypes
{
    Kills,
    PlayTime,
}

public enum LevelType
{
    None,
    Campaign,
    Versus,
    MainMenu,
}

public enum LoadingType
{
    Default,
    LoadingScene,
    JoiningRoom,
}


public enum MeleeImpactType
{
    /// <summary>
    /// None is set to -1, so SharpSmall takes 0 and becomes the default value, and the later
    /// members follow as 1 to 5.
    /// </summary>
    None = -1,
    SharpSmall,
    SharpMedium,
    SharpLarge,
    BluntSmall,
    BluntMedium,
    BluntLarge,
}

[Serializable]
public struct MessageBoxDescriptionOneOption
{
    public LocalizedString Title;
    public LocalizedString Message;
    public LocalizedString Confirm;
}

[Serializable]
public struct MessageBoxDescriptionTwoOptions
{
    public LocalizedString Title;
    public LocalizedString Message;
    public LocalizedString Confirm;
    public LocalizedString Cancel;
}

public enum MusicState
{
    None,
    Neutral,
    Intense,
    Combat,
    Waaagh,
}

[Serializable]
public enum NetworkFilter
{
    Local,
    Online,
    LocalAndOnline,
}

public enum NodeType
{
    None,
    Hideable,
    Live,
    Stairs,
    Crouch,
    All,
}

[Serializable]
public struct OrthoSizeOverride
{
    public float MinOrthoSize;
    public float MaxOrthoSize;

    public int Priority;
}

public enum PathResult
{
    Succeeded,
    Delayed,
    Failed,
}

public static class PhotonPlayerPropertyDefines
{
    public const string XUID = "XUID"; // XUID is a 64-bit identifier used by microsoft that identify a player
}

public enum PlayMakerPhotonVarTypes
{
    Bool,
    Int,
    Float,
    String,
    Vector2,
    Vector3,
    Quaternion,
    Rect,
    Color,
    Enum,
}

public enum ProfileTab
{
    Achievements,
    Stats,
    Hats,
    Leaderboard,
}

public enum ReachDirection
{
    None,
    Left,
    Right,
}

[Serializable]
public enum RotationType
{
    FixedRotation,
    MatchedParentRotation,
    SpawnOffsetDirection,
    RandomDirection,
}

[Serializable]
public enum SalvoTypeEnum
{
    Duration,
    Shotcount,
}

public enum SceneAutoloadStyle
{
    No_Override,
    Force_Load_Level,
    Force_Override_position,
}

[Serializable]
public struct SkinPair
{
    /// <summary>
    /// With defaultAsEmptyString set to true, the Spine skin picker in the inspector shows its
    /// default choice as an empty string.
    /// </summary>
    [SpineSkin(defaultAsEmptyString = true)] public string Left;
    [SpineSkin(defaultAsEmptyString = true)] public string Right;
}

[Serializable]
public struct SkinSet
{
    [Header("Base Skins")]
    public FacedSkin BodySkin;

    [Header("Death")]
    public FacedSkin DeadSkin;

    /// <summary>
    /// The skin picker looks up skeleton data through the member named LinkedDataAsset. When it
    /// finds none, fallbackToTextField turns the field into plain text entry.
    /// </summary>
    [SpineSkin(defaultAsEmptyString = false, dataField = "LinkedDataAsset", fallbackToTextField = true)]
    public string DismemberedSkin;

    [SpineSkin(defaultAsEmptyString = false, dataField = "LinkedDataAsset", fallbackToTextField = true)]
    public string BurntSkin;

    [Header("Miscelaneous")]
    public FacedSkin AdditionalSkin;
    public FacedSkin AdditionalSkinDeath;

    [SpineSkin(defaultAsEmptyString = false, dataField = "LinkedDataAsset", fallbackToTextField = true)]
    public string HatSkin;
}

[Serializable]
public enum SkinSlot
{
    Slot_Body,
    Slot_Additional,
    Slot_Weapon_0,
    Slot_Weapon_1,
    Slot_Weapon_2,
    Slot_Hat,
}

public enum SliderOptions
{
    CustomFramerate,
    MouseSensitivity,
    CameraShakeIntensity,
    ControllerVibrationIntensity,
}

public enum SpawnPositionMethodEnum
{
    Transform,
    Impact,
    None,
}

public enum SpawnRotationMethodEnum
{
    Transform,
    FacingDirection,
    Impact,
    None,
}


public enum StartingFacingDirection
{
    /// <summary>
    /// The values are -1 and 1, so a facing can be multiplied in as a sign, e.g. an x offset of 2
    /// becomes -2 when facing Left.
    /// </summary>
    Left  = -1,
    Right =  1,
}

public struct SteamLeaderboardEntry
{
    public int Position;
    public string Username;
    public int Score;
}

[Serializable]
public enum TagFilterSetting
{
    MustHaveOne,
    CantHaveAny,
}

public enum TagTarget
{
    Source,
    Target,
    Context,
}

public enum ToggleOptions
{
    Subtitles,
    Gore,

    Vsync,
    Fps,

    AimAssist,
    HorizontalAimSnap,
}

public enum VersusMode
{
    /// <summary>
    /// None is 0, so an unset VersusMode means no versus mode.
    /// </summary>
    None = 0,
    DeathMatch = 1,
    KingOfTheHill = 2,
    Juggernaut = 3,
}

public enum Versus_Kills
{
    One       = 1,
    Two       = 2,
    Three     = 3,
    Five      = 5,
    Ten       = 10,
    /// <summary>
    /// Each limit's value is the count its name spells out, and Unlimited uses -1 to fall outside
    /// that range.
    /// </summary>
    Unlimited = -1
}

public enum Versus_Lives
{
    One       = 1,
    Two       = 2,
    Three     = 3,
    Five      = 5,
    Ten       = 10,
    Unlimited = -1
}

public enum Versus_MaxScore
{
    Twenty_Points  = 20,
    Thirty_Points  = 30,
    Fourty_Points  = 40,
    Fifty_Points   = 50,
    Sixty_Points   = 60,
    Ninety_Points  = 90,
    HundredTwenty_Points = 120,
    /// <summary>
    /// Unlimited is -1, below every real score limit from 20 to 120.
    /// </summary>
    Unlimited = -1
}

public enum Versus_MaxTime
{
    Twenty_Seconds    = 20,
    Thirty_Seconds    = 30,
    Fourty_Seconds    = 40,
    Fifty_Seconds     = 50,
    One_Minute        = 60,
    One_Minute_Thirty = 90,
    Two_Minutes       = 120,
    /// <summary>
    /// Time values are in seconds, e.g. One_Minute_Thirty is 90, and Unlimited is -1.
    /// </summary>
    Unlimited = -1,
}

public enum Versus_Time
{
    One_Minute  = 60,
    Two_Minutes = 120,
    Three_Minutes = 180,
    Four_Minutes = 240,
    Five_Minutes = 300,
    /// <summary>
    /// Time values are in seconds, e.g. Ten_Minutes is 600, and Unlimited is -1.
    /// </summary>
    Ten_Minutes = 600,
    Unlimited = -1
}

[Flags]
public enum VoiceEvents
{
    /// <summary>
    /// Each event is its own bit, so several events fit in one value, e.g. Jump | Landed = 24. A
    /// single event is tested with HasFlag or a bitwise AND.
    /// </summary>
    ActiveTypeEffect = 1,
    TakeDamage       = 4,
    Jump             = 8,
    Landed           = 16,
    Knockback        = 32,
    Kill             = 64,
    DealDamage       = 128,
    Pickup           = 256,
    Waaagh           = 512,
    Death            = 1024,
    Alert            = 2048,
    WeaponSwap       = 4096,
    Dash             = 8192,
    Reload           = 16384,
    Cheer            = 32768,
}

public enum WeaponActionType : byte
{
    /// <summary>
    /// The byte base type keeps each action at one byte, and Invalid at 0 is what an unset value
    /// holds.
    /// </summary>
    Invalid              = 0,
    Firing               = 1,
    StopFiring           = 2,
    DisableWeapon        = 3,
    EquipWeapon          = 4,
    StartReloading       = 5,
    UpdateWeaponModifier = 6,
}
