/*
 * Shows the active weapon's overheat level each frame as text, a colour blend and a rotated arrow.
 * Weapons without an Overheat mod deactivate the indicator, which also stops Update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeatIndicator : WeaponIndicator
{
    protected Overheat _overheatMod;

    public Color DefaultColor = Color.white;
    public Color OverheatColor = Color.red;

    public Image OverheatBackgroundImage;
    public Transform OverheatArrowIndicator;

    public TMP_Text HeatText;

    public float BaseRotation;
    public float MaxRotation;
    
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);
        _overheatMod = _activeWeapon.GetActiveMod<Overheat>();
        if (!_overheatMod)
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Example: heat 30 against a 60 limit gives 0.5, a colour halfway to OverheatColor and an
        // arrow halfway between BaseRotation and MaxRotation; Color.Lerp and Mathf.Lerp clamp, so
        // heat above the limit stays at the maximum.
        var percent = _overheatMod.Heat / _overheatMod.OverheatLimit;
        var displayColor = Color.Lerp(DefaultColor, OverheatColor, percent);
            
        if (HeatText)
        {
            HeatText.text = _overheatMod.Heat.ToString();
            HeatText.color = displayColor;
        }

        if (OverheatBackgroundImage)
        {
            OverheatBackgroundImage.color = displayColor;
        }

        if (OverheatArrowIndicator)
        {
            OverheatArrowIndicator.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(BaseRotation, MaxRotation, percent));
        }
    }
}
