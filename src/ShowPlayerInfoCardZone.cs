/*
 * Shows a localized info card to local players whose entities are inside the zone, and clears it
 * when they leave. A card and its id are made ahead of time for each local player, as soon as
 * PlayerInformationBar exists, or later through its OnCreated event if it does not exist yet. An
 * entity that enters shows its owner's card. The card uses one shared message, or a gamepad or
 * keyboard message picked from the player's current input when _splitInputMessages is set. Players
 * who have no card yet get one when they first enter.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class ShowPlayerInfoCardZone : EntityTrigger
{
    [SerializeField] protected InformationBarPosition InfoBarPosition = InformationBarPosition.Bottom;
    [SerializeField] protected PlayerInfoCardMessage _messagecardPrefab;
    [SerializeField] protected bool _splitInputMessages;
    [SerializeField]
    [Header("Printed when _splitInputMessages is false")]
    protected LocalizedString _sharedMessage;
    [SerializeField]
    [Header("Printed when _splitInputMessages is true")]
    protected LocalizedString _gamepadMessage;
    [SerializeField] protected LocalizedString _keyboardMessage;

    /// <summary>
    /// Maps each local player to the id of the card made for them, so show and clear calls point to
    /// the same card.
    /// </summary>
    protected Dictionary<ZENMERENPlayer, int> _cardId = new Dictionary<ZENMERENPlayer, int>();

    protected override void Start()
    {
        base.Start();

        if (PlayerInformationBar.Instance)
        {
            PrepareInfoCardsForPlayers();
        }
        else
        {
            // This subscription is removed in OnDestroy so a destroyed zone is not called.
            PlayerInformationBar.OnCreated += PrepareInfoCardsForPlayers;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        PlayerInformationBar.OnCreated -= PrepareInfoCardsForPlayers;
    }

    protected void PrepareInfoCardsForPlayers()
    {
        foreach (var player in GameManager.LocalPlayers)
        {
            // Players who already have a card are skipped, because Dictionary.Add would throw on a
            // key that is already there.
            if (player != null && !_cardId.ContainsKey(player))
            {
                CreateCard(player);
            }
        }
    }

    protected void CreateCard(ZENMERENPlayer localPlayer)
    {
        LocalizedString message;

        if (_splitInputMessages)
        {
            message = localPlayer.InputComponent.IsUsingGamepad ? _gamepadMessage : _keyboardMessage;
        }
        else
        {
            message = _sharedMessage;
        }

        int id;
        // The message is passed as its localization term, and the bar sends back the new card's
        // id.
        PlayerInformationBar.CreateNewPlayerInformationCard(localPlayer, _messagecardPrefab.gameObject, this, message.mTerm, out id);
        _cardId.Add(localPlayer, id);
    }

    protected override void EntityEntered(CoreEntity entity)
    {
        base.EntityEntered(entity);

        if (entity.HasOwner && entity.IsLocal)
        {
            LocalizedString message;

            if (_splitInputMessages)
            {
                // The message is picked again on each entry, so a player who has changed input
                // device sees the right text.
                message = entity.Owner.InputComponent.IsUsingGamepad ? _gamepadMessage : _keyboardMessage;
            }
            else
            {
                message = _sharedMessage;
            }

            // This covers local players who were not present when the cards were prepared.
            if (!_cardId.ContainsKey(entity.Owner))
            {
                CreateCard(entity.Owner);
            }

            PlayerInformationBar.ShowPlayerInformationCard(entity.Owner, _messagecardPrefab.gameObject, this, message.mTerm, _cardId[entity.Owner], InfoBarPosition);
            PlayerInformationBar.SetPlayerInformationCardType(entity.Owner, false, _cardId[entity.Owner], InformationBarPosition.Bottom);
        }
    }

    protected override void EntityLeft(CoreEntity entity, int viewId)
    {
        base.EntityLeft(entity, viewId);

        if (entity.HasOwner && entity.IsLocal)
        {
            // This expects the owner to have a card id, which the entry step creates.
            PlayerInformationBar.ClearPlayerInformationCard(entity.Owner, this, _cardId[entity.Owner], InfoBarPosition);
        }
    }
}
