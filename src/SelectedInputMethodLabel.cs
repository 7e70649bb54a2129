/*
 * Sets this Localize term to the claimed Rewired player's descriptive name, on linking and on each
 * claim event. A null player leaves the term unchanged.
 */
using I2.Loc;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class SelectedInputMethodLabel : PlayerLoadoutComponent
{
    protected override void LinkPlayer(ZENMERENPlayer player) {
        player.InputComponent.OnClaimedController += OnClaimedController;
        OnClaimedController(player.InputComponent.RewiredPlayerController);
    }

    private void OnClaimedController(Player player) {
        if (player != null) {
            GetComponent<Localize>().SetTerm(player.descriptiveName);
        }
    }

    private void OnDestroy() {
        Owner.InputComponent.OnClaimedController -= OnClaimedController;
    }
}
