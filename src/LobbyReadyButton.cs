/// <summary>
/// Toggles a player's ready state, either for the keyboard player who pressed the shared button or
/// for a local player whose UI ready input fired, playing the click sound in the latter case. Local
/// players subscribe on link and unsubscribe on unlink.
/// </summary>
public class LobbyReadyButton : SharedLobbyButton
{
    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        if (player.IsLocal)
            player.InputComponent.OnUIReady += OnUIReady;
    }

    protected override void UnlinkPlayer(ZENMERENPlayer player)
    {
        if (player.IsLocal)
            player.InputComponent.OnUIReady -= OnUIReady;
    }

    protected override void OnSharedLobbyButtonPressed(ZENMERENPlayer keyboardPlayer)
    {
        ToggleReady(keyboardPlayer);
    }

    private void OnUIReady(ZENMERENPlayer inputPlayer)
    {
        PlaySFX(SFXReferenceOnClick);
        ToggleReady(inputPlayer);
    }

    protected void ToggleReady(ZENMERENPlayer inputPlayer)
    {
        if (inputPlayer)
            inputPlayer.SetReady(!inputPlayer.Ready);
    }
}
