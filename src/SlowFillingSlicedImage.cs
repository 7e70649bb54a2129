/*
 * Animates a bar made of three sliced images: a foreground, a gain bar and a depletion bar. On a
 * decrease, the foreground jumps to the target while the depletion bar eases down. On an increase,
 * the gain bar jumps to the target while the foreground eases up. Update eases _currentFillAmount
 * from _prevFillAmount to _targetFillAmount with SmoothStep over FillDelay seconds. The easing
 * counts from _startTimeStamp, which the FillAmount setter restarts.
 */
using UnityEngine;

public class SlowFillingSlicedImage : MonoBehaviour
{
    [SerializeField] protected SlicedFilledImage _delayedGainBar;

    [SerializeField] protected SlicedFilledImage _delayedDepletionBar;

    [SerializeField] protected SlicedFilledImage _foreGroundBar;

    /// <summary>
    /// Seconds the easing takes to reach the target.
    /// </summary>
    [SerializeField] protected float FillDelay = 1.0f;

    /// <summary>
    /// Changes no larger than this keep the running timer, so small repeated updates continue the
    /// current ease instead of restarting it.
    /// </summary>
    [SerializeField] protected float _minValueToShowDelay = 0.01f;

    protected float _startTimeStamp;
    protected float _targetFillAmount = 1f;
    protected float _currentFillAmount = 1f;
    protected float _prevFillAmount =1f;

    protected bool _refreshStartTimestamp;

    public Color color
    {
        get => _foreGroundBar.color;
        set => _foreGroundBar.color = value;
    }

    /// <summary>
    /// Sets every value and bar to the same amount, so Update returns at once and nothing animates.
    /// </summary>
    public void ForceFillAmount(float forcedFillAmount)
    {
        _targetFillAmount = forcedFillAmount;
        _prevFillAmount = forcedFillAmount;
        _currentFillAmount = forcedFillAmount;
        _foreGroundBar.FillAmount = forcedFillAmount;
        _delayedGainBar.FillAmount = forcedFillAmount;
        _delayedDepletionBar.FillAmount = forcedFillAmount;
    }

    public float FillAmount
    {
        get => _targetFillAmount;
        set
        {
            // e.g. a target of 0.8 set to 0.5 differs by 0.3, which is more than 0.01, so the
            // timer restarts.
            if(Mathf.Abs(value - _targetFillAmount) >_minValueToShowDelay)
            {
                _startTimeStamp = Time.time;
                //bar was off screen - delay timer messed up
                _refreshStartTimestamp = !gameObject.activeInHierarchy;
            }
            _targetFillAmount = value;
            // The ease restarts from the value shown now, so a change made mid-animation continues
            // without a jump.
            _prevFillAmount = _currentFillAmount;

            _delayedGainBar.FillAmount = _targetFillAmount;
            
            // Decrease: the foreground drops at once, and Update eases the depletion bar down
            // behind it.
            if (_targetFillAmount < _currentFillAmount)
            {
                _foreGroundBar.FillAmount = _targetFillAmount;
                return;
            }
            else
            {
                // Increase: the depletion bar jumps to the target, and Update eases the foreground
                // up toward the gain bar.
                _delayedDepletionBar.FillAmount = _targetFillAmount;
            }
        }
    }

    private void Update()
    {
        if(_targetFillAmount == _currentFillAmount)
        {
            return;
        }

        // A value set while inactive carries a stale timestamp, so the timer restarts on the first
        // active frame.
        if (_refreshStartTimestamp)
        {
            _refreshStartTimestamp = false;
            _startTimeStamp = Time.time;
        }
        var progress = (Time.time - _startTimeStamp) / FillDelay;
        // SmoothStep clamps progress to 0..1, so after FillDelay the result equals the target
        // exactly and the early return stops the work; e.g. 0.8 to 0.5 with FillDelay 1 gives 0.65
        // after half a second.
        _currentFillAmount = Mathf.SmoothStep(_prevFillAmount, _targetFillAmount, progress);


        // At or above the target means the bar is falling, so the depletion bar tracks the eased
        // value.
        if (_targetFillAmount <= _currentFillAmount)
        {
            _delayedDepletionBar.FillAmount = _currentFillAmount;
            return;
        }
        
        if(_targetFillAmount >= _currentFillAmount)
        {
            _foreGroundBar.FillAmount = _currentFillAmount;
            return;
        }
    }
}
