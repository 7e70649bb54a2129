/*
 * A button that alternately creates and destroys one instance of PanelPrefab under
 * TargetTransform. If the panel was destroyed elsewhere, Unity's null check on _panelInstance
 * reads false, so the next press creates a new one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleAdditionalPanelButton : UIButton
{
    public TooltipParent PanelPrefab;
    public Transform TargetTransform;
    protected GameObject _panelInstance;

    public override void OnButtonPress()
    {
        if (_panelInstance)
        {
            Destroy(_panelInstance);
            _panelInstance = null;
            return;
        }

        _panelInstance = Instantiate(PanelPrefab, TargetTransform).gameObject;
    }
}
