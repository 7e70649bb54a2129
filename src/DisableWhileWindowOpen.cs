/*
 * Disables the listed behaviours while some other UIWindow is on top, and enables them again when
 * the window containing this component is the top window.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableWhileWindowOpen : MonoBehaviour
{
    [SerializeField]
    protected List<MonoBehaviour> _behavioursToDiable = new List<MonoBehaviour>();
    protected UIWindow _linkedWindow;

    protected bool _disabled;

    protected void Awake()
    {
        _linkedWindow = GetComponentInParent<UIWindow>();
    }

    private void Update()
    {
        UIWindow topWindow = UIWindow.GetTopLevelWindow();

        // This runs only on a change. Starting with _disabled false and another window on top,
        // false == false, so the behaviours are disabled and _disabled becomes true. It flips back
        // when the linked window is the top window again.
        if(_disabled == (topWindow == _linkedWindow))
        {
            foreach (MonoBehaviour component in _behavioursToDiable)
            {
                component.enabled = _disabled;
            }
            _disabled = !_disabled;
        }
    }
}
