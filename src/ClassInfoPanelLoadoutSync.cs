/*
 * Keeps a class info panel in step with the player's loadout. Whenever the loadout reports a new
 * character class, the ClassInfoTooltipParent on this object is asked to show it.
 */
using UnityEngine;

[RequireComponent(typeof(ClassInfoTooltipParent))]
public class ClassInfoPanelLoadoutSync : PlayerLoadoutComponent
{
    protected ClassInfoTooltipParent _linkedInfoPanel;

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        _linkedInfoPanel = GetComponent<ClassInfoTooltipParent>();
        player.Loadout.OnUpdatedCharacterClass += OnChangedClass;
    }

    protected void OnChangedClass(CharacterClassId classID)
    {
        _linkedInfoPanel.SetSelectedClass(classID);
    }

    private void OnDestroy()
    {
        Owner.Loadout.OnUpdatedCharacterClass -= OnChangedClass;
    }
}
