/*
 * Keeps the sibling WeaponInfoTooltipParent showing the weapon that the owner's loadout holds for
 * _category. LinkPlayer fetches the panel and subscribes to loadout updates, SetCategory and each
 * update push the weapon to the panel, and OnDestroy unsubscribes.
 */
using UnityEngine;

/// <summary>
/// Shows the weapon that its player's loadout holds for one category, and follows loadout changes.
/// </summary>
[RequireComponent(typeof(WeaponInfoTooltipParent))]
public class WeaponInfoPanelLoadoutSync : PlayerLoadoutComponent
{
    protected WeaponInfoTooltipParent _linkedInfoPanel;
    protected WeaponCategory _category;

    public void SetCategory(WeaponCategory category)
    {
        _category = category;
        OnChangedWeaponLoadout();
    }

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        // The panel is only fetched here, so before a player is linked OnChangedWeaponLoadout does
        // nothing.
        _linkedInfoPanel = GetComponent<WeaponInfoTooltipParent>();
        player.Loadout.OnUpdatedWeaponLoadout += OnChangedWeaponLoadout;
    }

    protected void OnChangedWeaponLoadout()
    {
        // When the loadout has no weapon for the category, the panel keeps the weapon it showed
        // before.
        if (_linkedInfoPanel && Owner && Owner.Loadout.WeaponLoadout.TryGetValue(_category, out Weapon weapon))
        {
            _linkedInfoPanel.SetSelectedWeapon(weapon);
        }
    }

    private void OnDestroy()
    {
        if (Owner)
        {
            Owner.Loadout.OnUpdatedWeaponLoadout -= OnChangedWeaponLoadout;
        }
    }
}
