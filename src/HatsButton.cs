/*
 * Presses the attached UIButton when the linked player's input raises the open-hat-menu event.
 * LinkPlayer subscribes, and OnDestroy unsubscribes through Owner.
 */
using UnityEngine;


[RequireComponent(typeof(UIButton))]
public class HatsButton : PlayerLoadoutComponent
{
    protected UIButton _linkedButton;
    protected void Awake()
    {
        _linkedButton = GetComponent<UIButton>();
    }

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        if (player)
        {
            player.InputComponent.OnUIOpenHatMenu += InputOpenHats;
        }
    }

    private void InputOpenHats(ZENMERENPlayer inputPlayer)
    {
        _linkedButton?.OnButtonPress();
    }

    private void OnDestroy()
    {
        if (Owner)
        {
            Owner.InputComponent.OnUIOpenHatMenu -= InputOpenHats;
        }
    }
}
