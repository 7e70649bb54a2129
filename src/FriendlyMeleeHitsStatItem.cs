/*
 * Counts hits a character deals to a same-team entity carrying the hit tag, with the attacker
 * needing the player tags. Damage type and weapon lists narrow the count, and an empty list
 * accepts anything.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FriendlyMeleeHitStatStat", menuName = "Custom/Stats/Friendly melee hit stat")]
public class FriendlyMeleeHitsStatItem : StatItem
{
	[Header("HitEntityTag")]
	[SerializeField]
	private EntityTag _hitEntityTag;

	[SerializeField]
	private List<EDamageType> _damageTypesToCheck;

	[SerializeField]
	private List<Weapon> _weaponsToCheck;

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		player.OnDealtDamage += OnHit;
	}

	private void OnHit(CoreEntity source, CoreEntity hittedEntity, EDamageType damageType, int weaponHash, float damageAmount)
	{
		if (!source || !hittedEntity)
		{
			return;
		}

		if (!source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
		{
			return;
		}

		if (!hittedEntity.EntityTag.HasTag(_hitEntityTag))
		{
			return;
		}

		// Different teams are rejected, so only friendly hits count.
		if (source.EntityTeam != hittedEntity.EntityTeam)
		{
			return;
		}

		bool damageTypeCheck = _damageTypesToCheck.Count == 0 || _damageTypesToCheck.Contains(damageType);
		// The weapon is identified by comparing the reported hash with each listed weapon's
		// UniqueHash.
		bool weaponCheck = _weaponsToCheck.Count == 0 || _weaponsToCheck.Find(weapon => weapon != null && weapon.UniqueHash == weaponHash);
		if (damageTypeCheck && weaponCheck)
		{
			IncreaseStat(1);
		}
	}
}
