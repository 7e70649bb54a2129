/*
 * Keeps this Localize term on the owning player's clan name, set when the player is linked and on
 * each clan change. The subscription is dropped on destroy while an owner still exists.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class SelectedClanLabel : PlayerLoadoutComponent
{
    protected Localize _localize;

    protected override void LinkPlayer(ZENMERENPlayer player) {
        _localize = GetComponent<Localize>();
        player.Loadout.OnUpdatedCharacterClan += UpdateTerm;
        UpdateTerm(Owner.Loadout.Clan);
    }

    private void UpdateTerm(CharacterClanId clan) {
        _localize.SetTerm(GlobalReferences.CharacterClanDescriptions[clan].ClanName.mTerm);
    }
    
    private void OnDestroy() {
        if (Owner) { Owner.Loadout.OnUpdatedCharacterClan -= UpdateTerm; }
    }
}
