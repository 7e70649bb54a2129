/*
 * Holds the player's saved profile in static state: currency, unlocked weapons and hats, campaign
 * level progress, and each of four player slots' loadout, class, clan and hat choice.
 * LoadProfileProgress reads all of it from SaveData at startup and then raises stats to match.
 * Each changing method updates memory, raises its event where one exists, and writes the affected
 * key back at once. Weapons and hats are stored as '|'-joined integer lists, while level progress
 * and loadouts go through JsonUtility. Level progress lives in the nested LevelProgressCollection,
 * whose lookups create an entry for any level they are asked about.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

public static class ProfileManager
{
    public delegate void OnCampaignLevelCompletedEvent(LevelDescription completedLevel);

    public delegate void OnCurrencyChangedEvent(int currencyChange);

    public delegate void OnHatUnlockedEvent(HatDescription hat);

    public delegate void OnRegisterCollectablePickupEvent(CollectablePickup pickup);

    public delegate void OnVersusLevelCompletedEvent(LevelDescription completedLevel, bool wonMatch);

    public delegate void OnWeaponUnlockedEvent(Weapon unlockedWeapon);

    public static OnCurrencyChangedEvent OnCurrencyAdded;
    public static OnCurrencyChangedEvent OnCurrencyRemoved;
    public static OnWeaponUnlockedEvent OnWeaponUnlocked;
    public static OnCampaignLevelCompletedEvent OnCampaignLevelCompleted;
    public static OnVersusLevelCompletedEvent OnVersusLevelCompleted;
    public static OnHatUnlockedEvent OnHatUnlocked;
    public static OnRegisterCollectablePickupEvent OnRegisterCollectablePickup;
    /// <summary>
    /// RemoveCurrency refuses amounts above the balance, so it cannot take this below zero.
    /// </summary>
    public static int Currency { get; private set; } = 0;

    public static HashSet<Weapon> UnlockedWeapons { get; private set; } = new HashSet<Weapon>();
    public static LevelProgressCollection LevelProgress { get; private set; } = new LevelProgressCollection();

    /// <summary>
    /// Indexed by player slot 0 to 3, matching the fixed loop of 4 in LoadPreviousWeaponLoadout.
    /// </summary>
    public static WeaponLoadout[] SavedWeaponLoadout { get; private set; } = new WeaponLoadout[4];

    public static CharacterClassId[] SavedCharacterClassArray { get; private set; } = new CharacterClassId[4];

    public static CharacterClanId[] SavedCharacterClanArray { get; private set; } = new CharacterClanId[4];
    /// <summary>
    /// One value per player slot; with no saved key the slots keep whatever they hold (four zeros
    /// at start), and padding on load uses -1.
    /// </summary>
    public static int[] SavedHatIndices { get; private set; } = new int[4];

    /// <summary>
    /// Loading merges into this set and never clears it, so ClearProfileProgress has to empty it
    /// itself.
    /// </summary>
    public static HashSet<HatDescription> UnlockedHatCollection = new HashSet<HatDescription>();

    public static void AddCurrency(int currencyAdded)
    {
        Currency += currencyAdded;
        // Listeners receive the change, not the new total, which they can read from Currency.
        OnCurrencyAdded?.Invoke(currencyAdded);
        SaveData.SetInt(SaveDataDefines.Currency, Currency);
    }

    public static bool RemoveCurrency(int currencyRemoved)
    {
        // An amount above the balance changes nothing and returns false; an equal amount empties
        // it, e.g. balance 30, remove 30 gives 0 and true. Zero still raises the event and saves.
        if (currencyRemoved > Currency)
        {
            return false;
        }

        Currency -= currencyRemoved;
        OnCurrencyRemoved?.Invoke(currencyRemoved);
        SaveData.SetInt(SaveDataDefines.Currency, Currency);
        return true;
    }

    /// <summary>
    /// Order matters: weapons, hats and level progress are loaded before the checks that count
    /// them, and the achievement and stat managers are initialized before those checks look stats
    /// up.
    /// </summary>
    public static void LoadProfileProgress()
    {
        Currency = SaveData.GetInt(SaveDataDefines.Currency, 0);
        LoadUnlockedWeapons();
        LoadUnlockedHats();
        LoadLevelProgress();
        LoadPreviousWeaponLoadout();
        LoadPreviousCharacterClass();
        LoadPreviousSavedClan();
        LoadPreviousSavedHatIndex();
        AchievementManager.Init();
        StatManager.Init();
        CheckWeaponAndHatAchievements();
        SecretsFoundCheck();
        AchievementsUnlockedCheck();

        // Initialize Favourite Time Tracker
        FavouriteTimeTrackerManager.Init();
    }

    private static void SecretsFoundCheck()
    {
        // Counts collected teeth over the whole campaign to raise the SECRETS_FOUND stat.
        int amountOfSecretsFound = 0;
        bool skipNext = false;

        foreach (LevelDescription level in LevelCollection.CampaignLevels)
        {
            if (level.LinkToNextLevel)
            {
                amountOfSecretsFound += CollectedTeethCount(level);
                // A linked level's count already includes its linked level, so the flag skips the
                // entry after it; e.g. with A linking to B, then C: A adds A+B, B is skipped and
                // the flag resets, C adds its own.
                skipNext = !skipNext;
            }
            else
            {
                if (skipNext)
                {
                    skipNext = !skipNext;
                }
                else
                {
                    amountOfSecretsFound += CollectedTeethCount(level);
                }
            }
        }

        // Stat implementation
        var secretsFoundStat = StatManager.GetInstantiatedStat("SECRETS_FOUND");
        // Stats are only raised here, never lowered, so a profile with fewer found than the stat
        // already holds leaves it unchanged.
        if (secretsFoundStat && secretsFoundStat.Value < amountOfSecretsFound)
        {
            Debug.Log("Set value of stat " + secretsFoundStat.Id + " to " + amountOfSecretsFound);
            secretsFoundStat.SetValue(amountOfSecretsFound, false);
        }
    }

    private static void AchievementsUnlockedCheck()
    {
        int currentAmountOfUnlockedAchievements = AchievementManager.AmountOfUnlockedAchievements;

        // Stat implementation

        var achievementsUnlocked = StatManager.GetInstantiatedStat("ACHIEVEMENTS_UNLOCKED");
        // Same raise-only rule, using the achievement manager's count.
        if (achievementsUnlocked && achievementsUnlocked.Value < currentAmountOfUnlockedAchievements)
        {
            Debug.Log("Set value of stat " + achievementsUnlocked.Id + " to " + currentAmountOfUnlockedAchievements);
            achievementsUnlocked.SetValue(currentAmountOfUnlockedAchievements, false);
        }
    }

    private static void CheckWeaponAndHatAchievements()
    {
        // Check if weapons have progressed (achievement: purchase all weapons in store)
        int currentUnlockedWeaponCount = UnlockedWeapons.Where(weapon => weapon.Unlockable).Count();

        // Stat implementations
        var weaponsPurchasedStat = StatManager.GetInstantiatedStat("WEAPONS_PURCHASED");
        if (weaponsPurchasedStat && weaponsPurchasedStat.Value < currentUnlockedWeaponCount)
        {
            Debug.Log("Set value of stat " + weaponsPurchasedStat.Id + " to " + currentUnlockedWeaponCount);
            weaponsPurchasedStat.SetValue(currentUnlockedWeaponCount, false);
        }

        // Only hats visible in the store count toward the hat stat.
        int currentUnlockedHatCount = UnlockedHatCollection.Where(hat => hat.VisibleInStore).Count();

        // Stat implementations
        var hatsPurchasedStat = StatManager.GetInstantiatedStat("HATS_PURCHASED");
        if (hatsPurchasedStat && hatsPurchasedStat.Value < currentUnlockedHatCount)
        {
            hatsPurchasedStat.SetValue(currentUnlockedHatCount, false);
        }
    }

    /// <summary>
    /// Resets every saved part of the profile to a new-game state, writing each part as it goes.
    /// </summary>
    public static void ClearProfileProgress()
    {
        // Removing the whole balance zeroes it through the normal path, so OnCurrencyRemoved
        // listeners get the old total.
        RemoveCurrency(Currency);
        UnlockedWeapons.Clear();
        // SaveUnlockedWeapons reloads the starting weapons and the saved string before writing, so
        // the saved string goes first and only the starting weapons return.
        SaveData.DeleteKey(SaveDataDefines.UnlockedWeapons);
        SaveUnlockedWeapons();
        // Progress is emptied and saved empty; the first campaign level is unlocked again at the
        // end.
        LevelProgress.LevelProgress.Clear();
        SaveLevelProgress();

        for (int i = 0; i < SavedWeaponLoadout.Length; i++)
        {
            // A fresh loadout of the same categories, so only the starting weapons fill it.
            SavedWeaponLoadout[i] = new WeaponLoadout(SavedWeaponLoadout[i].Keys.ToArray());
            SavedWeaponLoadout[i].Init();
            SaveWeaponLoadout(SavedWeaponLoadout[i], i);
        }

        UnlockedHatCollection.Clear();
        // As with weapons, saving reloads starting hats and the hats already saved before it
        // writes, so the saved hats go first.
        SaveData.DeleteKey(SaveDataDefines.UnlockedHats);
        SaveUnlockedHats();

        // Checkpoint and menu selections are reset along with the saved data.
        Checkpoint.LastActivatedCheckpointID = -1;
        GameSettings.SelectedCampaignLevel = "";
        GameSettings.SelectedVersusLevel = "";
        GameSettings.SelectedDifficulty = Difficulty.Normal;
        // Runs last so the first level is unlocked in the freshly cleared progress, which
        // UnlockLevel also saves.
        UnlockLevel(LevelCollection.CampaignLevels.First());
    }


    /// <summary>
    /// Replaces the unlocked set with the versus weapon list in memory only, then, given a weapon,
    /// hands the owner's loadout the first available versus weapon of that weapon's category.
    /// </summary>
    public static void UpdateVersusWeaponLoadout(ZENMERENPlayer owner, Weapon changedWeapon)
    {
        MakeUsableVersusWeaponsAvailable();
        if (changedWeapon)
        {
            owner.Loadout.GiveFirstAvailableVersusWeaponOfCategory(changedWeapon.Category);
        }
    }

    /// <summary>
    /// Drops this player's loadout, rebuilds UnlockedWeapons from the starting weapons and save,
    /// replacing any versus list, then reloads all four saved loadouts, which sets the slot again
    /// whenever its key exists.
    /// </summary>
    public static void InitializeCampaignWeaponLoadout(ZENMERENPlayer owner)
    {
        SavedWeaponLoadout[owner.LocalPlayerIndex] = new WeaponLoadout();
        LoadUnlockedWeapons(true);
        LoadPreviousWeaponLoadout();
    }

    /// <summary>
    /// Does the same as InitializeCampaignWeaponLoadout for every slot at once.
    /// </summary>
    public static void StoreReset()
    {
        for  (int i = 0; i < SavedWeaponLoadout.Length; i++)
        {
            SavedWeaponLoadout[i] = new WeaponLoadout();
        }
        LoadUnlockedWeapons(true);
        LoadPreviousWeaponLoadout();
    }

    /// <summary>
    /// A weapon already in the set still raises the event and rewrites the save.
    /// </summary>
    public static void UnlockWeapon(Weapon newWeapon)
    {
        UnlockedWeapons.Add(newWeapon);
        OnWeaponUnlocked?.Invoke(newWeapon);
        SaveUnlockedWeapons();
    }

    /// <summary>
    /// Changes only the in-memory set; nothing is written here.
    /// </summary>
    public static void MakeUsableVersusWeaponsAvailable()
    {
        UnlockedWeapons.Clear();
        foreach (Weapon weapon in VersusSettingsLibrary.GetUsableWeapons())
        {
            UnlockedWeapons.Add(weapon);
        }
    }

    /// <summary>
    /// Without clear, the starting weapons and saved hashes are merged into whatever the set
    /// already holds.
    /// </summary>
    private static void LoadUnlockedWeapons(bool clear = false)
    {
        if (clear)
        {
            UnlockedWeapons.Clear();
        }

        UnlockedWeapons.UnionWith(ZENMERENGlobalSettings.UnlockedStartingWeapons);
        // A missing or empty value splits into one empty string, which fails TryParse, so only the
        // starting weapons are added.
        string[] unlockedWeapons = SaveData.GetString(SaveDataDefines.UnlockedWeapons, "").Split('|');
        foreach (string weaponHashString in unlockedWeapons)
        {
            int weaponHash = 0;
            if (int.TryParse(weaponHashString, out weaponHash))
            {
                Weapon loadedWeapon = GGWPUNWeaponReferenceManager.GetWeaponObjectForHash(weaponHash);
                // A hash that no weapon has any more gives null, which is left out.
                if (loadedWeapon)
                {
                    UnlockedWeapons.Add(loadedWeapon);
                }
            }
        }
    }

    private static void SaveUnlockedWeapons()
    {
        // Merges in the starting weapons and the hashes already saved before writing, so what is
        // written always includes the existing save.
        LoadUnlockedWeapons();

        string weaponHashString = "";
        foreach (Weapon weapon in UnlockedWeapons)
        {
            if (weapon)
            {
                // The separator goes only between entries; e.g. hashes 12 and 34 are written as
                // "12|34". Null entries are skipped.
                if (weaponHashString.Length > 0)
                {
                    weaponHashString += "|";
                }

                weaponHashString += weapon.UniqueHash;
            }
        }

        SaveData.SetString(SaveDataDefines.UnlockedWeapons, weaponHashString);
    }

    public static bool HasUnlockedWeaponCategory(WeaponCategory category)
    {
        // True when any unlocked weapon has the category; an empty set gives false.
        return UnlockedWeapons.Any(weapon => weapon.Category == category);
    }

    public static bool HasUnlockedWeapon(Weapon weapon)
    {
        return UnlockedWeapons.Contains(weapon);
    }

    private static void LoadLevelProgress()
    {
        if (SaveData.HasKey(SaveDataDefines.CompletedLevels))
        {
            LevelProgress = JsonUtility.FromJson<LevelProgressCollection>(SaveData.GetString(SaveDataDefines.CompletedLevels, ""));
        }
        // A stored value that deserialized to nothing falls back to empty progress.
        if (LevelProgress == null)
        {
            LevelProgress = new LevelProgressCollection();
        }

        // Gives every campaign level an entry; entries already loaded are kept as they are.
        foreach (LevelDescription levelDescription in LevelCollection.CampaignLevels)
        {
            LevelProgress.RegisterLevel(levelDescription);
        }

        // The first campaign level is always unlocked on load, and this also writes the progress
        // back.
        UnlockLevel(LevelCollection.CampaignLevels.First());
    }

    public static bool HasCollectedPickup(CollectablePickup pickup)
    {
        // Lookups use the campaign level currently in play rather than a passed-in level.
        return LevelProgress.HasCollectedPickup(LevelCollection.GetCurrentCampaignLevelDescription(), pickup);
    }

    public static void RegisterCollectedPickup(CollectablePickup pickup)
    {
        // Saves only when the pickup is new; the event still fires for a repeat or rejected
        // pickup.
        if (LevelProgress.RegisterCollectedPickup(LevelCollection.GetCurrentCampaignLevelDescription(), pickup))
        {
            SaveLevelProgress();
        }

        OnRegisterCollectablePickup?.Invoke(pickup);
    }

    public static int CollectedPickupCount(LevelDescription levelDescription)
    {
        // For a level linked to the next one, this includes the linked level's pickups.
        return LevelProgress.CollectedPickupCount(levelDescription);
    }

    public static int CollectedTeethCount(LevelDescription levelDescription)
    {
        return LevelProgress.CollectedTeethCount(levelDescription);
    }

    private static void SaveLevelProgress()
    {
        SaveData.SetString(SaveDataDefines.CompletedLevels, JsonUtility.ToJson(LevelProgress));
    }

    public static void UnlockLevel(LevelDescription levelDescription)
    {
        LevelProgress.UnlockLevel(levelDescription);
        SaveLevelProgress();
    }

    public static bool IsLevelUnlocked(LevelDescription levelDescription)
    {
        return LevelProgress.IsLevelUnlocked(levelDescription);
    }

    public static bool IsLevelComplete(LevelDescription levelDescription)
    {
        return LevelProgress.IsLevelComplete(levelDescription);
    }

    public static Difficulty LevelCompletedDifficulty(LevelDescription levelDescription)
    {
        return LevelProgress.LevelCompletedDifficulty(levelDescription);
    }

    public static void CompleteCampaignLevel(LevelDescription levelDescription)
    {
        LevelProgress.CompleteLevel(levelDescription);
        SaveLevelProgress();
        // Progress is saved before listeners run, so they see the completion already stored.
        OnCampaignLevelCompleted?.Invoke(levelDescription);
    }

    public static void CompleteVersusLevel(LevelDescription levelDescription, bool wonMatch)
    {
        // Versus results are not stored; only listeners are told.
        OnVersusLevelCompleted?.Invoke(levelDescription, wonMatch);
    }

    public static void LoadPreviousWeaponLoadout()
    {
        for (int i = 0; i < 4; i++)
        {
            // Each slot has its own key, built from SavedWeaponLoadout plus the slot number.
            if (SaveData.HasKey(SaveDataDefines.SavedWeaponLoadout + i))
            {
                SavedWeaponLoadout[i] = JsonUtility.FromJson<WeaponLoadout>(SaveData.GetString(SaveDataDefines.SavedWeaponLoadout + i, ""));
            }
            else
            {
                if (i > 0) // Backwards compatibility - player 2-4 have their loadouts stored after player 1
                {
                    // Only an empty or null slot is filled from player 1's loadout, so a slot
                    // already set in memory is kept.
                    if (SavedWeaponLoadout[i] == null || SavedWeaponLoadout[i].Count == 0)
                    {
                        SavedWeaponLoadout[i] = new WeaponLoadout(new WeaponCategory[] { WeaponCategory.Shoota, WeaponCategory.Slugga, WeaponCategory.Boomstikk, WeaponCategory.RokkitLauncha, WeaponCategory.Burna });
                        SavedWeaponLoadout[i].Copy(SavedWeaponLoadout[0]);
                    }
                }
            }

            // Any slot still null gets an empty loadout with the five default categories.
            if (SavedWeaponLoadout[i] == null)
            {
                SavedWeaponLoadout[i] = new WeaponLoadout(new WeaponCategory[] { WeaponCategory.Shoota, WeaponCategory.Slugga, WeaponCategory.Boomstikk, WeaponCategory.RokkitLauncha, WeaponCategory.Burna });
            }
        }
    }

    public static void SaveWeaponLoadout(WeaponLoadout loadout, int playerIndex)
    {
        SavedWeaponLoadout[playerIndex] = loadout;
        // Keeps the passed object as the slot's loadout and writes it as JSON; playerIndex must be
        // 0 to 3.
        SaveData.SetString(SaveDataDefines.SavedWeaponLoadout + playerIndex, JsonUtility.ToJson(SavedWeaponLoadout[playerIndex]));
    }

    public static void LoadPreviousCharacterClass()
    {
        if (SaveData.HasKey(SaveDataDefines.SavedCharacterClass))
        {
            SavedCharacterClassArray = JsonArrayHelper.FromJson<CharacterClassId>(SaveData.GetString(SaveDataDefines.SavedCharacterClass, ""));

            // A save shorter than four slots is padded with the default class, e.g. [A, B] becomes
            // [A, B, Default, Default].
            while (SavedCharacterClassArray.Length < 4)
            {
                SavedCharacterClassArray = SavedCharacterClassArray.Append(ZENMERENGlobalSettings.DefaultClass).ToArray();
            }

            if (SavedCharacterClassArray != null)
            {
                return;
            }
        }

        // With no saved key, every slot gets the default class.
        SavedCharacterClassArray = Enumerable.Repeat(ZENMERENGlobalSettings.DefaultClass, 4).ToArray();
    }

    public static void SaveCharacterClass(CharacterClassId character, int playerIndex)
    {
        SavedCharacterClassArray[playerIndex] = character;
        // The whole array is written each time, not just the changed slot.
        SaveData.SetString(SaveDataDefines.SavedCharacterClass, JsonArrayHelper.ToJson(SavedCharacterClassArray));
    }

    public static void LoadPreviousSavedClan()
    {
        if (SaveData.HasKey(SaveDataDefines.SavedCharacterClan))
        {
            SavedCharacterClanArray = JsonArrayHelper.FromJson<CharacterClanId>(SaveData.GetString(SaveDataDefines.SavedCharacterClan, ""));

            while (SavedCharacterClanArray.Length < 4)
            {
                // Missing slots are padded with Clan_BadMoons.
                SavedCharacterClanArray = SavedCharacterClanArray.Append(CharacterClanId.Clan_BadMoons).ToArray();
            }

            if (SavedCharacterClanArray != null)
            {
                return;
            }
        }

        // Assigns the settings array itself, so SaveCharacterClan writes into
        // ZENMERENGlobalSettings.DefaultPlayerClans.
        SavedCharacterClanArray = ZENMERENGlobalSettings.DefaultPlayerClans;
    }

    public static void SaveCharacterClan(CharacterClanId clan, int playerIndex)
    {
        SavedCharacterClanArray[playerIndex] = clan;
        SaveData.SetString(SaveDataDefines.SavedCharacterClan, JsonArrayHelper.ToJson(SavedCharacterClanArray));
    }
    public static void UnlockAllHats()
    {
        foreach(HatDescription hat in PUNHatReferenceManager.All)
        {
            // UnlockHat skips hats already owned, so those raise no event; each new hat triggers
            // its own save.
            UnlockHat(hat);
        }
    }

    public static void LoadPreviousSavedHatIndex()
    {
        if (SaveData.HasKey(SaveDataDefines.SavedCharacterHatIndex))
        {
            SavedHatIndices = JsonArrayHelper.FromJson<int>(SaveData.GetString(SaveDataDefines.SavedCharacterHatIndex, ""));

            // A null result becomes four zeros before padding.
            if (SavedHatIndices == null)
            {
                SavedHatIndices = new int[4];
            }

            while (SavedHatIndices.Length < 4)
            {
                // Short arrays are padded with -1 up to four slots.
                SavedHatIndices = SavedHatIndices.Append(-1).ToArray();
            }
        }
    }

    public static void SaveCharacterHatIndex(int hatIndex, int playerIndex)
    {

        SavedHatIndices[playerIndex] = hatIndex;

        SaveData.SetString(SaveDataDefines.SavedCharacterHatIndex, JsonArrayHelper.ToJson(SavedHatIndices));
    }

    public static void LoadUnlockedHats()
    {
        // Merges only, so repeated calls just add hats.
        UnlockedHatCollection.UnionWith(ZENMERENGlobalSettings.UnlockedStartingHats);

        // Saved hats are '|'-joined integers cast back to hats; parts that fail to parse are
        // skipped.
        string[] unlockedWeapons = SaveData.GetString(SaveDataDefines.UnlockedHats, "").Split('|');

        foreach (string hatIndex in unlockedWeapons)
        {
            // An index that no hat has any more gives null, which is left out.
            if (int.TryParse(hatIndex, out var hatInt) && (HatDescription)hatInt)
            {
                UnlockedHatCollection.Add((HatDescription)hatInt);
            }
        }
    }
    
    public static void SaveUnlockedHats()
    {
        // Reloading first keeps every hat already in the save in what gets written.
        LoadUnlockedHats();

        string hatIndices = "";
        foreach (HatDescription hat in UnlockedHatCollection)
        {
            if (hat)
            {
                if (hatIndices.Length > 0)
                {
                    hatIndices += "|";
                }

                // Each hat is written as its integer conversion, the same form LoadUnlockedHats
                // casts back.
                hatIndices += (int)hat;
            }
        }

        SaveData.SetString(SaveDataDefines.UnlockedHats, hatIndices);
    }

    public static void UnlockHat(HatDescription hat)
    {
        // A hat already owned returns at once, with no event and no save.
        if (IsHatUnlocked(hat)) return;
        UnlockedHatCollection.Add(hat);
        OnHatUnlocked?.Invoke(hat);
        SaveUnlockedHats();
    }

    public static bool IsHatUnlocked(HatDescription hat)
    {
        return UnlockedHatCollection.Contains(hat);
    }

    /// <summary>
    /// Serialized whole by JsonUtility under the CompletedLevels key, so its public fields are the
    /// saved data.
    /// </summary>
    [Serializable]
    public class LevelProgressCollection
    {
        public List<LevelProgressDescription> LevelProgress = new List<LevelProgressDescription>();

        /// <summary>
        /// Finds the entry by UniqueID or appends a new locked one; every query below goes through
        /// this, so asking about an unknown level adds it in memory. A null level logs and returns
        /// null, which callers treat as locked, incomplete, not collected or zero.
        /// </summary>
        public LevelProgressDescription RegisterLevel(LevelDescription levelDescription)
        {
            if (levelDescription == null)
            {
                Debug.Log("Attempted to register a null leveldescription");
                return null;
            }

            LevelProgressDescription levelProgressDescription = LevelProgress.FirstOrDefault(lpd => levelDescription.UniqueID == lpd.CampaignLevelId);
            if(levelProgressDescription == null)
            {
                levelProgressDescription = new LevelProgressDescription(){CampaignLevelId = levelDescription.UniqueID};
                LevelProgress.Add(levelProgressDescription);
            }

            return levelProgressDescription;
        }

        public void UnlockLevel(LevelDescription description)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(description);
            levelProgressDescription?.Unlock();
        }

        public bool IsLevelUnlocked(LevelDescription description)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(description);
            return levelProgressDescription != null && levelProgressDescription.Unlocked;
        }

        public bool IsLevelComplete(LevelDescription description)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(description);
            // (Difficulty)(-1) marks never completed; any recorded difficulty above it counts as
            // complete.
            return levelProgressDescription != null && levelProgressDescription.difficultyCompleted > (Difficulty)(-1);
        }

        public Difficulty LevelCompletedDifficulty(LevelDescription description)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(description);
            if (levelProgressDescription != null)
            {
                return levelProgressDescription.difficultyCompleted;
            }
            return (Difficulty)(-1);
        }

        public void CompleteLevel(LevelDescription description)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(description);
            // The current difficulty replaces any earlier one, whether higher or lower.
            levelProgressDescription?.Complete(GameManager.GetCurrentDifficulty());
        }

        public bool RegisterCollectedPickup(LevelDescription description, CollectablePickup pickup)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(description);
            return levelProgressDescription != null && levelProgressDescription.RegisterCollectedPickup(pickup);
        }

        public bool HasCollectedPickup(LevelDescription description, CollectablePickup pickup)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(description);
            return levelProgressDescription != null && levelProgressDescription.HasCollectedPickup(pickup);
        }

        public int CollectedPickupCount(LevelDescription levelDescription)
        {
            LevelProgressDescription levelProgressDescription = RegisterLevel(levelDescription);
            if (levelProgressDescription != null)
            {
                // A linked level adds the linked level's pickups, e.g. 3 here and 2 there give 5;
                // if the linked level yields no entry, only this level's count is returned.
                if (levelDescription.LinkToNextLevel)
                {
                    LevelProgressDescription nextLevelProgressDescription = RegisterLevel(LevelCollection.GetLinkedLevel(levelDescription));
                    if (nextLevelProgressDescription != null)
                    {
                        return levelProgressDescription.CollectedPickups.Count() + nextLevelProgressDescription.CollectedPickups.Count();
                    }
                }

                return levelProgressDescription.CollectedPickups.Count();
            }

            return 0;
        }

        public int CollectedTeethCount(LevelDescription levelDescription)
        {
            // Same linking rule as CollectedPickupCount, counting tooth pickups only.
            LevelProgressDescription levelProgressDescription = RegisterLevel(levelDescription);
            if (levelProgressDescription != null)
            {
                if (levelDescription.LinkToNextLevel)
                {
                    LevelProgressDescription nextLevelProgressDescription = RegisterLevel(LevelCollection.GetLinkedLevel(levelDescription));
                    if (nextLevelProgressDescription != null)
                    {
                        return levelProgressDescription.CollectedPickupsTeeth.Count() + nextLevelProgressDescription.CollectedPickupsTeeth.Count();
                    }
                }

                return levelProgressDescription.CollectedPickupsTeeth.Count();
            }

            return 0;
        }

        [Serializable]
        public class LevelProgressDescription
        {
            public string CampaignLevelId = "";
            public bool Unlocked;
            /// <summary>
            /// The not-completed marker that IsLevelComplete compares against.
            /// </summary>
            public Difficulty difficultyCompleted = (Difficulty)(-1);

            public List<int> CollectedPickups = new List<int>();
            /// <summary>
            /// A subset of CollectedPickups: IDs are added here only together with the main list.
            /// </summary>
            public List<int> CollectedPickupsTeeth = new List<int>();

            public void Unlock()
            {
                Unlocked = true;
            }

            public void Complete(Difficulty difficulty)
            {
                // Completing a level also unlocks it.
                Unlock();

                difficultyCompleted = difficulty;
            }

            public bool RegisterCollectedPickup(CollectablePickup pickup)
            {
                // Rejects a null pickup, a missing list and a repeated ID; returns true only for a
                // new entry, which decides whether progress is saved.
                if (pickup && CollectedPickups != null && !HasCollectedPickup(pickup))
                {
                    CollectedPickups.Add(pickup.UniqueID);
                    // Tooth pickups are recognized by having a TeethPickup component.
                    if(pickup.GetComponent<TeethPickup>())
                    {
                        CollectedPickupsTeeth.Add(pickup.UniqueID);
                    }
                    return true;
                }

                return false;
            }

            public bool HasCollectedPickup(CollectablePickup pickup)
            {
                return pickup && CollectedPickups.Contains(pickup.UniqueID);
            }
        }
    }
}
