/*
 * Shows the on-screen prompt for one input action, either as key text or as a gamepad glyph
 * sprite, depending on which controller the relevant Rewired player last used. Start and OnEnable
 * run CheckInputDisplay, which hands the shared _rewiredPlayer to UpdateInputDisplay. That method
 * picks a controller, finds the first matching element map and routes to SetGamepadIcon,
 * SetKeyboardInput or DisableAllPrompts. Later refreshes come from local players claiming a
 * controller, hooked through the GameManager join and leave events. They also come from Update,
 * which polls the UI-controlling player while _player is not set.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DynamicInputActionIndicator : ShowOnInputMethod
{
    /// <summary>
    /// When true, the action is looked up by the ActionName string; when false, by ActionID
    /// together with AxisContribution.
    /// </summary>
    public bool OverrideActionName = false;
    [HideInInspectorIf(nameof(OverrideActionName))]
    [ActionIdProperty(typeof(RewiredConsts.Action))]
    public int ActionID;
    [HideInInspectorIf(nameof(OverrideActionName))]
    public Pole AxisContribution = Pole.Positive;
    [HideInInspectorIfNot(nameof(OverrideActionName))]
    public string ActionName = "";
    [SerializeField]
    protected bool _updateWhenGamepadJoins = true;
    // if we do not do this, we will always receive gamepad displays if you have them connected
    [FormerlySerializedAs("ShowOnlyKeyboard")]
    public bool ForceKeyboardInput = false;
    
    [Header("Keyboard Prompt Targets")]
    public TMP_Text ShortPromptTextTarget;
    public GameObject ShortPromptObjectTarget;
    [FormerlySerializedAs("TextTarget")]
    public TMP_Text LongPromptTextTarget;
    public GameObject LongPromptObjectTarget;
    
    [Header("Gamepad Prompt Targets")]
    public Image ImageTarget;
    public SpriteRenderer SpriteRendererTarget;
    
    protected override void Start()
    {
        base.Start();
        GameManager.OnPlayerJoined += OnPlayerJoined;
        GameManager.OnPlayerLeft += OnPlayerLeft;
        
        CheckInputDisplay();
    }

    protected void OnEnable()
    {
        CheckInputDisplay();
    }
    
    private void OnPlayerJoined(ZENMERENPlayer joinedPlayer)
    {
        if (joinedPlayer.IsLocal)
        {
            // Only local players get the claim hook, and OnPlayerLeft removes the same handler, so
            // subscriptions stay paired per player.
            joinedPlayer.InputComponent.OnClaimedController += OnControllerClaimed;
        }
    }

    private void OnPlayerLeft(ZENMERENPlayer leftPlayer)
    {
        if (leftPlayer.IsLocal)
        {
            leftPlayer.InputComponent.OnClaimedController -= OnControllerClaimed;
        }
    }

    private void OnControllerClaimed(Rewired.Player rewiredPlayer)
    {
        if (_updateWhenGamepadJoins)
        {
            UpdateInputDisplay(rewiredPlayer);
        }
    }
    
    private void CheckInputDisplay()
    {
        if (_rewiredPlayer == null)
        {
            // Without a player the prompts are hidden rather than left showing stale content.
            DisableAllPrompts();
            return;
        }
        
        if (ForceKeyboardInput)
        {
            // Overwrites the shared _rewiredPlayer with the first entry of Rewired's player list,
            // so Update's comparison uses this player from then on.
            _rewiredPlayer = ReInput.players.Players[0];
            UpdateInputDisplay(_rewiredPlayer);
            return;
        }

        UpdateInputDisplay(_rewiredPlayer);
    }

    protected override void UpdateInputDisplay(Rewired.Player rewiredPlayer)
    {
        base.UpdateInputDisplay(rewiredPlayer);

        var controller = ForceKeyboardInput
            ? rewiredPlayer.controllers.Keyboard
            : rewiredPlayer.controllers.GetLastActiveController();
        if (controller == null)
        {
            // When no controller has been used yet, this falls back to the first assigned joystick
            // if there is one, otherwise to the keyboard.
            if (rewiredPlayer.controllers.joystickCount > 0)
            {
                controller = rewiredPlayer.controllers.Joysticks[0];
            }
            else
            {
                controller = rewiredPlayer.controllers.Keyboard;
            }
        } 
        else if (controller.type == ControllerType.Mouse)
        {
            // Mouse activity is treated as keyboard, so the prompt shows the keyboard binding.
            controller = rewiredPlayer.controllers.Keyboard;
        }
        
        ActionElementMap actionElementMap = null;
        // find relevant action
        var allElementMaps = OverrideActionName
            ? rewiredPlayer.controllers.maps.ElementMapsWithAction(controller, ActionName, true)
            : rewiredPlayer.controllers.maps.ElementMapsWithAction(controller, ActionID, true);
        foreach (var elementMap in allElementMaps)
        {
            // Takes the first map that is either a Normal axis type or the axis half matching
            // AxisContribution; with Positive selected, a negative-half map is skipped.
            if (elementMap.axisType == AxisType.Normal || elementMap.axisContribution == AxisContribution)
            {
                actionElementMap = elementMap;
                break;
            }
        }

        if (actionElementMap == null)
        {
            // An action with no binding on this controller hides every prompt.
            DisableAllPrompts();
            return;
        }
        
        // Only joysticks get glyphs; the keyboard and any other controller type take the text
        // path.
        if (controller.type == ControllerType.Joystick)
        {
            SetGamepadIcon(actionElementMap, controller);
            return;
        }
        
        SetKeyboardInput(actionElementMap);
    }

    protected void SetKeyboardInput(ActionElementMap actionElementMap)
    {
        if (SpriteRendererTarget)
        {
            SpriteRendererTarget.gameObject.SetActive(false);
        }

        if (ImageTarget)
        {
            ImageTarget.gameObject.SetActive(false);
        }
        
        var buttonName = actionElementMap.keyboardKeyCode.ToString();
        // Example: KeyCode.E gives "E", length 1, so the short prompt shows; KeyCode.Space gives
        // "Space", length 5, so the long prompt shows.
        var doesOverflow = buttonName.Length > 1;
                
        if (ShortPromptTextTarget)
        {
            ShortPromptTextTarget.gameObject.SetActive(!doesOverflow);
            ShortPromptTextTarget.text = buttonName;
        }
        if (LongPromptTextTarget)
        {
            // The long text also shows when no short text target is assigned, so a setup with only
            // the long target still displays every key.
            LongPromptTextTarget.gameObject.SetActive(doesOverflow || !ShortPromptTextTarget);
            LongPromptTextTarget.text = buttonName;
        }
        
        if (ShortPromptObjectTarget)
        {
            ShortPromptObjectTarget.SetActive(!doesOverflow);
        }
        
        if (LongPromptObjectTarget)
        {
            LongPromptObjectTarget.gameObject.SetActive(doesOverflow || !ShortPromptObjectTarget);
        }
    }

    protected void SetGamepadIcon(ActionElementMap actionElementMap, Rewired.Controller controller)
    {
        // turn off keyboard stuff
        if (ShortPromptTextTarget)
        {
            ShortPromptTextTarget.gameObject.SetActive(false);
        }

        if (ShortPromptObjectTarget)
        {
            ShortPromptObjectTarget.SetActive(false);
        }
        
        if (LongPromptTextTarget)
        {
            LongPromptTextTarget.gameObject.SetActive(false);
        }

        if (LongPromptObjectTarget)
        {
            LongPromptObjectTarget.SetActive(false);
        }
        
        // Looked up once and given to both sprite targets, which may both be assigned.
        var gamepadGlyph = InputGlyphCollection.GetSprite(actionElementMap, controller);
        if (SpriteRendererTarget)
        {
            SpriteRendererTarget.gameObject.SetActive(true);
            SpriteRendererTarget.sprite = gamepadGlyph;
        }
        if (ImageTarget)
        {
            ImageTarget.gameObject.SetActive(true);
            ImageTarget.sprite = gamepadGlyph;
        }
    }

    protected void DisableAllPrompts()
    {
        if (ShortPromptTextTarget)
        {
            ShortPromptTextTarget.gameObject.SetActive(false);
        }

        if (ShortPromptObjectTarget)
        {
            ShortPromptObjectTarget.SetActive(false);
        }
        
        if (LongPromptTextTarget)
        {
            LongPromptTextTarget.gameObject.SetActive(false);
        }

        if (LongPromptObjectTarget)
        {
            LongPromptObjectTarget.SetActive(false);
        }
        
        if (SpriteRendererTarget)
        {
            SpriteRendererTarget.gameObject.SetActive(false);
        }
        if (ImageTarget)
        {
            ImageTarget.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // The display refreshes only when the UI-controlling player differs from _rewiredPlayer.
        if (!_player)
        {
            Rewired.Player player = null;
            GetCurrentUIControllingPlayer(ref player);
            if (player != null && player != _rewiredPlayer)
            {
                UpdateInputDisplay(player);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameManager.OnPlayerJoined -= OnPlayerJoined;
        GameManager.OnPlayerLeft -= OnPlayerLeft;
        var localPlayers = GameManager.LocalPlayers;
        // Unsubscribes from every current local player, since the join event may have hooked any
        // of them; removing a handler that was never added has no effect.
        foreach (var player in localPlayers)
        {
            if (player != null)
            {
                player.InputComponent.OnClaimedController -= OnControllerClaimed;
                
            }
        }
    }
}
