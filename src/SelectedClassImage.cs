/*
 * Shows the large icon of the player's character class, set on linking from the current class and
 * refreshed by each class change event. OnDestroy unsubscribes only while an owner still exists.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SelectedClassImage : PlayerLoadoutComponent
{
    protected Image _image;


    protected override void LinkPlayer(ZENMERENPlayer player) {
        _image = GetComponent<Image>();

        player.Loadout.OnUpdatedCharacterClass += UpdateImage;
        UpdateImage(player.Loadout.CharacterClass);
    }

    protected void UpdateImage(CharacterClassId newClass) {
        _image.sprite = GlobalReferences.CharacterClasses[newClass].ClassLargeIcon;
    }
    
    private void OnDestroy() {
        if (Owner) { Owner.Loadout.OnUpdatedCharacterClass -= UpdateImage; }
    }
}
