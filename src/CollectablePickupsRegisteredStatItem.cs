/*
 * Counts collectable pickups: Init subscribes to the profile's pickup event,
 * RegisterPlayerCharacter keeps the character, and each pickup adds one only if that character
 * carries the player tags and the pickup's trigger tag matches the configured pickup tag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CollectablePickupsRegisteredStat", menuName = "Custom/Stats/Collectable pickups registered stat")]
public class CollectablePickupsRegisteredStatItem : StatItem
{
	[Header("PlayerTag")]
	private CoreEntity _source;

	[Header("PickupTag")]
	[SerializeField]
	private EntityTag _pickupTag;

	public override void Init()
	{
		base.Init();
		ProfileManager.OnRegisterCollectablePickup += RegisterCollectablePickup;
	}

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		_source = player.CoreEntity;
	}

	private void RegisterCollectablePickup(CollectablePickup pickup)
	{
		if (!_source || !pickup)
		{
			return;
		}

		if (!_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
		{
			return;
		}

		if (!_pickupTag.HasTag(pickup.TriggerTag))
		{
			return;
		}

		IncreaseStat(1);
	}

	/// <summary>
	/// Pairs with the subscription made in Init on the static profile event.
	/// </summary>
	private void OnDestroy()
	{
		ProfileManager.OnRegisterCollectablePickup -= RegisterCollectablePickup;
	}
}
