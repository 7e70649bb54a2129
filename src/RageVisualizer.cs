/*
 * Shows the owner's rage as a fraction of its maximum on a slow-filling bar. SetOwner needs an
 * assigned bar and a rage component, and snaps the bar straight to the current value. After that,
 * Update sets the bar's fill every frame and switches to the full colour once rage reaches the
 * maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class RageVisualizer : OwnedEntityUI
{
    [Header("Predefined Rage Sections")]
    [SerializeField]
    protected SlowFillingSlicedImage _rageBar;

    [Header("Predefined Rage Sections")]
    [SerializeField]
    protected Color _defaultColor;

    [SerializeField]
    protected Color _sectionFullColor;

    protected WAAAGHComponent _waaaghComponent;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        // Without a bar the component returns early but stays alive. Update then does nothing,
        // because no rage component was stored.
        if (_rageBar == null)
        {
            Debug.LogWarning(owner.name + ": Waaagh bar visualization does not have a bar assigned in the editor");
            return;
        }

        if (!owner.HasWaaaghComponent)
        {
            Debug.LogWarning(owner.name + ": No EnergyComponent to add the visualizer to");
            Destroy(this);
            return;
        }

        _waaaghComponent = owner.WaaaghComponent;

        // Forcing the fill sets it at once, so the bar does not animate up from empty on first
        // link. Rage is clamped to 0..MaxRage, so 150 out of 100 shows as 1.
        _rageBar.ForceFillAmount((Mathf.Clamp(_waaaghComponent.CurrentRage, 0, _waaaghComponent.MaxRage) / _waaaghComponent.MaxRage));
    }

    private void Update()
    {
        UpdateRage();
    }

    private void UpdateRage()
    {
        if (!_waaaghComponent || _rageBar == null)
        {
            return;
        }

        float progression = Mathf.Clamp(_waaaghComponent.CurrentRage, 0, _waaaghComponent.MaxRage) / _waaaghComponent.MaxRage;
        _rageBar.FillAmount = progression;
        // The full colour appears only when the clamped progression reaches exactly 1.
        _rageBar.color = (progression >= 1.0f) ? _sectionFullColor : _defaultColor;
    }
}
