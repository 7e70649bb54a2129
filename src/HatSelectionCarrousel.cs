/*
 * Carousel over all hat references from PUNHatReferenceManager that follows the loadout's selected
 * hat. Next and Prev move the base index and then store it in the loadout by converting the int to
 * a HatDescription, so carousel positions must match that numbering.
 */
using UnityEngine;
using UnityEngine.UI;

public class HatSelectionCarrousel : UICarousel
{
    protected int _hatIndex = -1;

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        base.LinkPlayer(player);

        _options = PUNHatReferenceManager.All.ToArray();
        _loadoutManager.OnUpdatedCharacterHat += UpdateHatIndex;
        // Syncs to the current selection at once instead of waiting for a change event.
        UpdateHatIndex(_loadoutManager.SelectedHat);

    }

    protected override void Next()
    {
        base.Next();
        _loadoutManager.SetSelectedHat((HatDescription)_index);
    }

    protected override void Prev()
    {
        base.Prev();
        _loadoutManager.SetSelectedHat((HatDescription)_index);
    }

    private void UpdateHatIndex(HatDescription hat)
    {
        _index = (int)hat;
    }
}
