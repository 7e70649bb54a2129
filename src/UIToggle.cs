using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for toggles that run OnValueChanged when their Toggle changes.
/// </summary>
[RequireComponent(typeof(Toggle))]
public abstract class UIToggle : MonoBehaviour
{
    protected Toggle _toggle;

    protected abstract void OnValueChanged(bool value);

    protected virtual void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(OnValueChanged);
    }
}
