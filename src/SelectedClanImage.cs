/*
 * Shows the small icon of the owning player's clan from GlobalReferences, set when the player is
 * linked and again on every clan change. OnDestroy unsubscribes only while an owner still exists.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SelectedClanImage : PlayerLoadoutComponent
{
    protected Image _image;
    
    protected override void LinkPlayer(ZENMERENPlayer player) {
        _image = GetComponent<Image>();
        player.Loadout.OnUpdatedCharacterClan += UpdateImage;
        UpdateImage(Owner.Loadout.Clan);
    }

    private void UpdateImage(CharacterClanId clan) {
        _image.sprite = GlobalReferences.CharacterClanDescriptions[clan].ClanSmallIcon;
    }
    
    private void OnDestroy() {
        if (Owner) { Owner.Loadout.OnUpdatedCharacterClan -= UpdateImage; }
    }
}
