/*
 * Shows or hides its GameObject according to the kind of controller a player is using, with one
 * flag per input kind. Start picks the player: the first local player, the owning lobby player
 * when there is one, or the owner from a parent OwnedEntityUI when asked. It then subscribes to
 * that player's OnClaimedController event. That event drives UpdateInputDisplay, which reads the
 * player's first controller and toggles visibility, and OnDestroy removes the subscription.
 */
using System.Linq;
using I2.Loc;
using Rewired;
using UnityEngine;

public class ShowOnInputMethod : MonoBehaviour
{
    protected ZENMERENPlayer _player;
    protected Rewired.Player _rewiredPlayer;

    [Header("PlayerSelectionMethod")]
    public bool FindPlayerUsingOwner;

    [Header("InputMethods")]
    [SerializeField] protected bool _enableKeyboardAndMouse = true;
    [SerializeField] protected bool _enableGamepad = true;
    [SerializeField] protected bool _enableCustom = true;
    
	protected virtual void Start()
    {
        _player = GameManager.FirstLocalPlayer;
        var _lobbyPlayer = GetComponentInParent<LobbyPlayer>();

        if (_lobbyPlayer)
        {
            _player = _lobbyPlayer.Owner;

            // A remote lobby owner gets no Rewired player and no subscription, so its display is
            // never updated from here.
            if (!_player.IsLocal)
            {
                _rewiredPlayer = null;
                return;
            }
        }

        // Fallback kept when there is no player and no player owns the last active controller.
        _rewiredPlayer = ReInput.players.SystemPlayer;
        
        if (_player)
        {
            _rewiredPlayer = _player.InputComponent.RewiredPlayerController;
            _player.InputComponent.OnClaimedController += UpdateInputDisplay;
            // Without a controller yet, the owner override below is skipped; the subscription
            // still updates the display once one is claimed.
            if (_rewiredPlayer == null) return;
        }
        else
            GetCurrentUIControllingPlayer(ref _rewiredPlayer);

        if (FindPlayerUsingOwner)
        {
            var _ownedEntityUI =
                transform?.parent.gameObject
                .GetComponent<OwnedEntityUI>();

            if (_ownedEntityUI != null && 
                _ownedEntityUI.Owner.Owner != _player)
            {
                // Moves the subscription from the previous player to the owner, so only the
                // owner's controller claims drive visibility.
                if (_player)
                    _player.InputComponent.OnClaimedController -= UpdateInputDisplay;
                _player = _ownedEntityUI.Owner.Owner;
                _rewiredPlayer = _player.InputComponent.RewiredPlayerController;
                _player.InputComponent.OnClaimedController += UpdateInputDisplay;
            }
        }
    }
    /// <summary>
    /// Picks the first player whose controllers include the last active one; the ref argument is
    /// left unchanged when none does.
    /// </summary>
    protected void GetCurrentUIControllingPlayer(ref Rewired.Player rewiredplayer)
    {
        Rewired.Controller lastActive = ReInput.controllers.GetLastActiveController();

        foreach (Rewired.Player _rewiredPlayerInputAssignment in ReInput.players.Players)
        {
            if (_rewiredPlayerInputAssignment.controllers.ContainsController(lastActive))
            {
                rewiredplayer = _rewiredPlayerInputAssignment;
                break;
            }
        }
    }

    protected virtual void UpdateInputDisplay(Rewired.Player rewiredPlayer)
    {
        if (rewiredPlayer == null) return;
            
        // Only the first assigned controller is considered.
        Rewired.Controller controller =
            rewiredPlayer.controllers.Controllers.FirstOrDefault();
        
        if (controller == null)
        {
            Debug.LogWarning("Update input display failed, controller was null, disabling object!");
            gameObject.SetActive(false);
            return;
        }
            
        // Other controller types leave the current active state unchanged.
        switch (controller.type)
        {
            case ControllerType.Keyboard:
            case ControllerType.Mouse:
            {
                int x = _enableKeyboardAndMouse ? 1 : 0;
                gameObject.SetActive(x != 0);
                break;
            }
            case ControllerType.Joystick:
            {
                int x = _enableGamepad ? 1 : 0;
                gameObject.SetActive(x != 0);
                break;
            }
            case ControllerType.Custom:
            {
                int x = _enableCustom ? 1 : 0;
                gameObject.SetActive(x != 0);
                break;
            }
        }
    }
    
    protected virtual void OnDestroy()
    {
        if (_player)
        _player.InputComponent.OnClaimedController -= UpdateInputDisplay;
    }
}
