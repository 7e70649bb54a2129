/*
 * Copies the owner's localization term into the required Localize component, so the label shows
 * the entity's name in the current language.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[RequireComponent(typeof(Localize))]
public class EntityNameLabel : OwnedEntityUI
{
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        var localizeComponent = GetComponent<Localize>();
        localizeComponent?.SetTerm(owner.LocalizedName.mTerm);
    }
}
