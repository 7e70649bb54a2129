using UnityEngine;

/// <summary>
/// Increases when our character's health is changed by a source with a given EntityTag.
/// </summary>
[CreateAssetMenu(fileName = "HealthChangedStat", menuName = "Custom/Stats/Health changed stat")]
public class HealthChangedStatItem : StatItem
{
    /// <summary>
    /// Counted only when the changing source carries this tag; the owner is checked separately
    /// against the player tag.
    /// </summary>
    [SerializeField][Header("SourceTag")] private EntityTag _sourceTag;
    
    protected override void RegisterPlayerCharacter(CoreEntity player)
    {
        if (player.HasHealthComponent)
        {
            player.HealthComponent.OnHealthChangedEvent += OnHealthChanged;
        }
    }

    private void OnHealthChanged(HealthComponent context, CoreEntity source, float previousHealth, float newHealth)
    {
        // Both the source and the health component may be destroyed Unity objects, so the implicit
        // bool check covers null and destroyed alike.
        if (!source || !context)
        {
            return;
        }
        
        // Is this our character?
        if (!context.CoreEntity.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
        {
            return;
        }

        // Is the source tagged with the tag we are looking for?
        if (!source.EntityTag.HasTag(_sourceTag))
        {
            return;
        }
		
        // Every change counts as one, whether health went up or down and by any amount.
        IncreaseStat(1);
    }
}
