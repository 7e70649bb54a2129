/*
 * Lazily creates a single StatManager from an addressable asset and replaces its stat templates
 * with copies. It relays player-character assignments to those copies through two static events.
 * Each stat change schedules a save that waits one frame, so several changes in the same frame
 * lead to one JSON write of every value. Static accessors find the copies by template Id or by Id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using System.Linq;

using Photon.Pun;

[CreateAssetMenu(fileName = "StatManager", menuName = "Custom/Stats/Stat manager")]
public class StatManager : ScriptableObject
{
	public delegate void PlayerRegisteredEvent (CoreEntity character); 
	public static PlayerRegisteredEvent OnPlayerCharacterAssigned;
	public static PlayerRegisteredEvent OnLocalPlayerCharacterAssigned;

	[SerializeField]
	private bool _verbose = false;
    [SerializeField]
    private bool _saveStats = true;

	[SerializeField]
	private List<StatItem> _stats;

	public static List<StatItem> Stats {  get { return Initialize()._stats; } }
	
	private StringIntDictionary _savedStats = new StringIntDictionary();

	protected static StatManager _instance;
	private Coroutine _delayedSavingRoutine;

    public static void Init()
    {
        Initialize();
    }

	private static StatManager Initialize()
	{
		if (_instance == null)
		{
			// Every static entry point goes through here, so the first call loads the asset and
			// copies its stats.
			_instance = AddressableUtility.InstantiateForceLoad<StatManager>(ManagerReferences.StatManagerAssetReference);
			_instance.InitializeStats();
		}

		return _instance;
	}

	private void InitializeStats()
	{
		// Create copies of stats so saved stats can be loaded in
		List<StatItem> instantiatedStats = new List<StatItem>();
		foreach (StatItem stat in _stats)
		{
			StatItem instantiatedStat = Instantiate(stat);
			instantiatedStats.Add(instantiatedStat);

			instantiatedStat.Init();

			instantiatedStat.OnStatChanged += SaveStats;
			// Listeners already attached to the template are copied into the copy's delegate now.
			// Subscriptions made on the template later are not forwarded.
			instantiatedStat.OnStatChanged += stat.OnStatChanged;
		}

		_stats.Clear();
		// From here on _stats holds only the copies, so lookups by template must match on Id.
		_stats = instantiatedStats;

		PlatformDependentStatImplementation.LoadStats();
	}

	public static void RegisterPlayer (ZENMERENPlayer player)
	{
		Initialize().RegisterPlayer_Internal(player);
	}

	public void RegisterPlayer_Internal(ZENMERENPlayer player)
	{
		player.OnAssignedPlayerCharacter += PlayerCharacterAssigned;
	}

	public void PlayerCharacterAssigned(CoreEntity playerCharacter)
	{
		if(OnPlayerCharacterAssigned != null)
			OnPlayerCharacterAssigned(playerCharacter);
		if (playerCharacter.Owner.IsLocal)
			if(OnLocalPlayerCharacterAssigned != null)
				OnLocalPlayerCharacterAssigned(playerCharacter);
	}

	private void SaveStats(int discard)
	{
		// A pending save also covers this change, because it reads each stat's current value when
		// it runs.
		if (_saveStats && _delayedSavingRoutine == null)
        {
			_delayedSavingRoutine = CoroutineAssistant.AssistCoroutine(DelayedSave());
		}
	}

	private IEnumerator DelayedSave()
	{
		// Waiting one frame gathers all changes from the same frame into a single write.
		yield return null;

		foreach (StatItem stat in _stats)
		{
			if (_savedStats.ContainsKey(stat.Id))
				_savedStats[stat.Id] = stat.Value;
			else
				_savedStats.Add(stat.Id, stat.Value);
		}

		SaveData.SetString(SaveDataDefines.SavedStats, JsonUtility.ToJson(_savedStats));

		_delayedSavingRoutine = null;
	}

	public static void AddPlayTime(int playtimeToAdd)
	{
		int playTime = SaveData.GetInt(SaveDataDefines.Playtime, 0);
		playTime += playtimeToAdd;
		SaveData.SetInt(SaveDataDefines.Playtime, playTime);
	}

	private void LogVerbose(string message)
	{
		if (_verbose)
			Debug.Log(message);
	}





	public static void ResetStats()
	{
		Initialize().ResetStats_Internal();
	}

	/// <summary>
	/// Zeroes the saved data and the live stat values in memory, so a later save keeps the reset;
	/// nothing happens when no save exists.
	/// </summary>
	private void ResetStats_Internal() 
	{
		StringIntDictionary savedStats = JsonUtility.FromJson<StringIntDictionary>(SaveData.GetString(SaveDataDefines.SavedStats));
		if (savedStats == null)
			return;

		List<string> keys = new List<string>(savedStats.Keys);

		foreach (string key in keys)
		{
			savedStats[key] = 0;
		}

		// Values are set directly rather than through SetValue, so no OnStatChanged listener or
		// platform update runs.
		foreach (StatItem stat in _stats)
			stat.Value = 0;

		SaveData.SetString(SaveDataDefines.SavedStats, JsonUtility.ToJson(savedStats));
	}

	public static int GetInstantiatedStatValueFromTemplate(StatItem template)
	{
		// An Id with no matching copy yields 0.
		StatItem stat = Stats.Find(stat => stat.Id == template.Id);

		if (!stat)
			return 0;

		return stat.Value;
	}

	public static StatItem GetInstantiatedStat(string id)
	{
		return Stats.FirstOrDefault(stat => stat.Id == id);
	}
}
