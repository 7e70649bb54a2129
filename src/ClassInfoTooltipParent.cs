/*
 * Switches the shown class by spawning that class's info prefab under the same parent and
 * destroying this panel.
 */
using UnityEngine;

public class ClassInfoTooltipParent : TooltipParent
{
    public void SetSelectedClass(CharacterClassId classID)
    {
        ClassInfoTooltipParent newClassInfoPanel = Instantiate(GlobalReferences.CharacterClasses[classID].ClassInfoPrefab, transform.parent);

        Destroy(this.gameObject);
    }
}
