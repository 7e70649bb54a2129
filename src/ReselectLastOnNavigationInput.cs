using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary> MonoBehaviour that checks keeps track of state and prevents the loss of an object selected on an eventsystem </summary>
[RequireComponent(typeof(EventSystem)), RequireComponent(typeof(RewiredStandaloneInputModule))]
public class ReselectLastOnNavigationInput : MonoBehaviour
{
    /// <summary> The first object selected on this eventsystem if nothing is currently selected </summary>
    public GameObject FirstSelected;

    /// <summary> The last currently selected element slected in the hierarchy of the panel </summary>
    protected GameObject _lastSelectedObject;

    /// <summary> The current event system currently running for navigation </summary>
    protected EventSystem _system;

    /// <summary> The Rewired standlaone input module used to check for input </summary>
    protected RewiredStandaloneInputModule _inputModule;

    /// <summary> Getting the parent window that contains these Selectable game objects </summary>
    protected UIWindow _parentWindow;

    /// <summary> Forces the first selected object to highlight when this system first becomes active </summary>
    public bool ForceFirstSelectedOnStart;

    /// <summary> Clears the current selection when the player uses the mouse </summary>
    public bool DeselectOnMouseInput = true;

    /// <summary> The last controller that was used on this Event System's Handling  </summary>
    [System.NonSerialized]
    public Controller LastActiveController;

    /// <summary> Setting up variables for reselecting the last object in the event system after navigating anywhere else </summary>
    private void Start()
    {
        _system = GetComponent<EventSystem>();
        _inputModule = GetComponent<RewiredStandaloneInputModule>();
        UpdatedLastActivecontroller();
        _parentWindow = GetComponentInParent<UIWindow>();
        // Keyboard and gamepad users, or a forced setting, start with a control selected; mouse
        // users start with nothing selected so that no highlight lingers under the pointer.
        if (ForceFirstSelectedOnStart || LastActiveController == null || LastActiveController.type != ControllerType.Mouse)
        {
            SelectHighestPriority();
        }
        else
        {
            _system.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Checks for mouse input in order to clear the current selected object of any remaining visuals
    /// </summary>
    private void Update()
    {
        UpdatedLastActivecontroller();
        // A selection whose object has been deactivated counts as no selection, so the reselect
        // branch can run.
        if (_system.currentSelectedGameObject && _system.currentSelectedGameObject.activeSelf)
        {
            // Caching the last active currently selected object
            if (_system.currentSelectedGameObject != _lastSelectedObject)
            {
                _lastSelectedObject = _system.currentSelectedGameObject;
            }

            // Deselecting the selected element if there was mouse input this update and the player is on a mouse-based controller
            if (DeselectOnMouseInput && !_system.currentSelectedGameObject.GetComponent<SelectConfirmButton>() &&
                !_system.currentSelectedGameObject.GetComponent<TMP_InputField>() && 
                (LastActiveController != null && LastActiveController.type == ControllerType.Mouse ||
                _parentWindow && _parentWindow != UIWindow.GetTopLevelWindow()))
            {
                _system.SetSelectedGameObject(null);
            }
        }
        else
        {
            // Windows that are not on top never restore a selection.
            if (_parentWindow && _parentWindow != UIWindow.GetTopLevelWindow())
            {
                return;
            }

            // Restoring the navigation to a selected object if we nothing is selected and we're navigating with controller or keyboard input
            if (_inputModule.UseAllRewiredGamePlayers)
            {
                foreach (Player player in ReInput.players.Players)
                {
                    if (player == null)
                        continue;
                    if (_inputModule.UsePlayingPlayersOnly && !player.isPlaying)
                        continue;

                    ManageHighlight(player);
                }
            }
            else
            {
                for (int i = 0; i < _inputModule.RewiredPlayerIds.Length; i++)
                {
                    var rewiredPlayerId = _inputModule.RewiredPlayerIds[i];
                    Player player = ReInput.players.GetPlayer(rewiredPlayerId);
                    if (player == null)
                        continue;
                    if (_inputModule.UsePlayingPlayersOnly && !player.isPlaying)
                        continue;

                    ManageHighlight(player);
                }
            }
        }
    }

    /// <summary> Select the highest priority menu object if a player on the specified player has pressed a movement button on this frame </summary>
    protected void ManageHighlight(Player player)
    {
        // Only a fresh press of a navigation direction restores the selection, whether positive or
        // negative; holding a direction does not do it again every frame.
        if (player.GetButtonDown(_inputModule.HorizontalActionId) || player.GetButtonDown(_inputModule.VerticalActionId) || player.GetNegativeButtonDown(_inputModule.HorizontalActionId) || player.GetNegativeButtonDown(_inputModule.VerticalActionId))
        {
            SelectHighestPriority();
        }
    }

    /// <summary> Selecting the control with the highest piority </summary>
    protected void SelectHighestPriority()
    {
        // The order is: last selected control if still active, then FirstSelected, then the first
        // HighlightOnStart found.
        if (_lastSelectedObject && _lastSelectedObject.activeSelf)
        {
            _system.SetSelectedGameObject(_lastSelectedObject);
        }
        else if (FirstSelected)
        {
            _system.SetSelectedGameObject(FirstSelected);
        }
        else
        {
            HighlightOnStart firstHighlightableComponent;
            if (_parentWindow)
            {
                firstHighlightableComponent = _parentWindow.GetComponentInChildren<HighlightOnStart>();
            }
            else
            {
                // Without a parent window the search covers the whole scene, and which of several
                // matches is returned is not defined.
                firstHighlightableComponent = FindObjectOfType<HighlightOnStart>();
            }

            if (firstHighlightableComponent)
            {
                _system.SetSelectedGameObject(firstHighlightableComponent.gameObject);
            }
        }
    }

    /// <summary> Updating the re-used object's last active player input </summary>
    protected void UpdatedLastActivecontroller()
    {
        if (_inputModule.UseAllRewiredGamePlayers)
        {
            // Only a player who pressed a button this frame updates the controller, and the last
            // listed active player wins.
            LastActiveController = ReInput.controllers.GetLastActiveController();
        }
        else
        {
            for (int i = 0; i < _inputModule.RewiredPlayerIds.Length; i++)
            {
                var rewiredPlayerId = _inputModule.RewiredPlayerIds[i];
                Player player = ReInput.players.GetPlayer(rewiredPlayerId);
                if (player != null && player.GetAnyButton())
                {
                    LastActiveController = player.controllers.GetLastActiveController();
                }
            }
            // If no press has been seen yet, the first listed player's controller is used;
            // GetPlayer on that id is assumed to return a player.
            if (LastActiveController == null && _inputModule.RewiredPlayerIds.Length != 0)
            {
                LastActiveController = ReInput.players.GetPlayer(_inputModule.RewiredPlayerIds[0]).controllers.GetLastActiveController();
            }
        }
    }
}
