/*
 * Routes a local player's back input to closing lobby windows: while this object is the only one
 * blocking window back, it asks for confirmation before leaving the last window or backs out of
 * the top window. Each local player is subscribed on link and unsubscribed on unlink, and this
 * object registers itself in that player's blocker list.
 */
using UnityEngine;

public class LobbyBackButton : SharedLobbyButton
{
    [SerializeField]
    private MessageBoxDescriptionTwoOptions _messageBoxDesc;

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        if (player.IsLocal)
        {
            player.InputComponent.OnPressedBack += Back;
            player.InputComponent.ObjectsPreventingWindowBack.Add(gameObject);
        }
    }

    protected override void UnlinkPlayer(ZENMERENPlayer player)
    {
        if (player.IsLocal)
        {
            player.InputComponent.OnPressedBack -= Back;
            player.InputComponent.ObjectsPreventingWindowBack.Remove(gameObject);
        }
    }

    protected override void OnSharedLobbyButtonPressed(ZENMERENPlayer keyboardPlayer)
    {
        // A press from a keyboard player goes through the same back event as other input, so Back
        // handles both.
        if (keyboardPlayer)
            keyboardPlayer.InputComponent.OnPressedBack?.Invoke(keyboardPlayer);
    }

    /// <summary>
    /// The blocker count is compared with 1 because this object adds itself to that list when
    /// linking.
    /// </summary>
    private void Back(ZENMERENPlayer player)
    {
        // only attempt to back out if no other UI elements are preventing us
        if (player.InputComponent.ObjectsPreventingWindowBack.Count <= 1)
        {
            // prompt confirmation if this is the last window we can back out of
            if (UIWindow.ActiveUIWindowStack.Count == 1)
            {
                LobbyWindow parentWindow = GetComponentInParent<LobbyWindow>();

                MessageBox.Create(_messageBoxDesc,
                () =>
                {
                    if (parentWindow)
                    {
                        parentWindow.Back();
                    }
                },
                null, 
                null,
                true);
            }
            else
            {
                UIWindow.GetTopLevelWindow().Back();
            }
        }
    }
}
