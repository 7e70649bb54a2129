using UnityEngine;

/// <summary> Highlight component that manages the states of UI objects via the activition of an indicator object </summary>
public class ShowIndicatorOnHighlighted : AbstractHighlightComponent
{
    /// <summary> The object that should appear or disappear when we highlight this object </summary>
    [SerializeField] protected GameObject _indicatorObject = null;

    /// <summary> Setting up the highlight indicator and disabling the component if nothing is assigned </summary>
    protected void Awake()
    {
        // Converting a Unity object to bool treats a missing or destroyed indicator as false,
        // which disables the component. The event handlers are interface calls, so they still run;
        // UpdateHighlight guards against the missing indicator itself.
        enabled = _indicatorObject;
    }

    /// <summary> Bringing up the indicator arrow to highlight the object </summary>
    protected override void UpdateHighlight()
    {
        if (_indicatorObject)
        {
            _indicatorObject.SetActive(ShouldShowHighlight());
        }
    }
}
