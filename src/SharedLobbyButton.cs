/// <summary>
/// Abstract UIButton base that keeps derived classes linked to local players. Awake links every
/// current local player and then links each player who joins and unlinks each player who leaves;
/// OnDestroy unlinks the current locals and drops both subscriptions. On a press with no cached
/// keyboard player it scans LocalPlayers, keeping the last one not using a gamepad, and passes the
/// result, possibly null, to OnSharedLobbyButtonPressed.
/// </summary>
public abstract class SharedLobbyButton : UIButton
{
    private ZENMERENPlayer _keyboardPlayer;
    
    protected override void Awake() {
        base.Awake();
        GameManager.OnPlayerJoined += LinkPlayer;
        GameManager.OnPlayerLeft += UnlinkPlayer;
        LinkLocalPlayers();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        UnlinkLocalPlayers();
        GameManager.OnPlayerJoined -= LinkPlayer;
        GameManager.OnPlayerLeft -= UnlinkPlayer;
    }

    public override void OnButtonPress() {
        if (!_keyboardPlayer) { FindLocalKeyboardPlayer(); }
        OnSharedLobbyButtonPressed(_keyboardPlayer);
    }

    protected abstract void LinkPlayer(ZENMERENPlayer player);
    protected abstract void UnlinkPlayer(ZENMERENPlayer player);

    protected abstract void OnSharedLobbyButtonPressed(ZENMERENPlayer keyboardPlayer);

    private void FindLocalKeyboardPlayer() {
        foreach (var player in GameManager.LocalPlayers) {
            if (player && !player.InputComponent.IsUsingGamepad) { _keyboardPlayer = player; }
        }
    }

    private void LinkLocalPlayers() {
        foreach (var player in GameManager.LocalPlayers) {
            if (player) { LinkPlayer(player); }
        }
    }

    private void UnlinkLocalPlayers() {
        foreach (var player in GameManager.LocalPlayers) {
            if (player) { UnlinkPlayer(player); }
        }
    }
}
