/*
 * A panel tied to a player with two optional behaviours. It can close itself when that local
 * player presses back, and while open it registers as an object blocking window back. It can also
 * disable the Buttons on its parent and in its siblings' hierarchies while it exists. OnDestroy
 * undoes both under the same conditions used in LinkPlayer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class TooltipParent : PlayerLoadoutComponent
{
    [SerializeField] protected bool _closeTooltipOnBack;
    [SerializeField] protected bool _disableButtonsInParent;

    protected List<Button> _parentButtons = new List<Button>();
#region Controls

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        if(_closeTooltipOnBack && player && player.IsLocal)
        {
            player.InputComponent.OnPressedBack += OnBack;
            // Removed again in OnDestroy under the same condition.
            player.InputComponent.ObjectsPreventingWindowBack.Add(gameObject);
        }

        if (_disableButtonsInParent)
        {
            GetParentButtons();
            DisableParentButtons();
        }
    }
    private void OnBack(ZENMERENPlayer inputPlayer)
    {
        // Destroying the object runs OnDestroy, which unsubscribes and restores the buttons.
        Destroy(gameObject);
    }
    private void GetParentButtons()
    { 
        var parent = transform.parent;
        // Collects the parent's own Buttons, then every sibling subtree, skipping this object's
        // subtree so its own buttons stay usable; the object needs a parent.
        _parentButtons.AddRange(parent.GetComponents<Button>());

        foreach(Transform child in parent)
        {
            if (child != transform)
            {
                _parentButtons.AddRange(child.GetComponentsInChildren<Button>());
            }
        }
    }

    private void DisableParentButtons()
    {
        ToggleParentButtons(false);
    }

    private void EnableParentButtons()
    {
        ToggleParentButtons(true);
    }

    private void ToggleParentButtons(bool enable)
    {
        if (_parentButtons != null)
        {
            foreach (var button in _parentButtons)
            {
                if (button)
                {
                    // Re-enabling sets every collected button enabled, whatever its state before;
                    // buttons already destroyed are skipped.
                    button.enabled = enable;
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (_closeTooltipOnBack && Owner && Owner.IsLocal)
        {
            Owner.InputComponent.OnPressedBack -= OnBack;
            Owner.InputComponent.ObjectsPreventingWindowBack.Remove(gameObject);
        }

        if (_disableButtonsInParent)
        {
            EnableParentButtons();
        }
    }
#endregion
}
