/*
 * Keeps this Localize term on the owning player's class name, set once on linking and again on
 * each class change. The subscription is dropped on destroy while an owner exists.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class SelectedClassLabel : PlayerLoadoutComponent
{
    protected Localize _localize;

    protected override void LinkPlayer(ZENMERENPlayer player) {
        _localize = GetComponent<Localize>();
        player.Loadout.OnUpdatedCharacterClass += UpdateTerm;
        UpdateTerm(Owner.Loadout.CharacterClass);
    }
    
    private void UpdateTerm(CharacterClassId Class)
    {
        _localize.SetTerm(GlobalReferences.CharacterClasses[Class].ClassName.mTerm);
    }
    
    private void OnDestroy() {
        if (Owner) { Owner.Loadout.OnUpdatedCharacterClass -= UpdateTerm; }
    }
}
