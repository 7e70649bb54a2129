using UnityEngine;
using UnityEngine.UI;

/// <summary> UI element that visualizes how much air an entity has left </summary>
public class AirVisualizer : OwnedEntityUI
{
    /// <summary> The air component linked to the UI in order to draw the amount of air left </summary>
    protected AirComponent _airComp;

    /// <summary> UI indicator showing how much air is left </summary>
    protected Image _fillImage;

    /// <summary> Linking the ownedEntity to this UI element </summary>
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if (!owner.HasAirComponent)
        {
            // Only this component is removed, so the image stays in place; owners without air
            // never subscribe.
            Destroy(this);
            return;
        }
        _fillImage = GetComponent<Image>();
        _airComp = owner.AirComponent;
        _airComp.AirChangedEvent += DoAirChange;
    }

    /// <summary> Changing the UI element to the appropriate fill amount </summary>
    protected void DoAirChange(float airFillPercentage)
    {
        // While the air component is disabled the bar shows full, whatever value is reported.
        if (_airComp.enabled)
        {
            _fillImage.fillAmount = airFillPercentage;
        }
        else
        {
            _fillImage.fillAmount = 1f;
        }
    }
}
