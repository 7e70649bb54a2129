/*
 * Switches a lobby entry's Image between taking and ignoring UI raycasts based on its owner's
 * input. The mask takes raycasts for remote owners, and for local owners who are on a gamepad.
 * Start links to the parent LobbyPlayer and follows its controller claims, and OnDestroy stops
 * following them.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(GraphicRaycaster))]
public class LobbyPlayerRaycastCheck : MonoBehaviour
{
    protected LobbyPlayer _linkedPlayer;

    protected Image _raycastMask;

    protected void Start()
    {
        _raycastMask = GetComponent<Image>();

        _linkedPlayer = GetComponentInParent<LobbyPlayer>();

        // With no owner yet at Start, nothing is subscribed and raycastTarget keeps whatever value
        // it started with.
        if (_linkedPlayer && _linkedPlayer.Owner)
        {
            _linkedPlayer.Owner.InputComponent.OnClaimedController += OnClaimedController;

            OnClaimedController(null);
        }
    }

    protected void OnClaimedController(Rewired.Player player)
    {
        _raycastMask.raycastTarget = !_linkedPlayer.Owner.IsLocal || _linkedPlayer.Owner.InputComponent.IsUsingGamepad;
    }

    protected void OnDestroy()
    {
        if (_linkedPlayer && _linkedPlayer.Owner && _linkedPlayer.Owner.InputComponent)
        {
            _linkedPlayer.Owner.InputComponent.OnClaimedController -= OnClaimedController;
        }
    }
}
