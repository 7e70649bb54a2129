/*
 * Sets this Localize term to the selected hat's name, looked up in PUNHatReferenceManager by the
 * hat as an int index, on linking and each hat change. A null lookup passes a null term.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class SelectedHatNameLabel : PlayerLoadoutComponent
{
    protected Localize _localize;

    protected override void LinkPlayer(ZENMERENPlayer player) {
        _localize = GetComponent<Localize>();
        player.Loadout.OnUpdatedCharacterHat += UpdateTerm;
        UpdateTerm(Owner.Loadout.SelectedHat);
    }
    
    private void UpdateTerm(HatDescription hatindex) { _localize.SetTerm(PUNHatReferenceManager.GetAtIndex((int)hatindex)?.Name.mTerm); }
    
    private void OnDestroy() {
        if (Owner) { Owner.Loadout.OnUpdatedCharacterHat -= UpdateTerm; }
    }
}
