/*
 * Shows a player's name for a fixed player slot and dims it while that player is dead. Awake links
 * to GameManager.Players at _playerIndex, subscribing to death and character assignment, and
 * destroys the indicator when the slot is unset or empty.
 */
using UnityEngine;
using TMPro;

public class PlayerIndicator : MonoBehaviour
{
    [SerializeField]
    protected float _playerAliveAlpha = 1f;

    [SerializeField]
    protected float _playerDeadAlpha = .5f;

    [SerializeField]
    protected int _playerIndex = -1; //not assigned

    protected ZENMERENPlayer _linkedPlayer;
    protected TMP_Text _nameLabel;

    protected void Awake()
    {
        LinkPlayer();
    }

    public void LinkPlayer() {
        // The unassigned -1 fails this check and removes the indicator.
        if ( _playerIndex >= 0 && GameManager.Players[_playerIndex] != null ) {
            _linkedPlayer = GameManager.Players[_playerIndex];
            _linkedPlayer.OnAssignedPlayerCharacter += OnPlayerRespawned;
            _linkedPlayer.OnPlayerCharacterDied += OnPlayerDied;
            _nameLabel = GetComponentInChildren<TMP_Text>();
            if ( _nameLabel ) {
                _nameLabel.text = _linkedPlayer.PlayerName;
            }
        }
        else {
            Destroy( gameObject );
        }
    }

    protected void OnPlayerDied( ZENMERENPlayer player) {
        // Color is a struct, so it is copied, changed and assigned back, which alters only the
        // alpha.
        var color = _nameLabel.color;
        color.a = _playerDeadAlpha;
        _nameLabel.color = color;
    }

    /// <summary>
    /// Assigning a new character counts as a respawn and restores the alive alpha.
    /// </summary>
    protected void OnPlayerRespawned( CoreEntity playerCharacter)
    {
        var color = _nameLabel.color;
        color.a = _playerAliveAlpha;
        _nameLabel.color = color;
    }
}
