using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Increases when our player character kills another character.
/// </summary>
[CreateAssetMenu(fileName = "KillStat", menuName = "Custom/Stats/Kill stat")]
public class KillStatItem : StatItem
{
    /// <summary>
    /// Counted only when the killed entity carries this tag.
    /// </summary>
    [SerializeField][Header("KillEntityTag")] protected EntityTag _killEntityTag;

    [SerializeField][Header("TeamFilter")] protected bool _onlyRegisterOtherTeams = false;
    /// <summary>
    /// The default casts 31 as a flag mask for every team the filter can match.
    /// </summary>
    [SerializeField][HideInInspectorIf("_onlyRegisterOtherTeams")][BitMask(typeof(EntityTeam))] protected EntityTeam _killEntityteamFilter = (EntityTeam)31;
    
    // Additional list of weapons to check.
    [SerializeField] [Header("Weapons")] protected List<Weapon> _weaponsToCheck;
    
    protected override void RegisterPlayerCharacter(CoreEntity player)
    {
        player.OnKill += OnKill;
    }

    /// <summary>
    /// Virtual so subclasses can add conditions; they should keep the same checks before calling
    /// IncreaseStat.
    /// </summary>
    protected virtual void OnKill(CoreEntity source, CoreEntity killedEntity, int weaponHash)
    {
        if (!source || !killedEntity)
        {
            return;
        }

        if (!source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
        {
            return;
        }

        if (!killedEntity.EntityTag.HasTag(_killEntityTag))
        {
            return;
        }

        if (!TeamCheck(source, killedEntity))
        {
            return;
        }
		
        // WEAPON
        bool hasWeapon = _weaponsToCheck.Count == 0 || _weaponsToCheck.Find((weapon => weapon.UniqueHash == weaponHash));

        if (hasWeapon)
        {
            IncreaseStat(1);
        }
    }

    /// <summary>
    /// With _onlyRegisterOtherTeams set, only a different team passes and the mask is ignored;
    /// otherwise only the killed entity's team is tested against the mask, so kills within the own
    /// team can count.
    /// </summary>
    protected bool TeamCheck(CoreEntity source, CoreEntity killedEntity)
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
