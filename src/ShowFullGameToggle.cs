/// <summary>
/// Toggling writes its value to GGWPUNLobbyManager.ShowFull.
/// </summary>
public class ShowFullGameToggle : UIToggle
{
    protected override void OnValueChanged(bool value)
    {
        GGWPUNLobbyManager.ShowFull = value;
    }
}
