/*
 * Holds the data for each level (LevelDescription) and a single asset listing campaign and versus
 * levels, default scenes and shared sound banks. The asset is loaded through AddressableUtility on
 * first static access and cached in _instance. Each static property calls Initialize first and
 * falls back to an empty list or null if loading yields nothing. Lookups by scene, asset GUID or
 * unique ID search the campaign list before the versus list, and they only see levels whose
 * DevOnly flag is cleared.
 */
using FMODUnity;
using SubjectNerd.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class LevelDescription
{
    //########## Level Details ##########
    [HeaderAttribute("Level Details")]
    public string UniqueID;
    public I2.Loc.LocalizedString LevelName;
    public I2.Loc.LocalizedString LevelDesc;
    public Sprite LevelThumbnail;
    //######## Level Descript. End ######

    //########## Level Stats ############
    [HeaderAttribute("Level Statistics")]
    public int TotalPickupCount;
    /// <summary>
    /// Read by GetLinkedLevel; when true, the next entry in the campaign list is treated as this
    /// level's follow-up.
    /// </summary>
    public bool LinkToNextLevel = false;
    //###### Level Statistics End ########

    
    //########## Cut Scene ##########
    [HeaderAttribute("Cutscene")]
    public List<Cutscene> PreLevelCutscenes = new List<Cutscene>();
    //###### Cut Scene End ##########

    //######## Option Other #########
    [HeaderAttribute("Build Settings")]
    public SceneReference Scene;
    public bool IncludeInDemo;
    /// <summary>
    /// Defaults to true, and CampaignLevels and VersusLevels skip such levels, so a new entry stays
    /// invisible to every lookup until this is cleared.
    /// </summary>
    public bool DevOnly = true;
    public bool EnabledInBuildSettings = true;
    //###### Option Other End #######

    public static implicit operator LevelDescription(string id)
    {
        // Lets a unique ID string stand in for a level; null, empty or unmatched IDs convert to
        // null.
        return LevelCollection.GetLevelFromUniqueID(id);
    }

    // Levels are migrating to use the below
    [HeaderAttribute("Audio")]
    [BankRef]
    public List<string> SoundBanks = new List<string>();
    [BankRef]
    public string MusicBank = "";
    // These fields are now deprecated, use the field MusicEventReference in the inspector
    [EventRef(MigrateTo = "MusicEventReference")]
    public string MusicEvent = "";
    [EventRef(MigrateTo = "LoopingAmbientReference")]
    public string LoopingAmbient = "";
    // These fields are used instead
    public EventReference MusicEventReference;
    public EventReference LoopingAmbientReference;
}

[CreateAssetMenu(fileName = "LevelCollection", menuName = "Custom/LevelCollection asset")]
public class LevelCollection : ScriptableObject
{
    private static LevelCollection _instance;

    //########## MainMenu Sound ##########
    [HeaderAttribute("MainMenu banks")]
    [BankRef]
    public List<string> MainMenuSoundBanksList = new List<string>();
    //###### MainMenu Sound End ###########

    //########## Always Sound ##########
    [HeaderAttribute("Reusable banks")]
    [BankRef]
    public List<string> SoundBanks = new List<string>();
    //###### Always Sound End ###########

    //########## LEVELS ##########
    [Reorderable]
    [HeaderAttribute("Levels")]
    [SerializeField]
    private List<LevelDescription> _campaignLevels = new List<LevelDescription>();

    [Reorderable]
    [SerializeField]
    private List<LevelDescription> _versusLevels = new List<LevelDescription>();

    [HeaderAttribute("Default scenes")]
    [SerializeField]
    private SceneReference _mainMenuScene;

    [SerializeField]
    private SceneReference _demoMenuScene;

    [SerializeField]
    private SceneReference _startScene;

    private static LevelCollection Initialize()
    {
        if(_instance == null)
        {
            // If the load yields null, _instance stays null and the next access tries again.
            _instance = AddressableUtility.InstantiateForceLoad<LevelCollection>(ManagerReferences.LevelCollectionAssetReference);
        }

        return _instance;
    }

    public static List<LevelDescription> VersusLevels
    {
        get
        {
            // Unity's object test treats a null instance as false, giving an empty list here.
            if (!Initialize()) return new List<LevelDescription>();
            // Builds a new filtered list on each access, so repeated calls redo the filter and
            // callers never hold the serialized list itself.
            return _instance?._versusLevels.Where(ld => !ld.DevOnly).ToList();
        }
    }

