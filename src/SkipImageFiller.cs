/*
 * Fills a progress image while a cutscene skip button is held, driven by events from
 * Cutscenes.Instance. SkipStarted shows the object and the skip counter and turns the completion
 * timestamp into seconds left. Update then fills from 0 to 1 on unscaled time. SkipEnded or a full
 * fill hides the bar, but after a completed hold the counter is left showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkipImageFiller : MonoBehaviour
{
    protected float _timeLeft;
    protected float _time;
    protected float _currentFill;
    protected bool _skippedThisAlready;
    
    [SerializeField] protected Image _image;
    [SerializeField] protected SlicedFilledImage _slicedFillImage;
    [SerializeField] protected GameObject _skipCounter;
    
    protected void Awake()
    {
        // Cutscenes.Instance must exist when this wakes; the object then deactivates itself until
        // SkipStarted shows it.
        Cutscenes.Instance.SkipStarted += StartFilling;
        Cutscenes.Instance.SkipEnded += EndFilling;
        Cutscenes.Instance.VideoEnded += OnVideoEnded;
        
        SetFill(0);
        gameObject.SetActive(false);
        DisableCounter();
    }

    private void OnVideoEnded()
    {
        gameObject.SetActive(false);
        DisableCounter();
        _skippedThisAlready = false;
    }

    protected void StartFilling(float skipEnd)
    {
        gameObject.SetActive(true);
        EnableCounter();
        _time = 0;
        // Example: skipEnd 102 at realtimeSinceStartup 100 gives 2 seconds, so after 1 second the
        // fill is 0.5.
        _timeLeft = skipEnd - Time.realtimeSinceStartup;
        float fill = _time / _timeLeft;
        SetFill(fill);
    }
    
    protected void Update()
    {
        // Fill is set before time advances, so each frame shows the previous frame's progress.
        float fill = _time / _timeLeft;
        SetFill(fill);
        
        _time += Time.unscaledDeltaTime;

        // A full fill marks the skip as done and hides the bar; the object going inactive stops
        // Update.
        if (_time > _timeLeft)
        {
            _skippedThisAlready = true;
            EndFilling();
        }
    }

    protected void SetFill(float fill)
    {
        if (_image)
        {
            _image.fillAmount = fill;
        }

        if (_slicedFillImage)
        {
            _slicedFillImage.FillAmount = fill;
        }
    }

    protected void EndFilling()
    {
        gameObject.SetActive(false);
        // Only an early release hides the counter; after a full fill it stays.
        if (_time <= _timeLeft)
        {
            DisableCounter();
        }

        _time = 0;
    }

    protected void EnableCounter()
    {
        if (_skipCounter)
        {
            _skipCounter.SetActive(true);
        }
    }

    protected void DisableCounter()
    {
        if (_skipCounter && !_skippedThisAlready)
        {
            _skipCounter.SetActive(false);
        }
    }

    protected void OnDestroy()
    {
        Cutscenes.Instance.SkipStarted -= StartFilling;
        Cutscenes.Instance.SkipEnded -= EndFilling;
        Cutscenes.Instance.VideoEnded -= OnVideoEnded;
    }
}
