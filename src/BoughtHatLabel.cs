/*
 * Enables its TMP text if the linked hat is already unlocked, or when the container reports a
 * purchase. This code never disables the text.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class BoughtHatLabel : AbstractHatDescriptionUIComponent
{
    private TMP_Text _boughtText;
    protected override void LinkHatDescription(HatDescription desc)
    {
        _boughtText = GetComponent<TMP_Text>();
        if (desc.Unlocked)
        {
            _boughtText.enabled = true;
        }
    }

    protected override void OnHatBought()
    {
        _boughtText.enabled = true;
    }
}
