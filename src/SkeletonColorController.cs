/*
 * ColorControl pairs a priority with a colour. SkeletonColorController keeps the active controls
 * and tints a Spine skeleton with the average RGB of the lowest priority value. Alpha is set
 * separately by BlendToAlpha. Both blend methods take the current colour as the start, reset the
 * timer and store a target. A time of zero or less applies the target now; otherwise Update
 * interpolates each channel linearly over the blend time and writes the result to the skeleton.
 * Reset clears the controls and snaps back to the colour read in Awake.
 */
using UnityEngine;
using Spine.Unity;
using System;
using System.Collections.Generic;

[Serializable]
public class ColorControl
{
    public int Priority;
    public Color Color;

    public ColorControl()
    {
        Priority = 0;
        Color = Color.white;
    }

    public ColorControl(int priority, Color color)
    {
        Priority = priority;
        Color = color;
    }
    public ColorControl(ColorControl control)
    {
        Priority = control.Priority;
        Color = control.Color;
    }
}

[RequireComponent(typeof(SkeletonMecanim))]
public class SkeletonColorController : MonoBehaviour
{
    private SkeletonMecanim _skeletonMecanim;
    protected List<ColorControl> _activeColors = new List<ColorControl>();
    /// <summary>
    /// Stays white if the skeleton does not exist yet at Awake.
    /// </summary>
    protected Color _startingColor = Color.white;
    // Lerped fade info
    protected Color _startLerpColor = Color.white;
    protected Color _targetLerpColor = Color.white;
    protected Color _currentLerpColor = Color.white;
    /// <summary>
    /// Seconds since the last blend began. Divided by _smoothTime, it gives the lerp fraction.
    /// </summary>
    protected float _timer;
    protected float _smoothTime;

    /// <summary>
    /// This is the alpha currently shown, not the target, so it reads mid-value during a fade.
    /// </summary>
    public float Alpha => _currentLerpColor.a;

    private void Awake()
    {
        _skeletonMecanim = GetComponent<SkeletonMecanim>();
        if (_skeletonMecanim.skeleton != null)
        {
            _startingColor = _skeletonMecanim.skeleton.GetColor();
        }
    }

    public ColorControl AddActiveColor(ColorControl newColor, float blendTime)
    {
        // Add the color
        _activeColors.Add(newColor);
        // Recalculate and blend
        BlendToColor(GetActiveAverageColor(), blendTime);

        return newColor;
    }

    /// <summary>
    /// Removal is by reference, so pass the instance that AddActiveColor returned.
    /// </summary>
    public void RemoveActiveColor(ColorControl control, float blendTime)
    {
        // Remove the color
        _activeColors.Remove(control);
        // Recalculate and blend
        BlendToColor(GetActiveAverageColor(), blendTime);
    }

    /// <summary>
    /// Averages RGB over the lowest Priority value. Example: red and blue at priority 0 give (0.5,
    /// 0, 0.5). An empty list returns white at the current target alpha.
    /// </summary>
    protected Color GetActiveAverageColor()
    {
        if (_activeColors.Count <= 0)
        {
            return new Color(1f, 1f, 1f, _targetLerpColor.a);
        }

        Color finalColor = Color.black;

        // Sorts the stored list in place by ascending priority.
        _activeColors.Sort((a, b) => a.Priority.CompareTo(b.Priority));

        int priority = _activeColors[0].Priority;
        int colorsFound = 0;
        for (int i = 0; i < _activeColors.Count; ++i)
        {
            if (_activeColors[i].Priority > priority)
            {
                break;
            }
            else
            {
                // Alpha is summed too, but it is replaced below.
                finalColor += _activeColors[i].Color;
                ++colorsFound;
            }
        }

        // If we had multiple, average the color.
        finalColor = finalColor / colorsFound;
        // Alpha is not averaged; it is taken from the current target, so colour requests leave the
        // current fade untouched.
        finalColor.a = _targetLerpColor.a;

        return finalColor;
    }

    public void Reset()
    {
        _activeColors.Clear();
        // Snaps every channel, alpha included, back to the starting colour.
        BlendToColor(_startingColor, 0);
    }

    public void RecalculateColorPriority(float blendTime)
    {
        BlendToColor(GetActiveAverageColor(), blendTime);
    }

    public void BlendToColor(Color targetColor, float time)
    {
        // Starting from the displayed colour means an interrupted blend continues without a jump.
        _startLerpColor = _currentLerpColor;
        _timer = 0.0f;
        _targetLerpColor = targetColor;

        // Start, current and target all become equal here, so Update stays idle.
        if (time <= 0.0f)
        {
            _startLerpColor = _targetLerpColor;
            _currentLerpColor = _targetLerpColor;
            if (_skeletonMecanim)
            {
                var skeleton = _skeletonMecanim.skeleton;
                if (skeleton == null) return;

                skeleton.SetColor(_startLerpColor);
            }
        }

        _smoothTime = time;
    }

    public void BlendToAlpha(float alpha, float time)
    {
        _startLerpColor = _currentLerpColor;
        _timer = 0.0f;
        // Only the target alpha changes, and RGB targets stay as they were. For example, a fade to
        // 0 over 0.5 s leaves the tint alone.
        _targetLerpColor.a = alpha;

        if (time <= 0.0f)
        {
            _startLerpColor = _targetLerpColor;
            _currentLerpColor = _targetLerpColor;

            var skeleton = _skeletonMecanim.skeleton;
            if (skeleton == null) return;

            skeleton.SetColor(_startLerpColor);
        }

        _smoothTime = time;
    }

    public void Update()
    {
        if (_currentLerpColor == _targetLerpColor)
        {
            return;
        }

        // Mathf.Lerp clamps its fraction at 1, so after _smoothTime seconds each channel lands
        // exactly on target and the equality check ends the blend. For example, alpha going 1 to 0
        // over 0.5 s reads 0.5 at 0.25 s.
        _timer += Time.deltaTime;
        if (_currentLerpColor.r != _targetLerpColor.r)
        {
            _currentLerpColor.r = Mathf.Lerp(_startLerpColor.r, _targetLerpColor.r, _timer / _smoothTime);
        }
        if (_currentLerpColor.g != _targetLerpColor.g)
        {
            _currentLerpColor.g = Mathf.Lerp(_startLerpColor.g, _targetLerpColor.g, _timer / _smoothTime);
        }
        if (_currentLerpColor.b != _targetLerpColor.b)
        {
            _currentLerpColor.b = Mathf.Lerp(_startLerpColor.b, _targetLerpColor.b, _timer / _smoothTime);
        }
        if (_currentLerpColor.a != _targetLerpColor.a)
        {
            _currentLerpColor.a = Mathf.Lerp(_startLerpColor.a, _targetLerpColor.a, _timer / _smoothTime);
        }

        // The skeleton is fetched each frame and may still be null, in which case this frame's
        // colour is not applied.
        var skeleton = _skeletonMecanim.skeleton;
        if (skeleton == null) return;

        skeleton.SetColor(_currentLerpColor);
    }
}
