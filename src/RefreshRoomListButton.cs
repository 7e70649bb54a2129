/// <summary>
/// Refreshes the roomlist of GGWPUNLobbyManager.
/// </summary>
public class RefreshRoomListButton : UIButton
{
    public override void OnButtonPress()
    {
        // Asks the lobby manager to refresh the room list.
        GGWPUNLobbyManager.UpdateRoomList();
    }
}
