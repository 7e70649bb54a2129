/*
 * Starts or stops the lobby countdown through the parent lobby manager, from a local player's UI
 * ready input or a shared button press.
 */
using UnityEngine.UI;

public class LobbyStartGameButton : SharedLobbyButton
{
    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        if (player.IsLocal)
            player.InputComponent.OnUIReady += OnTryStartGame;
    }

    protected override void UnlinkPlayer(ZENMERENPlayer player)
    {
        player.InputComponent.OnUIReady -= OnTryStartGame;
    }

    protected override void OnSharedLobbyButtonPressed(ZENMERENPlayer keyboardPlayer)
    {
        OnTryStartGame(keyboardPlayer);
    }

    private void OnTryStartGame(ZENMERENPlayer inputPlayer)
    {
        // this button does not accept input if disabled
        if (!_button.IsInteractable())
            return;

        LobbyManager lManager = GetComponentInParent<LobbyManager>();

        // don't try to do anything if we're already loading
        if (lManager.IsTryingToLoad)
            return;

        // Pressing again during a countdown cancels it, so the same input switches between
        // starting and stopping.
        if (lManager.CountingDown)
            lManager.TryStopCountdown();
        else
            lManager.TryStartCountdown();
    }
}
