/*
 * Tints the Image with _unlockedColor if the linked hat is unlocked, and with _lockedColor
 * otherwise. A purchase does not recolour it, since OnHatBought is not overridden.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HatBackgroundLabel : AbstractHatDescriptionUIComponent
{
    [SerializeField]
    protected Color _lockedColor = Color.white;
    [SerializeField]
    protected Color _unlockedColor = Color.gray;
    protected override void LinkHatDescription(HatDescription desc)
    {
        GetComponent<Image>().color = desc.Unlocked ? _unlockedColor : _lockedColor;

    }
}
