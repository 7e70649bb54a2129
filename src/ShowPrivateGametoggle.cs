/// <summary>
/// Toggling writes its value to GGWPUNLobbyManager.ShowPrivate.
/// </summary>
public class ShowPrivateGametoggle : UIToggle
{
    protected override void OnValueChanged(bool value)
    {
        GGWPUNLobbyManager.ShowPrivate = value;
    }
}
