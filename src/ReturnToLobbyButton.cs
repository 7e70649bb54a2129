/// <summary>
/// Component for the button that returns to the lobby.
/// </summary>
public class ReturnToLobbyButton : UIButton
{
    /// <summary>
    /// Call for the ZENMERENLevelLoadmanager to load the lobby.
    /// </summary>
    public override void OnButtonPress()
    {
        // Loads the lobby through the level load manager.
        GGWPUNLevelLoadManager.ReturnToLobby();
    }

}
