/*
 * Shows a linked player's name in a text label, with a dash until a player is linked, and follows
 * later name changes through the player's event.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class LobbyPlayerNameLabel : PlayerLoadoutComponent
{
    protected TMP_Text _label;

    private void Awake()
    {
        _label = GetComponent<TMP_Text>();
        _label.text = "-";
    }

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        OnChangeName(player.PlayerName);

        player.OnChangeName += OnChangeName;
    }

    private void OnChangeName(string newName)
    {
        _label.text = newName;
    }

    private void OnDestroy()
    {
        Owner.OnChangeName -= OnChangeName;
    }
}
