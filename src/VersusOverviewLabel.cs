/*
 * Displays one field of the current versus settings as "LabelName: value" and refreshes whenever
 * VersusSettings.OnValueChange fires. The field is read by reflection through the name in
 * PropertyName. Negative int or float values show NegativeValueLabel instead, unless that label is
 * empty.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class VersusOverviewLabel : MonoBehaviour
{
    public string PropertyName = "";
    public string LabelName = "";
    public string NegativeValueLabel = "Unlimited";

    protected TMP_Text   _label;

    protected object     test;

    protected void Awake()
    {
        VersusSettingsLibrary.GetCurrentSettings();
        _label = GetComponent<TMP_Text>();

        ValueChanged();

        VersusSettings.OnValueChange += ValueChanged;
    }

    protected void OnDestroy()
    {
        VersusSettings.OnValueChange -= ValueChanged;
    }

    protected void ValueChanged()
    {
        VersusSettings currentSettings  = VersusSettingsLibrary.GetCurrentSettings();
        // PropertyName must name a public field of VersusSettings; GetField returns null for
        // anything else, and the GetValue call on it then throws.
        object         propertyValue    = currentSettings.GetType().GetField(PropertyName).GetValue(currentSettings);
        string         propertyValueStr = propertyValue.ToString();

        // If the property is a number and it's set to a negative value we'll use the negative label instead
        if (propertyValue is int intValue && intValue < 0 || propertyValue is float floatValue && floatValue < 0)
        {
            if (string.IsNullOrEmpty(NegativeValueLabel) == false)
            {
                propertyValueStr = NegativeValueLabel;
            }
        }

        _label.text = LabelName + ": " + propertyValueStr;
    }
}
