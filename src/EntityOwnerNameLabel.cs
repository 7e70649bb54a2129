/*
 * Writes the owning player's name into the required text component, tinted with that player's
 * colour from the global list by player index; entities without an owner leave the text unchanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Text))]
public class EntityOwnerNameLabel : OwnedEntityUI
{
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if (!owner.HasOwner)
        {
            return;
        }
        var textComponent = GetComponent<TMP_Text>();
        if (textComponent)
        {
            textComponent.color = ZENMERENGlobalSettings.PlayerColours[owner.Owner.PlayerIndex];
            textComponent.text = owner.Owner.PlayerName;
        }
    }
}
