/*
 * Base asset for one statistic, which holds an integer Value found by its Id. Each change notifies
 * OnStatChanged and the platform stat layer. Init subscribes to StatManager's character events so
 * subclasses can hook the characters whose actions they count, either every assigned character or,
 * when _trackOnlinePlayers is off, local ones only.
 */
using UnityEngine;

using Photon.Pun;

public abstract class StatItem : ScriptableObject
{
	public delegate void StatChanged (int value);

	public StatChanged OnStatChanged;
	
	[SerializeField]
	protected bool _trackOnlinePlayers = false;

	[SerializeField]
	protected bool _playerRequiresAllTags = false;

	[SerializeField]
	[Header("PlayerTag")]
	protected EntityTag _playerTag;

	[SerializeField]
	[Header("Leaderboards")]
	protected bool _trackValue = false;

	[SerializeField]
	[HideInInspectorIfNot("_trackValue")]
	protected LeaderboardTypes _leaderboardType;

	public bool LoadedFromAPI { get; protected set; }
	public int Value = 0;

	public string Id;

	public virtual void Init()
	{
		if (_trackOnlinePlayers)
			StatManager.OnPlayerCharacterAssigned += RegisterPlayerCharacter;
		else
			StatManager.OnLocalPlayerCharacterAssigned += RegisterPlayerCharacter;
	}

	public void SetValue(int value, bool fromAPI = false)
	{
		// A fromAPI call only ever sets LoadedFromAPI to true; a later local write does not clear
		// it.
		if (fromAPI)
			LoadedFromAPI = true;
		Value = value;
        if(OnStatChanged != null)
		    OnStatChanged(value);
		PlatformDependentStatImplementation.UpdateStat(this);
	}

	public void IncreaseStat(int value = 1)
	{
		Value += value;
        if(OnStatChanged != null)
		    OnStatChanged(Value);
		PlatformDependentStatImplementation.UpdateStat(this);
	}

	protected abstract void RegisterPlayerCharacter(CoreEntity player);
}
