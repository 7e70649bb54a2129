/*
 * Adds one to the stat for each unlocked hat that is visible in the store, and listens for unlocks
 * from Init until the object is destroyed. Once a player character is registered, unlocks count
 * only while that character carries the required player tags.
 */
#region Using Statements


using UnityEngine;

#endregion

[CreateAssetMenu(fileName = "BoughtHatsInShopStat", menuName = "Custom/Stats/Bought hats in shop stat")]
public class BoughtHatsInShopStatItem : StatItem
{
	private CoreEntity _source;

	public override void Init()
	{
		base.Init();

		ProfileManager.OnHatUnlocked += HatUnlocked;
	}

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		_source = player.CoreEntity;
	}

	private void HatUnlocked(HatDescription hat)
	{
		if(!hat)
		{
			return;
		}

		if (_source && !_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
		{
			return;
		}

		if (hat.VisibleInStore)
		{
			IncreaseStat(1);
		}
	}

	void OnDestroy()
	{
		ProfileManager.OnHatUnlocked -= HatUnlocked;
	}
}
