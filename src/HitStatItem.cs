using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Increases when our player character hits the other character.
/// </summary>
[CreateAssetMenu(fileName = "HitStat", menuName = "Custom/Stats/Hit stat")]
public class HitStatItem : StatItem
{
	[SerializeField][Header("HitEntityTag")] private EntityTag _hitEntityTag;

	[SerializeField][Header("TeamFilter")] private bool _onlyRegisterOtherTeams = false;
	/// <summary>
	/// The default casts 31 as a flag mask for every team the filter can match.
	/// </summary>
	[SerializeField][HideInInspectorIf("_onlyRegisterOtherTeams")][BitMask(typeof(EntityTeam))] private EntityTeam _killEntityteamFilter = (EntityTeam)31;

	/// <summary>
	/// An empty list means any damage type counts.
	/// </summary>
	[SerializeField] private List<EDamageType> _damageTypesToCheck;
	
	// Additional list of weapons to check.
	[SerializeField] private List<Weapon> _weaponsToCheck;
	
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

        if (!TeamCheck(source, hittedEntity))
        {
            return;
        }

		// DAMAGE
		bool hasDamageType = _damageTypesToCheck.Count == 0 || _damageTypesToCheck.Contains(damageType);
		// WEAPON

		bool hasWeapon = _weaponsToCheck.Count == 0 || _weaponsToCheck.Find((weapon => weapon.UniqueHash == weaponHash));
		
		// Both filters must pass for the hit to count once, whatever the damage amount.
		if (hasDamageType && hasWeapon)
		{
			IncreaseStat(1);
		}
	}

    /// <summary>
    /// With _onlyRegisterOtherTeams set, only a different team passes and the mask is ignored;
    /// otherwise only the hit entity's team is tested against the mask, so hits on the player's own
    /// team can count.
    /// </summary>
    private bool TeamCheck(CoreEntity source, CoreEntity killedEntity)
    {
        // Invert the tags for only dishing out damage/karma to the other teams.
        if (_onlyRegisterOtherTeams && source.EntityTeam != killedEntity.EntityTeam)
        {
            return true;
        }

        // Only register with tags that match in the filter, we can only register YOURSELF with this which is mostly for karma based-stats.
        if (!_onlyRegisterOtherTeams && Bitmask.CompareBitmask(killedEntity.EntityTeam, _killEntityteamFilter))
        {
            return true;
        }

        return false;
    }
}
