/*
 * A tab button that, when switched on, asks the nearest TabToggleGroup above it to show its
 * TabContent and plays the click sound. Pointer enter plays the hover sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class TabToggle : ToggleSFX, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject TabContent;

    protected Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ToggleChanged);
    }

    public void ToggleChanged(bool value)
    {
        // Switching off does nothing; the old content is removed when the group opens another tab.
        if (value)
        {
            // GetComponentInParent also searches this object and runs on every switch-on.
            GetComponentInParent<TabToggleGroup>().OpenTab(this);
            PlaySFX(SFXReferenceOnClick);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PlaySFX(SFXReferenceOnHover);
    }
    public void OnPointerExit(PointerEventData eventData)
    {

    }
}
