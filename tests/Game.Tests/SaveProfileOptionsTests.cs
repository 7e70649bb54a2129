using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

/// <summary>
/// Issue 12: the save data store, profile progress, reset, game selection and options, through the
/// game's own classes on the engine stand-in.
/// </summary>
public class SaveProfileOptionsTests : GameTest
{
    private static readonly string SavePath = Path.Combine(DataPath, "savedData.sav");

    private readonly LevelDescription _level1 = Level("level-1");
    private readonly LevelDescription _level2 = Level("level-2");
    private readonly LevelDescription _versus1 = Level("versus-1");
    private readonly LevelDescription _versus2 = Level("versus-2");
    private readonly Weapon _startingShoota;
    private readonly Weapon _boughtSlugga;
    private readonly HatDescription _startingHat;
    private readonly HatDescription _boughtHat;

    public SaveProfileOptionsTests()
    {
        _startingShoota = MakeWeapon("shoota", 101, WeaponCategory.Shoota);
        _boughtSlugga = MakeWeapon("slugga", 202, WeaponCategory.Slugga);
        _startingHat = MakeHat(0);
        _boughtHat = MakeHat(1);

        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        SetField(levels, "_campaignLevels", new List<LevelDescription> { _level1, _level2 });
        SetField(levels, "_versusLevels", new List<LevelDescription> { _versus1, _versus2 });

        ZENMERENGlobalSettings settings = ScriptableObject.CreateInstance<ZENMERENGlobalSettings>();
        SetField(settings, "_unlockedStartingWeapons", new List<Weapon> { _startingShoota });
        SetField(settings, "_unlockedStartingHats", new List<HatDescription> { _startingHat });

        GGWPUNWeaponReferenceManager weapons = ScriptableObject.CreateInstance<GGWPUNWeaponReferenceManager>();
        GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary weaponReferences = new GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary();
        foreach (Weapon weapon in new[] { _startingShoota, _boughtSlugga })
        {
            weaponReferences[weapon.UniqueHash] = new GGWPUNWeaponReferenceManager.WeaponDescription { WeaponCategory = weapon.Category, AssetReference = new AssetReferenceT<Weapon>(weapon.name) };
            AddressablesStandIn.Register(weapon.name, weapon);
        }
        SetField(weapons, "_dicWeaponReferences", weaponReferences);

        PUNHatReferenceManager hats = ScriptableObject.CreateInstance<PUNHatReferenceManager>();
        SetField(hats, "_collection", new List<HatDescription> { _startingHat, _boughtHat });

        ManagerReferences references = ScriptableObject.CreateInstance<ManagerReferences>();
        Reference(references, "_levelCollectionAssetReference", "LevelCollection", levels);
        Reference(references, "_globalSettingsAssetReference", "GlobalSettings", settings);
        Reference(references, "_WeaponReferenceManagerAssetReference", "WeaponReferences", weapons);
        Reference(references, "_hatReferenceManagerAssetReference", "HatReferences", hats);
        Reference(references, "_achievementManagerAssetReference", "AchievementManager", ScriptableObject.CreateInstance<AchievementManager>());
        Reference(references, "_statManagerAssetReference", "StatManager", ScriptableObject.CreateInstance<StatManager>());
        Reference(references, "_versusSettingsLibraryAssetReference", "VersusSettingsLibrary", ScriptableObject.CreateInstance<VersusSettingsLibrary>());
        Reference(references, "_globalReferencesAssetReference", "GlobalReferences", ScriptableObject.CreateInstance<GlobalReferences>());
        ResourcesStandIn.Register("ManagerReferences", references);

        GameSettings.IsVersus = false;
        NewStart();
    }

    // ---------- 1. Save data store ----------

    [Fact]
    public void SaveData_WrittenValuesComeBackFromTheFileOnTheNextStart()
    {
        Assert.True(File.Exists(SavePath));
        SaveData.SetInt("Lives", 3);
        SaveData.SetFloat("Volume", 0.25f);
        SaveData.SetString("Name", "Gork");
        SaveData.SetBool("Flag", false);
        SaveData.WriteSaveData();

        NewStart();

        Assert.Equal(3, SaveData.GetInt("Lives", -1));
        Assert.Equal(0.25f, SaveData.GetFloat("Volume", -1));
        Assert.Equal("Gork", SaveData.GetString("Name", "none"));
        Assert.False(SaveData.GetBool("Flag", true));
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(3, true)]
    [InlineData(2, false)]
    public void SaveData_InitWipesDataOfAnotherVersionAndStampsTheCurrentOne(int storedVersion, bool wiped)
    {
        SaveData.SetInt(SaveDataDefines.SaveDataVersion, storedVersion);
        SaveData.SetInt("Progress", 7);
        SaveData.WriteSaveData();

        NewStart();

        Assert.Equal(2, SaveData.GetInt(SaveDataDefines.SaveDataVersion, 0));
        Assert.Equal(wiped ? 0 : 7, SaveData.GetInt("Progress", 0));
    }

    // ---------- helpers shared by the tests ----------

    /// <summary>
    /// A new start of the game: the in-memory save data and PlayerPrefs are gone, and SaveData.Init
    /// reads the file again.
    /// </summary>
    private static void NewStart()
    {
        foreach (string name in new[] { "_savedIntData", "_savedFloatData", "_savedStringData" })
        {
            ((System.Collections.IDictionary)typeof(SaveData).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
        PlayerPrefs.DeleteAll();
        SaveData.IsDirty = false;
        SaveData.Init();
    }

    private static LevelDescription Level(string id)
    {
        return new LevelDescription { UniqueID = id, DevOnly = false, Scene = new SceneReference(id) };
    }

    private static Weapon MakeWeapon(string name, int hash, WeaponCategory category)
    {
        Weapon weapon = ScriptableObject.CreateInstance<Weapon>();
        weapon.name = name;
        weapon.UniqueHash = hash;
        weapon.Category = category;
        return weapon;
    }

    private static HatDescription MakeHat(int index)
    {
        HatDescription hat = ScriptableObject.CreateInstance<HatDescription>();
        hat.HatIndex = index;
        hat.VisibleInStore = true;
        return hat;
    }

    private static void Reference(ManagerReferences references, string field, string key, UnityEngine.Object asset)
    {
        FieldInfo info = typeof(ManagerReferences).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
        SetField(references, field, Activator.CreateInstance(info.FieldType, key));
        AddressablesStandIn.Register(key, asset);
    }

    /// <summary>
    /// Sets a serialized field as the engine does when it loads an asset or a prefab.
    /// </summary>
    private static void SetField(object target, string name, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }
}
