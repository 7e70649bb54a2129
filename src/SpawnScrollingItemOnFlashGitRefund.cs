/*
 * Spawns a scrolling UI item each time a FlashGit-class owner activates its class ability.
 * Subscribing and both unsubscribe paths use the same class check, so owners of other classes are
 * never hooked.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnScrollingItemOnFlashGitRefund : OwnedEntityUI
{
    public UIScrollingItem ScrollingItemPrefab;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if (owner && owner.HasClassComponent && owner.ClassComponent.GetCharacterClassId() == CharacterClassId.FlashGit)
        {
            owner.ClassComponent.OnAbilityActivated += OnAmmoRefund;
        }
    }

    private void OnAmmoRefund()
    {
            Instantiate(ScrollingItemPrefab, transform);
    }

    public override void UnlinkOwner()
    {
        // The class is checked again because the subscription was made only for FlashGit owners.
        if (Owner && Owner.HasClassComponent && Owner.ClassComponent.GetCharacterClassId() == CharacterClassId.FlashGit)
        {
            Owner.ClassComponent.OnAbilityActivated -= OnAmmoRefund;
        }
        base.UnlinkOwner();
    }

    private void OnDestroy()
    {
        // Covers destruction that happens without a prior UnlinkOwner.
        if (Owner && Owner.HasClassComponent && Owner.ClassComponent.GetCharacterClassId() == CharacterClassId.FlashGit)
        {
            Owner.ClassComponent.OnAbilityActivated -= OnAmmoRefund;
        }
    }
}
