/*
 * Shows a Slider's value as a whole number in the TMP_Text on this object, either raw or as a
 * percentage of the slider's range. The text is hidden while the slider is not interactable. Start
 * registers the listener and shows the starting value once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Text))]
public class SliderValueVisualizer : MonoBehaviour
{
    [SerializeField] protected bool _showPercentage;
    [SerializeField] protected Slider _slider;

    protected TMP_Text _text;

    protected void Start()
    {
        _text = GetComponent<TMP_Text>();

        if (_slider)
        {
            _slider.onValueChanged.AddListener(UpdateValue);
            UpdateValue(_slider.value);
        }
        else
        {
            Debug.LogError("Slider Value Visualizer did not have a slider assigned", this);
        }
    }

    void Update()
    {
        if (_text && _slider)
        {
            // Polled every frame, so the text follows interactable changes that fire no event.
            _text.enabled = _slider.interactable;
        }
    }

    protected void UpdateValue(float newValue)
    {
        float showValue = 0;
        if (_showPercentage)
        {
            // e.g. min 0.5, max 2, value 1.25 gives 0.75 / 1.5 * 100 = 50.
            showValue = ((newValue - _slider.minValue) / (_slider.maxValue - _slider.minValue)) * 100;
        }
        else
        {
            showValue = newValue;
        }

        // The cast truncates toward zero: 49.9 shows "49".
        _text.text = ((int) showValue).ToString(); 
    }
}
