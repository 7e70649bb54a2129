/*
 * Serves as a base for versus settings toggles. On Start it hooks the Toggle's change event and
 * fetches the current settings. On each change the subclass writes the value through
 * ToggleSettingChanged, and then the settings are synced to the room.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class VersusToggle : MonoBehaviour
{
    protected Toggle          _toggle;

    protected VersusSettings  _currentSettings;

    protected virtual void Start()
    {
        _toggle = GetComponent<Toggle>();

        _toggle.onValueChanged.AddListener(ToggleValueChanged);

        FindSettings();
    }

    private void ToggleValueChanged(bool value)
    {
        if (_currentSettings == false)
        {
            FindSettings();
        }

        ToggleSettingChanged(value);
        
        _currentSettings.SyncValues();
    }

    /// <summary>
    /// Calles when the toggle's value changes, it's overridden by different toggles
    /// </summary>
    protected virtual void ToggleSettingChanged(bool value)
    {

    }

    protected void FindSettings()
    {
        _currentSettings = VersusSettingsLibrary.GetCurrentSettings();
    }
}
