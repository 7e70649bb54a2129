/*
 * Shows a gamepad or keyboard-and-mouse icon for the controller claimed by the linked player's
 * input component. The icon is set on linking and again on each claim event. The Image is cached
 * in Awake so that the handler can use it.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SelectedInputMethodImage : PlayerLoadoutComponent
{
    public Sprite GamepadIcon;
    public Sprite KeyboardAndMouseIcon;

    protected Image _image;

    private void Awake() {
        _image = GetComponent<Image>();
    }

    protected override void LinkPlayer(ZENMERENPlayer player) {
        player.InputComponent.OnClaimedController += OnClaimedController;
        OnClaimedController(player.InputComponent.RewiredPlayerController);
    }

    private void OnClaimedController(Player player) {
        // Without a Rewired player the icon is hidden.
        if (player == null) {
            _image.enabled = false;
            return;
        }
        
        // Only the first controller decides the icon; a player with none leaves the image as it
        // was.
        var controller = player.controllers.Controllers.FirstOrDefault();
        if (controller == null) { return; }
        var controllerType = controller.type;
        switch (controllerType) {
            
            // Joysticks get the gamepad icon; every other controller type, listed or not, falls
            // through to the keyboard-and-mouse icon.
            case ControllerType.Joystick:
                _image.sprite = GamepadIcon;
                break;
            
            case ControllerType.Keyboard:
            case ControllerType.Mouse:
            case ControllerType.Custom:
            default:
                _image.sprite = KeyboardAndMouseIcon;
                break;
        }
        _image.enabled = true;
    }

    private void OnDestroy() {
        Owner.InputComponent.OnClaimedController -= OnClaimedController;
    }
}
