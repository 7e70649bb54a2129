/// <summary>
/// Button that opens the settings window of the current versus settings.
/// </summary>
public class OpenVersusSettings : UIButton
{
    public override void OnButtonPress()
    {
        UIWindow.OpenWindow<UIWindow>(VersusSettingsLibrary.GetCurrentSettings().VersusSettingsWindow);
    }
}
