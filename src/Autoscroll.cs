/*
 * Scrolls a RectTransform upward by raising its anchoredPosition.y each frame, starting from the y
 * it had in Awake. Holding any button on any Rewired player builds up held time, which raises
 * speed toward the max multiplier, and letting go drains it at the same rate. In the last
 * _slowDownDistance units before the limit the step is scaled down. On passing the limit it either
 * jumps back to the start or stops at the end and disables itself.
 */
using Rewired;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class Autoscroll : MonoBehaviour
{
    [SerializeField]
    float _defaultScrollSpeed = 50f;
    [SerializeField]
    float _maxScrollSpeedMultiplier = 2.5f;
    [SerializeField]
    float _minScrollSpeedMultiplier = 0.01f;
    [SerializeField]
    float _timeToAccelerateToMax = 1.0f; // Tweak this to balanace accumulation and decay time to your needs.
    [SerializeField]
    float _maximumScrollDistance = 2000;
    [SerializeField]
    float _slowDownDistance = 100;
    [SerializeField]
    bool _resetUponReachingMax;

    float _timeSpeedUpHeld;
    /// <summary>
    /// Start y taken in Awake. Every distance below is measured from it.
    /// </summary>
    float _initialTranslation;

    RectTransform _transform;

    protected void Awake()
    {
        _transform = GetComponent<RectTransform>();
        _initialTranslation = _transform.anchoredPosition.y;
    }

    protected void Update()
    {
        bool speedUpButtonHeld = false;
        foreach (Rewired.Player player in ReInput.players.AllPlayers)
        {
            if (player.GetAnyButton())
            {
                speedUpButtonHeld = true;
                break;
            }
        }

        if (speedUpButtonHeld)
        {
            // Held time is clamped to [0, _timeToAccelerateToMax], so the speed ramp saturates
            // instead of growing without bound.
            _timeSpeedUpHeld = Mathf.Min(_timeSpeedUpHeld + Time.deltaTime, _timeToAccelerateToMax);
        }
        else
        {
            _timeSpeedUpHeld = Mathf.Max(_timeSpeedUpHeld - Time.deltaTime, 0f);
        }

        // With defaults and half a second held, the speed is 50 * Lerp(1, 2.5, 0.5) = 87.5 units
        // per second, before multiplying by deltaTime.
        float scroll = _defaultScrollSpeed * Mathf.Lerp(1f, _maxScrollSpeedMultiplier, _timeSpeedUpHeld / _timeToAccelerateToMax);
        scroll *= Time.deltaTime;

        Vector2 translation = _transform.anchoredPosition;
        // Example with start 0, max 2000, slow-down 100, y 1950 and step 1: (2000 - 1950 - 1) /
        // 100 = 0.49, so the step is scaled by Lerp(0.01, 1, 0.49), about 0.495.
        if (translation.y + scroll > _maximumScrollDistance + _initialTranslation - _slowDownDistance)
        {
            scroll *= Mathf.Lerp(
                _minScrollSpeedMultiplier, 1,
                (_maximumScrollDistance + _initialTranslation - translation.y - scroll) / _slowDownDistance
            );
        }

        // Disabling the component stops Update, so the content stays pinned at the end.
        if(translation.y - _initialTranslation + scroll > _maximumScrollDistance)
        {
            if(_resetUponReachingMax)
            {
                translation.y = _initialTranslation;
            }
            else
            {
                translation.y = _initialTranslation + _maximumScrollDistance;
                this.enabled = false;
            }
        }
        else
        {
            translation.y += scroll;
        }
        _transform.anchoredPosition = translation;
    }
}
