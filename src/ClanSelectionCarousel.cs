using System;
using UnityEngine;

/// <summary>
/// Cycles through the clans (every CharacterClanId but the draw marker Count) and writes the choice to the player's loadout.
/// </summary>
public class ClanSelectionCarousel : UICarousel
{
    protected string skinName = "";

    protected override void LinkPlayer(ZENMERENPlayer owner)
    {
        base.LinkPlayer(owner);

        // Options follow the enum declaration order, so the index maps directly to a clan id. Count
        // only marks a draw and is no clan to pick.
        _options = Array.FindAll((CharacterClanId[])Enum.GetValues(typeof(CharacterClanId)), clan => clan != CharacterClanId.Count);
        _loadoutManager.OnUpdatedCharacterClan += UpdateClan;
        // Syncs the index with the loadout's current clan before any input arrives.
        UpdateClan(_loadoutManager.Clan);

        // Only the local player's input steps the carousel.
        if (owner.IsLocal)
        {
            owner.InputComponent.OnUIPrevious += InputPrev;
            owner.InputComponent.OnUINext += InputNext;
        }
    }

    private void InputPrev(ZENMERENPlayer inputPlayer)
    {
        Prev();
    }

    private void InputNext(ZENMERENPlayer inputPlayer)
    {
        Next();
    }

    protected override void Next()
    {
        base.Next();

        // The loadout is set after the base step so it receives the new index.
        _loadoutManager.SetSelectedClan((CharacterClanId)_options.GetValue(_index));
    }

    protected override void Prev()
    {
        base.Prev();

        _loadoutManager.SetSelectedClan((CharacterClanId)_options.GetValue(_index));
    }

    protected void UpdateClan(CharacterClanId clanId)
    {
        // A clan id not in the enum gives an index of -1.
        _index = Array.IndexOf(_options, clanId);
    }

    private void OnDestroy()
    {
        if (Owner)
        {
            Owner.InputComponent.OnUIPrevious -= InputPrev;
            Owner.InputComponent.OnUINext -= InputNext;
        }

        if (_loadoutManager)
        {
            _loadoutManager.OnUpdatedCharacterClan -= UpdateClan; 
        }
    }

}
