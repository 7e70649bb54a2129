using UnityEngine;

/// <summary> Simple behaviour that opens a default window as soon as this object awakes </summary>
public class OpenDefaultWindow : MonoBehaviour
{
    /// <summary> The window to open when this object awakes </summary>
    public UIWindow DefaultWindow = null;

    /// <summary> Opens the default window </summary>
    private void Awake()
    {
        // Opened in Awake so the window is up before other objects run Start, for example focus
        // restoring.
        UIWindow.OpenWindow(DefaultWindow);
    }
}

/// <summary> Simple UI button that opens the a window when the user clicks it </summary>
public class OpenOverlayWindowButton : UIButton
{
    /// <summary> The window to open when this button is pressed </summary>
    public UIWindow OverlayWindowToOpen;

    /// <summary> Opens the overlay window </summary>
    public override void OnButtonPress()
    {
        UIWindow.OpenWindow(OverlayWindowToOpen);
    }
}
