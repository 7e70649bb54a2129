using UnityEngine;

/// <summary> Highlight component that manages the states of UI objects via zoom effects </summary>
public class ZoomOnHighlighted : AbstractHighlightComponent
{
    /// <summary> How big to make this object when it's highlighted </summary>
    [SerializeField] protected Vector3 _localHighlightedScale = Vector3.one;

    /// <summary> Cached local scale for which to set the object back to before being highlighted </summary>
    protected Vector3 _cachedLocalScale;

    /// <summary> Setting up our local scale </summary>
    protected void Awake()
    {
        // The scale at Awake is the unhighlighted scale, so changing the scale elsewhere after
        // that is overwritten on the next highlight change.
        _cachedLocalScale = transform.localScale;
    }

    /// <summary> Picking our scale depending on whether our element is highlighted </summary>
    protected override void UpdateHighlight()
    {
        // _localHighlightedScale is an absolute local scale, not a multiplier of the cached one.
        transform.localScale = ShouldShowHighlight() ? _localHighlightedScale : _cachedLocalScale;
    }
}
