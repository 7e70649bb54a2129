/*
 * Writes the linked hat's Value into the TMP text.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class HatValueLabel : AbstractHatDescriptionUIComponent
{
    protected override void LinkHatDescription(HatDescription desc)
    {
        GetComponent<TMP_Text>().text = desc.Value.ToString();
    }
}
