/*
 * Counts ability activations of a character that has a class component, one per activation while
 * the character carries the player tags; characters without the component are not hooked.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FlashGitAmmoReturnedStat", menuName = "Custom/Stats/FlashGit ammo returned stat")]
public class FlashGitAmmoRefundedStatItem : StatItem
{
	private CoreEntity _source;
	
	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		if (player.HasClassComponent)
		{
			_source = player;
			player.ClassComponent.OnAbilityActivated += AmmoRefunded;
		}
	}

	private void AmmoRefunded()
	{
		if (!_source)
		{
			return;
		}

		if (!_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
		{
			return;
		}

		IncreaseStat(1);
	}
}
