/*
 * On press, destroys the whole enclosing tooltip object, and does nothing if there is none.
 */
using UnityEngine;

public class CloseTooltipButton : UIButton
{
    public override void OnButtonPress()
    {
        TooltipParent tooltip = GetComponentInParent<TooltipParent>();
        if (tooltip)
        {
            Destroy(tooltip.gameObject);
        }     
    }
}
