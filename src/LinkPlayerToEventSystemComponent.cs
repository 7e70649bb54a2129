/*
 * Links the Rewired UI event system under a LobbyPlayer to that player's Rewired controller. Awake
 * finds the parent LobbyPlayer and runs OwnerAssigned at once, or waits for OwnerAssignedEvent if
 * no owner is set yet. For a remote owner with _disableOnRemote set, it turns off the event
 * system, the input module and the reselect component, then removes itself. For other owners it
 * sets the input module's player ids and subscribes to OnClaimedController, so a controller
 * claimed later relinks the UI.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;

public class LinkPlayerToEventSystemComponent : MonoBehaviour
{
    [SerializeField]
    protected bool _disableOnRemote = true;

    protected LobbyPlayer _lobbyPlayer;

    protected void Awake()
    {
        _lobbyPlayer = GetComponentInParent<LobbyPlayer>();

        // Without a parent LobbyPlayer the component does nothing.
        if (!_lobbyPlayer)
            return;

        if (_lobbyPlayer.Owner)
            OwnerAssigned(_lobbyPlayer.Owner);
        else
            _lobbyPlayer.OwnerAssignedEvent += OwnerAssigned;
    }

    private void OwnerAssigned(ZENMERENPlayer owner)
    {
        if(_disableOnRemote && !owner.IsLocal)
        {
            RewiredEventSystem rwEventSystem = GetComponentInChildren<RewiredEventSystem>();
            RewiredStandaloneInputModule rwISM = GetComponentInChildren<RewiredStandaloneInputModule>();
            ReselectLastOnNavigationInput last = GetComponentInChildren<ReselectLastOnNavigationInput>();

            if (rwEventSystem)
                rwEventSystem.enabled = false;

            if (rwISM)
                rwISM.enabled = false;
            
            if (last)
                last.enabled = false;


            // Only this component is destroyed; the disabled components stay on the object.
            Destroy(this);
            return;
        }

        LinkPlayerToEventSystem(owner.InputComponent.RewiredPlayerController);

        owner.InputComponent.OnClaimedController += LinkPlayerToEventSystem;
    }

    protected void LinkPlayerToEventSystem(Rewired.Player rewiredPlayerController)
    {
        RewiredStandaloneInputModule rwISM = GetComponentInChildren<RewiredStandaloneInputModule>();

        if (!rwISM)
            return;
        
        if(rewiredPlayerController == null)
        {
            // A null controller leaves the input module listening to no Rewired player.
            rwISM.RewiredPlayerIds = new int[0]; //no player
            return;
        }

        rwISM.RewiredPlayerIds = new int[] { rewiredPlayerController.id };
        // Mouse input is allowed only if the player's controller set includes a mouse.
        rwISM.allowMouseInput = rewiredPlayerController.controllers.hasMouse;
    }

    private void OnDestroy()
    {
        // This removes the handler added in OwnerAssigned so the input component no longer calls
        // into a destroyed object.
        if (_lobbyPlayer && _lobbyPlayer.Owner)
            _lobbyPlayer.Owner.InputComponent.OnClaimedController -= LinkPlayerToEventSystem;
    }
}
