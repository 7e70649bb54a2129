/*
 * Shows a rage-ready prompt: the gamepad objects or the keyboard objects are active only while the
 * owner's rage is at its maximum, chosen by the owner's current input device. SetOwner destroys
 * this component when the owner has no rage component. Otherwise it evaluates once and then
 * re-evaluates on every rage change.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaaaghPrompt : OwnedEntityUI
{
    public List<GameObject> ObjectsToDisableGamepad = new List<GameObject>();
    public List<GameObject> ObjectsToDisableKeyBoard = new List<GameObject>();

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if (!owner.HasWaaaghComponent)
        {
            Debug.LogWarning(owner.name + ": No Waaagh component to enable prompt for");
            Destroy(this);
            return;
        }

        // MaxRage is passed as newRage here, but CheckForEnable reads the component's current
        // values and ignores both rage arguments.
        CheckForEnable(owner.WaaaghComponent, owner.WaaaghComponent.CurrentRage, owner.WaaaghComponent.MaxRage);
        owner.WaaaghComponent.OnRageChange += CheckForEnable;
    }

    private void CheckForEnable(WAAAGHComponent component, float previousRage, float newRage)
    {
        bool isActive = component.CurrentRage >= component.MaxRage;

        // At full rage exactly one list is enabled, chosen by input device, and below full both
        // lists are turned off. The device is read only when rage changes, so switching device
        // alone does not update the prompt.
        WaaaghPromptToggle(component, isActive && component.Owner.InputComponent.IsUsingGamepad, ref ObjectsToDisableGamepad);
        WaaaghPromptToggle(component, isActive && !component.Owner.InputComponent.IsUsingGamepad, ref ObjectsToDisableKeyBoard);
    }

    private void WaaaghPromptToggle(WAAAGHComponent component, bool active, ref List<GameObject> objects)
    {
        foreach (GameObject obj in objects)
        {
            // Only objects whose state differs are switched, which avoids redundant SetActive
            // calls.
            if (obj.gameObject.activeSelf != active)
            {
                obj.gameObject.SetActive(active);
            }
        }
    }

    private void OnDestroy()
    {
        if(Owner)
        {
            Owner.WaaaghComponent.OnRageChange -= CheckForEnable;
        }
    }
}
