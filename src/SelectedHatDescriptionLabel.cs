/*
 * Sets this Localize term to the selected hat's description on linking and on each hat change. A
 * null hat passes a null term.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class SelectedHatDescriptionLabel : PlayerLoadoutComponent
{
    protected Localize _localize;

    protected override void LinkPlayer(ZENMERENPlayer player) {
        _localize = GetComponent<Localize>();
        player.Loadout.OnUpdatedCharacterHat += UpdateTerm;
        UpdateTerm(Owner.Loadout.SelectedHat);
    }

    private void UpdateTerm(HatDescription hat) {
        _localize.SetTerm(hat?.Description.mTerm);
    }

    private void OnDestroy() {
        if (Owner) { Owner.Loadout.OnUpdatedCharacterHat -= UpdateTerm; }
    }
}
