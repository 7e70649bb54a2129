/*
 * Counts campaign levels finished at or above a minimum difficulty, each level at most once. Init
 * seeds a list with levels already finished to that standard without raising the stat. Later
 * completion events then add one per newly qualifying level, and the list is what stops repeats.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "CompletedLevelsStat", menuName = "Custom/Stats/Completed levels stat")]
public class CompletedLevelsStatItem : StatItem
{
	[SerializeField]
	private Difficulty _minimumDifficultyToComplete = Difficulty.Normal;

	private List<LevelDescription> _completedLevelsOnDifficulty = new List<LevelDescription>();

	private CoreEntity _source;

	public override void Init()
	{
		base.Init();
		ProfileManager.OnCampaignLevelCompleted += LevelCompleted;

		var completedLevels = LevelCollection.CampaignLevels;
		foreach (var level in completedLevels)
		{
			if (IsLevelCompletedOnDifficulty(level))
			{
				_completedLevelsOnDifficulty.Add(level);
			}
		}
	}

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		_source = player.CoreEntity;
	}

	private void LevelCompleted(LevelDescription completedLevel)
	{
		if (!_source || completedLevel == null)
		{
			return;
		}

		if (!_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
		{
			return;
		}

		if (IsLevelCompletedOnDifficulty(completedLevel))
		{
			IncreaseStat(1);
			_completedLevelsOnDifficulty.Add(completedLevel);
		}
	}

	private bool IsLevelCompletedOnDifficulty(LevelDescription level)
	{
		// Returns true only for a level not already listed whose completed difficulty compares at
		// or above the minimum; the list check keeps a replayed level from counting twice.
		return !_completedLevelsOnDifficulty.Contains(level) && ProfileManager.LevelProgress.LevelCompletedDifficulty(level) >= _minimumDifficultyToComplete;
	}

	private void OnDestroy()
	{
		ProfileManager.OnCampaignLevelCompleted -= LevelCompleted;
	}
}
