/*
 * Vsync toggle that also disables the framerate dropdown while vsync is on, updating the dropdown
 * after Awake and again on every toggle change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof(Toggle) )]
public class VsyncToggle : SettingsToggle, ISettingsControl
{
    [SerializeField]
    protected TMPro.TMP_Dropdown _framerateDropdown;

    protected override void Awake()
    {
        base.Awake();
        SetDropdownBasedOnToggle();
    }

    protected void SetDropdownBasedOnToggle() {
        if ( !_toggle ) {
            _toggle = GetComponent<Toggle>();
        }
        _framerateDropdown.interactable = !_toggle.isOn;
    }

    public override void ValueChanged( bool value ) {
        base.ValueChanged( value );
        SetDropdownBasedOnToggle();
    }
}
