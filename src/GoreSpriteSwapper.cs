/*
 * Sets the sprite once on Awake from the gore option: the ON sprite when gore is enabled,
 * otherwise the OFF sprite.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class GoreSpriteSwapper : MonoBehaviour
{
    [Tooltip("Spawn this particle if the GoreToggle is ON")]
    public Sprite GoreONSprite;

    [Tooltip("Spawn this particle if the GoreToggle is OFF")]
    public Sprite GoreOFFSprite;

    private void Awake()
    {
        UpdateGore();
    }

    protected void UpdateGore()
    {
        SpriteRenderer component = GetComponent<SpriteRenderer>();
        if (Options.GetToggleValue(ToggleOptions.Gore))
        {
            component.sprite = GoreONSprite;
        }
        else
        {
            component.sprite = GoreOFFSprite;
        }
    }
}
