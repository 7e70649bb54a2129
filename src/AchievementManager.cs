/*
 * Holds the achievement list as a lazily created singleton and persists which achievements are
 * unlocked. Every static accessor goes through Initialize. On first use it loads the manager
 * asset, replaces each template achievement with a runtime copy wired to its stat, and asks the
 * platform layer to load achievements. Unlocks arrive from AchievementItem.Unlock, which raises
 * the static event, pushes a notification and saves the id-to-achieved map as JSON.
 */
#region Using Statements

using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 1591

#endregion

[CreateAssetMenu(fileName = "AchievementManager", menuName = "Custom/Achievements/Achievement manager")]
public class AchievementManager : ScriptableObject
{
	public delegate void OnAchievementUnlockedEvent(AchievementItem achievement);

	public static OnAchievementUnlockedEvent OnAchievementUnlocked;

	[SerializeField]
	private AchievementNotification _achievementNotificationPrefab;

	[SerializeField]
	private bool _verbose;

	[SerializeField]
	private bool _saveAchievements = true;

	[SerializeField]
	private List<AchievementItem> _achievements;
	/// <summary>
	/// Keyed by achievement Id, so achievements that share an Id share one entry, and the last one
	/// in the list decides the saved flag.
	/// </summary>
	private StringBoolDictionary _savedAchievements = new StringBoolDictionary();
	private readonly string notificationStackId = "RightTopCorner";

	private static AchievementManager _instance;

	public static List<AchievementItem> Achievements => Initialize()._achievements;
	public static List<AchievementItem> LockedAchievements => Initialize()._achievements.FindAll((achievement) => { return !achievement.Achieved; });
	public static List<AchievementItem> UnlockedAchievements => Initialize()._achievements.FindAll((achievement) => { return achievement.Achieved; });

	public static int AmountOfAchievements => Achievements.Count;
	public static int AmountOfUnlockedAchievements => UnlockedAchievements.Count;

	//Ensure that all relevant values etc. are set
	public static void Init()
	{
		Initialize();
	}

	/// <summary>
	/// Only the first call loads the asset; later calls return the cached instance, so the runtime
	/// copies are made only once while it exists.
	/// </summary>
	private static AchievementManager Initialize()
	{
		if (_instance == null)
		{
			//Load from the addressables
			_instance = AddressableUtility.InstantiateForceLoad<AchievementManager>(ManagerReferences.AchievementManagerAssetReference);
			_instance.InitializeAchievements();
		}

		return _instance;
	}

	/// <summary>
	/// Each achievement gets its own copy, so changing Achieved or the threshold never alters the
	/// template assets. Init runs on the copy so that the copy, not the template, subscribes to its
	/// stat.
	/// </summary>
	private void InitializeAchievements()
	{
		List<AchievementItem> _instantiatedAchievements = new List<AchievementItem>();
		foreach (var achievement in _achievements)
		{
			AchievementItem instantiatedAchievement = Instantiate(achievement);
			_instantiatedAchievements.Add(instantiatedAchievement);
			instantiatedAchievement.Init(_verbose);
		}

		// After this the list holds only the copies, so a lookup by template reference fails;
		// GetInstantiatedAchievementFromTemplate matches on Id instead.
		_achievements.Clear();
		_achievements = _instantiatedAchievements;

		PlatformDependentAchievementImplementation.LoadAchievements();
	}

	public static void AchievementUnlocked(AchievementItem unlockedAchievement)
	{
		Initialize().AchievementUnlocked_Internal(unlockedAchievement);
	}

	public void AchievementUnlocked_Internal(AchievementItem unlockedAchievement)
	{
		OnAchievementUnlocked?.Invoke(unlockedAchievement);
		// AddNotification may return null, and then no notification data is set.
		NotificationStackManager.AddNotification(notificationStackId, _achievementNotificationPrefab)?.SetData(unlockedAchievement);

		SaveAchievements();
	}

	public void SetAchievementProgress(AchievementItem achievement, int value)
	{
		// This compares references, so passing a template asset instead of its runtime copy fails
		// the check.
		if (!_achievements.Contains(achievement))
		{
			Debug.LogWarning("Attempted to unlock achievement " + achievement.Id + " but no corresponding achievement object was found");
			return;
		}

		achievement.SetProgress(value);
	}

	/// <summary>
	/// Clears the stats and the in-memory Achieved flags only; the saved map stays as it is until
	/// the next save.
	/// </summary>
	public void ResetAchievements()
	{
		//Reset all stats
		StatTracker.ResetStats();

		//Reset all achievements
		foreach (AchievementItem achievement in _achievements)
		{
			achievement.Reset();
		}
	}

	public void SaveAchievements()
	{
		if (!_saveAchievements)
		{
			return;
		}

		foreach (AchievementItem achievement in _achievements)
		{
			if (_savedAchievements.ContainsKey(achievement.Id))
			{
				_savedAchievements[achievement.Id] = achievement.Achieved;
			}
			else
			{
				_savedAchievements.Add(achievement.Id, achievement.Achieved);
			}
		}

		SaveData.SetString(SaveDataDefines.SavedAchievements, JsonUtility.ToJson(_savedAchievements));
	}

	private void LogVerbose(string message)
	{
		if (_verbose)
		{
			Debug.Log(message);
		}
	}

	/// <summary>
	/// Works on save data alone: it sets every stored id to false and writes the map back, leaving
	/// in-memory flags untouched. If nothing parses, it writes nothing.
	/// </summary>
	public static void ResetSavedAchievements()
	{
		Initialize().ResetSavedAchievements_Internal();
	}

	private void ResetSavedAchievements_Internal()
	{
		StringBoolDictionary _loadedAchievements = JsonUtility.FromJson<StringBoolDictionary>(SaveData.GetString(SaveDataDefines.SavedAchievements));

		if (_loadedAchievements == null)
		{
			return;
		}

		// Iterates over a copy of the keys so that values can be assigned during the loop.
		foreach (string _achievementId in new List<string>(_loadedAchievements.Keys))
		{
			_loadedAchievements[_achievementId] = false;
		}
		SaveData.SetString(SaveDataDefines.SavedAchievements, JsonUtility.ToJson(_loadedAchievements));
	}

	public static AchievementItem GetInstantiatedAchievementFromTemplate(AchievementItem template)
	{
		// Returns null when no runtime copy has the template's Id; with duplicate Ids the first
		// match wins.
		return Achievements.Find((instantiatedAchievement) => { return instantiatedAchievement.Id == template.Id; });
	}
}