    public static List<LevelDescription> CampaignLevels
    {
        get
        {
            if (!Initialize()) return new List<LevelDescription>();
            return _instance?._campaignLevels.Where(ld => !ld.DevOnly).ToList();
        }
    }


    //##### LEVELS END #########

    public static SceneReference MainMenuScene
    {
        get
        {
            if (!Initialize()) return null;
            return _instance._mainMenuScene;
        }
    }

    public static SceneReference StartScene
    {
        get
        {
            if (!Initialize()) return null;
            return _instance._startScene;
        }
    }

    public static List<string> ReusableSoundBanks
    {
        get
        {
            if (!Initialize()) return null;
            return _instance.SoundBanks;
        }
    }

    public static List<string> MainMenuSoundBanks
    {
        get
        {
            if (!Initialize()) return null;
            return _instance.MainMenuSoundBanksList;
        }
    }

    public static LevelDescription GetNextCampaignLevel()
    {

        // If the active scene is not a listed campaign level, IndexOf gives -1 and the method
        // returns the first campaign level; with an empty list it returns null.
        int currentIndex = CampaignLevels.IndexOf(GetCurrentCampaignLevelDescription());

        if (currentIndex + 1 >= CampaignLevels.Count)
            return null;

        return CampaignLevels[currentIndex + 1];
    }

    public static LevelDescription GetLinkedLevel(LevelDescription levelDescription)
    {
        if (levelDescription.LinkToNextLevel == false) return null;

        // A level missing from the filtered campaign list, such as a versus level, gives -1 here,
        // so the first campaign level comes back.
        int currentIndex = CampaignLevels.IndexOf(levelDescription);

        if (currentIndex + 1 >= CampaignLevels.Count)
            return null;

        return CampaignLevels[currentIndex + 1];
    }

    public static LevelDescription GetCurrentCampaignLevelDescription()
    {
        return GetLevelFromSceneReference(GGWPUNLevelLoadManager.ActiveScene);
    }

    public static LevelDescription GetCurrentVersusLevelDescription()
    {
        // Uses the same lookup as the campaign variant, so it returns a matching level from either
        // list.
        return GetLevelFromSceneReference(GGWPUNLevelLoadManager.ActiveScene);
    }

    public static List<LevelDescription> GetUsedLevelCollection(bool versus)
    {
        if (versus) return VersusLevels;

        return CampaignLevels;
    }

    public static List<string> GetAllCampaignLevelNames()
    {
        List<string> levelNames = new List<string>();

        // Each LocalizedString goes into the list through its conversion to string.
        foreach (var levelDesc in CampaignLevels)
            levelNames.Add(levelDesc.LevelName);

        return levelNames;
    }

    public static LevelDescription GetLevelFromAssetGUID(string assetGUID, out LevelType levelType)
    {
        levelType = LevelType.None;

        // Matches on the scene's addressable asset GUID; a scene listed in both lists is reported
        // as Campaign because this search runs first.
        LevelDescription ld = CampaignLevels.FirstOrDefault(levelDesc => levelDesc.Scene.SceneAssetReference.AssetGUID == assetGUID);

        if (ld != null)
        {
            levelType = LevelType.Campaign;
            return ld;
        }

        ld = VersusLevels.FirstOrDefault(levelDesc => levelDesc.Scene.SceneAssetReference.AssetGUID == assetGUID);

        if (ld != null)
            levelType = LevelType.Versus;

        return ld;
    }

    public static LevelDescription GetLevelFromSceneReference(SceneReference reference)
    {
        LevelType levelType;

        return GetLevelFromSceneReference(reference, out levelType);
    }

    public static LevelDescription GetLevelFromSceneReference(SceneReference reference, out LevelType levelType)
    {
        levelType = LevelType.None;

        // Null or invalid references give null, with levelType left at None.
        if (reference == null || ! reference.IsValid)
            return null;

        return GetLevelFromAssetGUID(reference.SceneAssetReference.AssetGUID, out levelType);
    }

    public static LevelDescription GetLevelFromUniqueID(string ID)
    {
        if (String.IsNullOrEmpty(ID))
            return null;

        // Find returns the first level with this ID, so duplicate IDs resolve to the earlier
        // entry, campaign before versus.
        LevelDescription ld = CampaignLevels.Find(levelDesc => levelDesc.UniqueID == ID);

        if (ld == null)
            ld = VersusLevels.Find(levelDesc => levelDesc.UniqueID == ID);

        return ld;
    }
}
