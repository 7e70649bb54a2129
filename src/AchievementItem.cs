/*
 * Defines one achievement asset that unlocks itself once its linked stat reports a value at or
 * above its threshold. Init subscribes the check to the stat's change event. Unlock marks the
 * achievement achieved, grants any linked hat, and notifies the achievement manager and the
 * platform layer, and it does so only once until Reset clears the flag.
 */
#region Using Statements

using I2.Loc;
using UnityEngine;

#pragma warning disable 1591

#endregion

[CreateAssetMenu(fileName = "AchievementItem", menuName = "Custom/Achievements/Achievement item")]
public class AchievementItem : ScriptableObject
{
	public LocalizedString Title;
	public LocalizedString Description;
	public string Id;
	public int PlaystationId = 0;
	public int XboxId = 0;

	public bool TrackProgress = false;
	public bool HiddenWhenLocked = false;
	public bool AwardToAllPlayers = false;

	public Sprite LockedIcon;
	public Sprite UnlockedIcon;

	public LocalizedString PS_Description;

	[SerializeField]
	private int _valueToReach;

	[SerializeField]
	private StatItem _linkedStat;

	[SerializeField]
	private HatDescription _linkedHat;

	public bool Achieved;

	private bool _verbose = false;

	/// <summary>
	/// This must run before the stat changes, or those changes never reach AchievementUnlockCheck;
	/// calling it twice subscribes the check twice.
	/// </summary>
	public void Init(bool verbose)
	{
		_verbose = verbose;

		if (_linkedStat)
		{
			_linkedStat.OnStatChanged += AchievementUnlockCheck;
		}
		else
		{
			LogVerbose("No stat linked");
		}
	}

	/// <summary>
	/// With a threshold of 10, a reported value of 9 does nothing and a value of 10 unlocks.
	/// </summary>
	public void AchievementUnlockCheck(int value)
	{
		if (value >= _valueToReach)
		{
			Unlock();
		}
	}

	public void SetProgress(int value)
	{
		_valueToReach = value;
	}

	public override string ToString()
	{
		return string.Format("[AchievementItem: Name={0}, Description={1}, LinkedStat={2}]", Title, Description, _linkedStat.name);
	}

	public void Unlock()
	{
		// Because of this guard, later checks past the threshold grant no further rewards and send
		// no further notifications.
		if (Achieved)
		{
			return;
		}

		Achieved = true;

		if (_linkedHat)
		{
			ProfileManager.UnlockHat(_linkedHat);
		}

		AchievementManager.AchievementUnlocked(this);
		PlatformDependentAchievementImplementation.UnlockedAchievement(this);
	}

	public void Reset()
	{
		Achieved = false;
	}

	private void LogVerbose(string message)
	{
		if (_verbose)
		{
			Debug.Log(message);
		}
	}
}
