/*
 * Shows the selected hat's sprite, looked up in PUNHatReferenceManager with the hat converted to
 * an int index, on linking and each hat change. A null lookup clears the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SelectedHatImage : PlayerLoadoutComponent
{
    protected Image _image;
    
    protected override void LinkPlayer(ZENMERENPlayer player) {
        _image = GetComponent<Image>();
        player.Loadout.OnUpdatedCharacterHat += UpdateImage;
        UpdateImage(Owner.Loadout.SelectedHat);
    }
    
    private void UpdateImage(HatDescription hatIndex) {
        _image.sprite = PUNHatReferenceManager.GetAtIndex((int)hatIndex)?.Sprite;
    }

    private void OnDestroy() {
        if (Owner) { Owner.Loadout.OnUpdatedCharacterHat -= UpdateImage; }
    }
}
