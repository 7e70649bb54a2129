/*
 * Shows Target and ImageTarget only while ShouldShowHighlight is true, and while shown sets the
 * localization term and the sprite. Either target may be left unassigned. ShouldShowHighlight is
 * evaluated up to three times per update.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

[RequireComponent(typeof(Selectable))]
public class TooltipLink : AbstractHighlightComponent
{
    public Localize Target;
    public LocalizedString Term;

    public Image ImageTarget;
    public Sprite Sprite;
    protected override void UpdateHighlight()
    {
        if (Target)
        {
            Target.gameObject.SetActive(ShouldShowHighlight());
        }
        if (ImageTarget)
        {
            ImageTarget.gameObject.SetActive(ShouldShowHighlight());
        }

        if(ShouldShowHighlight())
        {
            if (Target)
            {
                Target.SetTerm(Term.mTerm);
            }

            if (ImageTarget)
            {
                ImageTarget.sprite = Sprite;
            }
        }
    }
}
