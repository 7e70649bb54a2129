/*
 * Shows the sprite of each newly linked hat on the Image.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HatImage : AbstractHatDescriptionUIComponent
{
    protected override void LinkHatDescription(HatDescription desc)
    {
        GetComponent<Image>().sprite = desc.Sprite;
    }
}
