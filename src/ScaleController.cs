/*
 * ScaleControl pairs a priority with a scale factor. ScaleController keeps the active controls and
 * averages the scales of those with the lowest priority value. Every add, remove or recalculate
 * blends the local scale toward that factor times the scale captured in Awake. A blend time of
 * zero or less applies at once; otherwise Update moves each axis with SmoothDamp. Removal is by
 * reference, so callers keep the instance that AddActiveScale returns.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class ScaleControl
{
    public int Priority;
    public float Scale;

    public ScaleControl()
    {
        Priority = 0;
        Scale = 1;
    }

    public ScaleControl(int priority, float scale)
    {
        Priority = priority;
        Scale = scale;
    }

    public ScaleControl(ScaleControl control)
    {
        Priority = control.Priority;
        Scale = control.Scale;
    }
}

public class ScaleController : MonoBehaviour
{
    protected Vector3 _cachedScale = Vector3.one;
    /// <summary>
    /// Update stops while the object had a parent at Awake but has none now.
    /// </summary>
    protected bool _cachedHasParent = true;

    protected float _smoothTime;
    /// <summary>
    /// Per-axis SmoothDamp velocity, carried across frames and across new blends.
    /// </summary>
    protected Vector3 _velocity = Vector3.zero;

    protected List<ScaleControl> _activeScales = new List<ScaleControl>();
    protected Vector3 _currentTargetScale = Vector3.one;
    protected Vector3 _currentScale = Vector3.one;

    private void Awake()
    {
        _cachedScale = transform.localScale;
        _cachedHasParent = transform.parent != null;
    }

  public ScaleControl AddActiveScale(ScaleControl newScale, float blendTime)
  {
    // Add the scale
    _activeScales.Add(newScale);
    // Recalculate and blend
    BlendToScale(GetActiveAverageScale(), blendTime);

    return newScale;
  }

    public void RecalculateScalePriority(float blendTime)
    {
        BlendToScale(GetActiveAverageScale(), blendTime);
    }

    /// <summary>
    /// A control that is not in the list is ignored, but the target is still recalculated.
    /// </summary>
    public void RemoveActiveScale(ScaleControl control, float blendTime)
    {
        // Remove the scale
        _activeScales.Remove(control);
        // Recalculate scales
        BlendToScale(GetActiveAverageScale(), blendTime);
    }

    public void Reset()
    {
        _activeScales.Clear();
        BlendToScale(Vector3.one, 0.0f);
    }

    /// <summary>
    /// Sorting reorders the stored list. For example, controls (0,2), (0,1) and (1,5) give (2+1)/2
    /// = 1.5, and the priority-1 entry is ignored. An empty list gives 1.
    /// </summary>
    protected float GetActiveAverageScale()
    {
        if (_activeScales.Count <= 0)
        {
            return 1.0f;
        }

        float finalScale = 0.0f;

        _activeScales.Sort((a, b) => a.Priority.CompareTo(b.Priority));

        int priority = _activeScales[0].Priority;
        int scalesFound = 0;

        for (int i = 0; i < _activeScales.Count; ++i)
        {
            if (_activeScales[i].Priority > priority)
            {
                break;
            }
            else
            {
                finalScale += _activeScales[i].Scale;
                ++scalesFound;
            }
        }

        // If we had multiple, average the scale.
        finalScale = finalScale / scalesFound;

        return finalScale;
    }

    public void BlendToScale(float scale, float time = 0.0f)
    {
        BlendToScale(scale * Vector3.one, time);
    }

    public void BlendToScale(Vector3 scale, float time = 0.0f)
    {
        // An unchanged target returns early, so repeating the same request keeps the earlier blend
        // time.
        if (scale == _currentTargetScale) return;

        _currentTargetScale = scale;

        // A time of zero or less snaps the scale now. Otherwise only the target and time are
        // stored, and Update does the moving.
        if (time <= 0.0f)
        {
            _currentScale = _currentTargetScale;
            transform.localScale = Vector3.Scale(_currentTargetScale, _cachedScale);
        }

        _smoothTime = time;
    }

    private void Update()
    {
        if (_currentTargetScale == _currentScale || (_cachedHasParent && transform.parent == null))
        {
            return;
        }

        // Only axes that differ from the target are stepped.
        if (_currentTargetScale.x != _currentScale.x)
        {
            _currentScale.x = Mathf.SmoothDamp(_currentScale.x, _currentTargetScale.x, ref _velocity.x, _smoothTime);
        }
        if (_currentTargetScale.y != _currentScale.y)
        {
            _currentScale.y = Mathf.SmoothDamp(_currentScale.y, _currentTargetScale.y, ref _velocity.y, _smoothTime);
        }
        if (_currentTargetScale.z != _currentScale.z)
        {
            _currentScale.z = Mathf.SmoothDamp(_currentScale.z, _currentTargetScale.z, ref _velocity.z, _smoothTime);
        }

        // The result is scaled by the original scale. For example, a cached (2,2,1) at factor 1.5
        // gives (3,3,1.5).
        transform.localScale = Vector3.Scale(_currentScale, _cachedScale);
    }
}
