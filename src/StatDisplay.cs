/*
 * Base for stat labels that fill their text once, on Start, from DisplayValue.
 */
using UnityEngine;

using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public abstract class StatDisplay : MonoBehaviour
{
    protected TextMeshProUGUI _textDisplay;

    protected void Start()
    {
        // With a Localize component the subclass sets a term itself, so the returned string is
        // ignored.
        if (GetComponent<I2.Loc.Localize>())
        {
            DisplayValue();
            return;
        }

        _textDisplay = GetComponent<TextMeshProUGUI>();
        _textDisplay.text = DisplayValue();
    }

    protected abstract string DisplayValue();
}
