/*
 * Scales 2D gravity down for a versus match, raises each player character's jump height, and
 * restores gravity when destroyed. Awake caches the original gravity, applies the change to every
 * current player character and subscribes to character assignment so later characters get it too.
 * OnDestroy restores the cached gravity and drops those subscriptions.
 */
using UnityEngine;

public class VersusLowGravityMode : MonoBehaviour
{
    protected float _cachedGravity;

    protected float _cachedMaxJumpHeight;

    protected VersusSettings _settings;

    protected void Awake()
    {
        _cachedGravity = Physics2D.gravity.y;

        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            if (player)
            {
                ApplyLowGravity(player.PlayerCharacter);

                player.OnAssignedPlayerCharacter += ApplyLowGravity;
            }
        }
    }

    private void ApplyLowGravity(CoreEntity player)
    {
        if (player == null)
        {
            return;
        }

        if (!_settings)
        {
            _settings = VersusSettingsLibrary.GetCurrentSettings();
        }

        Physics2D.gravity = new Vector3(0, _settings.LowGravityAmount * _cachedGravity, 0);
        if (player.HasMovementController && _settings.LowGravityMode)
        {
            _cachedMaxJumpHeight = player.MovementController.MaxJumpHeight;
            // The jump bonus is 2 minus the gravity factor: with LowGravityAmount 0.4 the bonus is
            // 1.6, so a max jump height of 5 becomes 8.
            float lowGravityJumpBonus = 1 + 1 - _settings.LowGravityAmount;

            player.MovementController.MaxJumpHeight = _cachedMaxJumpHeight * lowGravityJumpBonus;
        }
    }

    protected void OnDestroy()
    {
        Physics2D.gravity = new Vector3(0, _cachedGravity, 0);

        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            if (player)
            {
                player.OnAssignedPlayerCharacter -= ApplyLowGravity;
            }
        }
    }
}
