/*
 * Switches a ProfileCounter to this toggle's tab when the toggle is turned on.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ProfileCounterToggle : MonoBehaviour
{
    [SerializeField]
    protected ProfileCounter _profileCounter;
    [SerializeField]
    protected ProfileTab _profileTab;
    protected Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ToggleChanged);
    }

    public void ToggleChanged(bool value)
    {
        // Turning a toggle off is ignored, so only a toggle being switched on sets the tab.
        if (value)
        {
            _profileCounter?.ChangeTab(_profileTab);
        }
    }
}
