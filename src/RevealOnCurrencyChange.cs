/*
 * Briefly shows, then fades, all child graphics whenever profile currency is added or removed.
 */
using UnityEngine;
using UnityEngine.UI;

public class RevealOnCurrencyChange : MonoBehaviour
{
    public float TimeVisibleAfterReveal = 3;

    protected float _lastChangeTimestamp;
    protected Graphic[] _graphics;

    private void Awake()
    {
        // Children are collected only once here, so graphics added later are not faded.
        _graphics = GetComponentsInChildren<Graphic>();
        ProfileManager.OnCurrencyAdded += OnCurrencyChanged;
        ProfileManager.OnCurrencyRemoved += OnCurrencyChanged;

        foreach (var graphic in _graphics)
        {
            graphic.enabled = false;
        }
    }

    public void OnCurrencyChanged(int amount)
    {
        // Unscaled time keeps the fade running even while timeScale is slowed or paused.
        _lastChangeTimestamp = Time.unscaledTime;
    }

    public void Update()
    {
        float timeSinceChange = Time.unscaledTime - _lastChangeTimestamp;
        foreach (var graphic in _graphics)
        {
            graphic.enabled = timeSinceChange < TimeVisibleAfterReveal;
            if (graphic.enabled)
            {
                Color color = graphic.color;
                // Alpha falls linearly to 0 over the visible window. With 3 seconds, 1.5 seconds
                // after a change gives 0.5.
                color.a = Mathf.Clamp01(1f - (timeSinceChange / TimeVisibleAfterReveal));
                graphic.color = color;
            }
        }
    }

    private void OnDestroy()
    {
        ProfileManager.OnCurrencyAdded -= OnCurrencyChanged;
        ProfileManager.OnCurrencyRemoved -= OnCurrencyChanged;
    }
}
