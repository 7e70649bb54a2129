/*
 * Offers the unlocked weapons of Category as carousel options and keeps the index on the weapon
 * that the owner's loadout holds. Next and Prev write the newly indexed weapon back to the
 * loadout.
 */
using System;
using System.Linq;

/// <summary>
/// Cycles through the unlocked weapons of one category and writes the choice to the player's
/// loadout.
/// </summary>
public class WeaponSelectionCarousel : UICarousel
{
    public WeaponCategory Category = WeaponCategory.Shoota;

    public event Action<int> OnWeaponOptionsChanged;

    protected override void LinkPlayer(ZENMERENPlayer owner)
    {
        base.LinkPlayer(owner);
        if (!_loadoutManager)
            return;

        _loadoutManager.OnAvailableWeaponsChanged += UpdateOptions;
        _loadoutManager.OnUpdatedWeaponLoadout += UpdateIndex;
        UpdateOptions();
    }

    protected void UpdateOptions()
    {
        // Null entries are skipped, and the whole array is rebuilt on each change before the index
        // is recomputed.
        _options = ProfileManager.UnlockedWeapons.Where(wp => wp && wp.Category == Category).ToArray();
        UpdateIndex();
        OnWeaponOptionsChanged?.Invoke(_options.Length);
    }

    protected void UpdateIndex()
    {
        _loadoutManager.WeaponLoadout.TryGetValue(Category, out Weapon weapon);
        // Array.IndexOf gives -1 when the loadout has no weapon for Category or that weapon is not
        // among the options.
        _index = Array.IndexOf(_options, weapon);
    }

    protected override void Next()
    {
        // With no options there is nothing to select, so the loadout is left untouched.
        if (_options.Length == 0)
            return;
        base.Next();
        _loadoutManager.SetSelectedWeapon(Category, (Weapon)_options.GetValue(_index));
    }

    protected override void Prev()
    {
        if (_options.Length == 0)
            return;
        base.Prev();
        _loadoutManager.SetSelectedWeapon(Category, (Weapon)_options.GetValue(_index));
    }

    private void OnDestroy()
    {
        if (_loadoutManager)
        {
            _loadoutManager.OnAvailableWeaponsChanged -= UpdateOptions;
            _loadoutManager.OnUpdatedWeaponLoadout -= UpdateIndex;
        }
    }
}
