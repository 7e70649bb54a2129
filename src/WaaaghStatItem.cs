/*
 * Counts WAAAGH activations. Each registered character that has the component gets a handler on
 * OnWaaaghStart, which adds one when that character carries the player tag.
 */
using UnityEngine;
using Photon.Pun;

[CreateAssetMenu(fileName = "WaaaghStat", menuName = "Custom/Stats/Waaagh stat")]
public class WaaaghStatItem : StatItem
{
	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		if (player.HasWaaaghComponent)
			player.WaaaghComponent.OnWaaaghStart += OnWaaaghActivated;
	}

	private void OnWaaaghActivated(WAAAGHComponent waaaghComponent)
    {
        if (!waaaghComponent || !waaaghComponent.CoreEntity)
            return;

		if (!waaaghComponent.CoreEntity.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
			return;
		
        IncreaseStat();
    }
}
