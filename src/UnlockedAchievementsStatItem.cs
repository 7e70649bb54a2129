/*
 * Counts achievement unlocks, adding one for each AchievementManager.OnAchievementUnlocked event.
 * It subscribes in Init and unsubscribes in OnDestroy.
 */
using UnityEngine;
using Photon.Pun;

[CreateAssetMenu(fileName = "UnlockedAchievementsStatItem", menuName = "Custom/Stats/Unlock achievements stat item")]
public class UnlockedAchievementsStatItem : StatItem
{
	private CoreEntity _source;

	public override void Init()
	{
		base.Init();

        AchievementManager.OnAchievementUnlocked += AchievementUnlocked;
	}

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		_source = player.CoreEntity;
	}

	private void AchievementUnlocked(AchievementItem achievement)
	{
		if (!achievement)
			return;

		// Before any character is registered, every unlock counts. After that, the character must
		// carry the player tag.
		if (_source && !_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
			return;

		IncreaseStat();
	}

	private void OnDestroy()
	{
		AchievementManager.OnAchievementUnlocked -= AchievementUnlocked;
	}
}
