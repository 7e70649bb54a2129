/*
 * Adds one to the stat for each unlocked weapon marked unlockable, and listens for unlocks from
 * Init until the object is destroyed. Once a player character is registered, unlocks count only
 * while that character carries the required player tags.
 */
#region Using Statements

using UnityEngine;

#endregion

[CreateAssetMenu(fileName = "BoughtWeaponsInShopStat", menuName = "Custom/Stats/Bought weapons in shop Stat")]
public class BoughtWeaponsInShopStatItem : StatItem
{
	private CoreEntity _source;

	public override void Init()
	{
		base.Init();

		ProfileManager.OnWeaponUnlocked += WeaponUnlocked;
	}

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		_source = player.CoreEntity;
	}


	private void WeaponUnlocked(Weapon weapon)
	{
		if(!weapon)
		{
			return;
		}

		if (_source && !_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
		{
			return; 
		}

		if (weapon.Unlockable)
		{
			IncreaseStat(1);
		}
	}

	void OnDestroy()
	{
		ProfileManager.OnWeaponUnlocked -= WeaponUnlocked;
	}
}
