/*
 * Turns one player's Rewired controller input into gameplay and UI actions on the instance that
 * has authority, and shares MovementInput with other copies through Photon serialization.
 * PreStartClient caches the owning ZENMERENPlayer and subscribes to controller connect and
 * disconnect events, PreStartAuthority claims a controller, and the update methods then read that
 * controller. UpdateAuthority turns axes into movement and aim. FixedUpdateAuthority raises button
 * events, routes input to UI windows or to the character, and keeps the character on screen. The
 * two update methods share _isOnEdgeOfScreen and _cameraPushIsActive for the versus camera push,
 * and _movingOnScreen for steering a stray character back into view.
 */
using Rewired;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerInputComponent : ZENMERENNetworkBehaviour
{
    /// <summary>
    /// Raw movement axes from the controller; the authority writes it each update and remote copies
    /// receive it in OnPhotonSerializeView, making it the one input value this class sends over the
    /// network.
    /// </summary>
    public Vector2 MovementInput { get; protected set; } = Vector2.zero;
    /// <summary>
    /// With a gamepad this is the right-stick vector; with a mouse it is a point inside
    /// GameCamera.SmoothedCameraBounds, so its meaning depends on IsUsingGamepad.
    /// </summary>
    public Vector2 AimInput { get; protected set; } = Vector2.zero;
    public Vector2 AnalogStickInput { get; protected set; } = Vector2.zero;
    public Vector2 MouseDelta { get; protected set; } = Vector2.zero;
    /// <summary>
    /// A virtual cursor kept in screen pixels, moved by MouseDelta and clamped to 0..Screen.width
    /// and 0..Screen.height rather than read from the OS cursor.
    /// </summary>
    public Vector2 MouseScreenPosition { get; protected set; } = Vector2.zero;
    /// <summary>
    /// Only CheckIfUsingController sets this, from the type of the last active controller; it keeps
    /// its old value while no controller is active.
    /// </summary>
    public bool IsUsingGamepad { get; private set; } = false;

    /// <summary>
    /// While this list is non-empty, releasing Back in UI mode raises OnPressedBack instead of
    /// closing the top window.
    /// </summary>
    public List<GameObject> ObjectsPreventingWindowBack = new List<GameObject>();

    /// <summary>
    /// Stays null when no claim succeeds, and the input readers skip their work in that case.
    /// </summary>
    public Player RewiredPlayerController;

    public delegate void OnClaimedControllerEvent(Player player);
    /// <summary>
    /// Raised after each successful claim, once IsUsingGamepad has been recomputed for the new
    /// controller.
    /// </summary>
    public OnClaimedControllerEvent OnClaimedController;

    /// <summary>
    /// When set, the character is not steered back on screen: StartMovingBackOnScreen refuses and
    /// MoveBackOnScreen ends any move in progress.
    /// </summary>
    public bool IgnoreCameraBounds = false;
    /// <summary>
    /// Holds the virtual cursor and, for gamepads, AimInput; in mouse mode AimInput is still
    /// recomputed from the frozen cursor and the current camera bounds, so it follows camera
    /// movement.
    /// </summary>
    public bool FreezeScreenPosition = false;

    private ZENMERENPlayer _player;
    /// <summary>
    /// Set by ControllerDisconnected and cleared by ControllerConnected when a message box exists;
    /// the message box callback reads it to decide whether to act.
    /// </summary>
    public bool IsDisconnected { get; private set; }
    /// <summary>
    /// Kept so that a reconnect can close the disconnect message box.
    /// </summary>
    private MessageBox _createdMessageBox;

    [SerializeField] private I2.Loc.LocalizedString _controllerDisconectedTitle;
    [SerializeField] private I2.Loc.LocalizedString _controllerDisconectedDescription;

    /// <summary>
    /// True while the character is being steered back into view; UpdateAuthority then stops reading
    /// movement axes and FixedUpdateAuthority drives MoveBackOnScreen instead of normal input.
    /// </summary>
    private bool _movingOnScreen = false;

    /// <summary>
    /// Margins passed to GameCamera.IsWithinCameraBounds: the start test uses -1 and the stop test
    /// 1, so stopping is not simply the negation of starting.
    /// </summary>
    public const float StopMoveBackOnScreenEdgeDistance = 1;
    public const float StartMoveBackOnScreenEdgeDistance = -1;
    public const float MoveUpOnStairsVerticalThreshhold = 0.2f;
    /// <summary>
    /// Margin for the versus edge check; the same value is handed to IsWithinCameraBoundsDir when
    /// the knockback is computed.
    /// </summary>
    public const float IsOnEdgeOfScreenDistance = 1.5f;
    /// <summary>
    /// Scale applied to the result of IsWithinCameraBoundsDir to form the knockback passed to
    /// MovementController.Knockback.
    /// </summary>
    private float _knockBackMultiplier = 15;

    /// <summary>
    /// Per-category input locks set by the Enable and Disable methods; each Handle method returns
    /// at once while its lock is set.
    /// </summary>
    private bool _disableWaaaghInput;
    private bool _disableMovementInput;
    private bool _disableWeaponActionsInput;
    private bool _disableWeaponCyclingInput;
    private bool _disableWeaponQuickSwappingInput;
    /// <summary>
    /// While _isOnEdgeOfScreen is set, UpdateAuthority also withholds directional input from the
    /// character.
    /// </summary>
    private bool _isOnEdgeOfScreen;
    private bool _cameraPushIsActive;

    /// <summary>
    /// Read through _player each time, so it needs PreStartClient to have set _player, and it may
    /// be null when the player has no character.
    /// </summary>
    private CoreEntity _playerCharacter
    {
        get { return _player.PlayerCharacter; }
    }

    /// <summary>
    /// Screen centre in pixels, e.g. (960, 540) on a 1920x1080 screen; used as the starting virtual
    /// cursor position.
    /// </summary>
    private Vector2 _centeredScreenPosition
    {
        get { return new Vector2(Screen.width, Screen.height) * 0.5f; }
    }

    /// <summary>
    /// UI and interaction events carry the owning ZENMERENPlayer so listeners can tell which local
    /// player pressed.
    /// </summary>
    public delegate void OnInputEvent(ZENMERENPlayer inputPlayer);
    public OnInputEvent OnPressedInteract;
    public OnInputEvent OnReleaseInteract;
    public OnInputEvent OnPressedBack;
    public OnInputEvent OnSecondaryInteraction;
    public OnInputEvent OnUINext;
    public OnInputEvent OnUIPrevious;
    public OnInputEvent OnUIOpenHatMenu;
    public OnInputEvent OnUIReady;
    public OnInputEvent OnUIAdditionalSettings;
    public OnInputEvent OnUIHorizontalRight;
    public OnInputEvent OnUIHorizontalLeft;

    /// <summary>
    /// Writer and reader must handle the same values in the same order: the base data first, then
    /// MovementInput as a Vector2.
    /// </summary>
    public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting)
        {
            stream.SendNext(MovementInput);
        }
        else
        {
            MovementInput = (Vector2)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Caches the owning player that _playerCharacter and the events depend on, and subscribes to
    /// ControllerManager's static events; OnDestroy removes both handlers.
    /// </summary>
    protected override void PreStartClient()
    {
        _player = GetComponent<ZENMERENPlayer>();
        IsDisconnected = false;

        ControllerManager.ConnectedController += ControllerConnected;
        ControllerManager.OnDisconnectedController += ControllerDisconnected;
    }

    protected override void PreStartAuthority()
    {
        base.PreStartAuthority();

        // On failure the component keeps running with no controller, OnClaimedController is not
        // raised, and input reading is skipped wherever RewiredPlayerController is checked.
        if (!ControllerManager.ClaimFirstAvailablePlayer(ref RewiredPlayerController))
        {
            Debug.LogWarning("Failed to claim a controller for " + this.name);
            return;
        }
        // Recomputing IsUsingGamepad before the event lets handlers read the mode of the new
        // controller.
        CheckIfUsingController();
        OnClaimedController?.Invoke(RewiredPlayerController);
    }

    protected override void StartAuthority()
    {
        base.StartAuthority();

        // Mouse mode confines the OS cursor and starts the virtual cursor at the screen centre
        // with no pending delta.
        if (!IsUsingGamepad)
        {
            Cursor.lockState = CursorLockMode.Confined;
            MouseScreenPosition = _centeredScreenPosition;
            MouseDelta = Vector2.zero;
        }
    }

    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();

        // While paused or with a UI window open, gameplay input is suspended: the cursor is set
        // for the situation and the character's directional input is zeroed so it does not keep
        // walking on the last stick value.
        if (LevelManager.Paused || UIWindow.HasWindowOpen())
        {
            // Cutscenes take priority over mouse mode, keeping the cursor confined and hidden even
            // for mouse users.
            if (Cutscenes.IsPlaying)
            {
                Cursor.lockState = CursorLockMode.Confined;
                Cursor.visible = false;
            }
            else if (!IsUsingGamepad)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            if (_playerCharacter && _playerCharacter.MovementController)
            {
                _playerCharacter.MovementController.SetDirectionalInput(Vector2.zero);
                // Clearing the push flag here lets a new knockback happen after the pause if the
                // character is still at the edge.
                _cameraPushIsActive = false;
            }
            return;
        }

        // Gameplay confines the cursor for gamepad users too.
        Cursor.lockState = CursorLockMode.Confined;

        // Axes are read only when the character exists, is not paused and is not being steered
        // back on screen; otherwise the previous MovementInput and aim values stay as they were.
        if (_playerCharacter && !_playerCharacter.Paused && !_movingOnScreen && RewiredPlayerController != null)
        {
            MovementInput = new Vector2(RewiredPlayerController.GetAxis((int)RewiredConsts.Action.HorizontalMovement), RewiredPlayerController.GetAxis((int)RewiredConsts.Action.VerticalMovement));

            if (IsUsingGamepad)
            {
                AnalogStickInput = new Vector2(RewiredPlayerController.GetAxis((int)RewiredConsts.Action.AimHorizontal), RewiredPlayerController.GetAxis((int)RewiredConsts.Action.AimVertical));

                if (!FreezeScreenPosition)
                    AimInput = AnalogStickInput;
            }
            else
            {
                // Rewired's aim axes serve as the mouse delta here, scaled by the MouseSensitivity
                // slider before they move the virtual cursor.
                MouseDelta = new Vector2(RewiredPlayerController.GetAxis((int)RewiredConsts.Action.AimHorizontal), RewiredPlayerController.GetAxis((int)RewiredConsts.Action.AimVertical)) * Options.GetSliderValue(SliderOptions.MouseSensitivity);

                if (!FreezeScreenPosition)
                    MouseScreenPosition = new Vector2(Mathf.Clamp(MouseScreenPosition.x + MouseDelta.x, 0, Screen.width), Mathf.Clamp(MouseScreenPosition.y + MouseDelta.y, 0, Screen.height));

                // Cursor offset from screen centre as a fraction of screen size, within -0.5..0.5
                // because of the clamp. E.g. x = 1440 on a 1920-wide screen gives (1440 - 960) /
                // 1920 = 0.25, so AimInput lands a quarter of the bounds' width right of their
                // centre; at x = 1920 it lands on the right edge.
                float normalizedHorizontal = (MouseScreenPosition.x - (Screen.width * 0.5f)) / Screen.width;
                float normalizedVertical = (MouseScreenPosition.y - (Screen.height * 0.5f)) / Screen.height;
                AimInput = (Vector2)GameCamera.SmoothedCameraBounds.center + (Vector2)GameCamera.SmoothedCameraBounds.size * new Vector2(normalizedHorizontal, normalizedVertical);
            }

            // Directional input is withheld at a versus screen edge, so the knockback rather than
            // the stick moves the character.
            if (_playerCharacter.MovementController)
            {
                if (!_disableMovementInput && !_isOnEdgeOfScreen)
                    _playerCharacter.MovementController.SetDirectionalInput(MovementInput);

                // Versus mode pushes the character back with a knockback instead of steering it;
                // invincible characters are not pushed.
                if (GameSettings.IsVersus && _isOnEdgeOfScreen)
                {
                    if (_playerCharacter.HealthComponent && _playerCharacter.PhysicsComponent)
                    {
                        // The knockback runs once per edge contact; _cameraPushIsActive clears
                        // when the player is back within the camera bounds.
                        if (!_playerCharacter.HealthComponent.IsInvincible && !_cameraPushIsActive)
                        {
                            _cameraPushIsActive = true;
                            // Velocity is zeroed first so the knockback starts from rest instead
                            // of adding to the current motion.
                            _playerCharacter.PhysicsComponent.SetVelocity(Vector2.zero);
                            _playerCharacter.MovementController.Knockback(_knockBackMultiplier * GameCamera.IsWithinCameraBoundsDir(_playerCharacter.transform.position, IsOnEdgeOfScreenDistance), true);
                        }
                    }
                    // Cleared on every update, so another push needs a fresh edge detection from
                    // FixedUpdateAuthority.
                    _isOnEdgeOfScreen = false;
                }
            }
        }
    }

    protected override void FixedUpdateAuthority()
    {
        base.FixedUpdateAuthority();

        // Runs every fixed step, so switching between keyboard and gamepad updates IsUsingGamepad
        // without a new claim.
        CheckIfUsingController();

        // Nothing else runs when UI already took input this frame or a cutscene plays, so a button
        // used by the UI does not also trigger gameplay.
        if (ControllerManager.ConsumedUIInputThisFrame || Cutscenes.IsPlaying)
            return;

        // An open window sends buttons to HandleUIInput; otherwise they go to the interaction
        // events and the character.
        if (UIWindow.HasWindowOpen())
        {
            HandleUIInput();
        }
        else
        {
            if (RewiredPlayerController != null)
            {
                if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.Interact))
                    OnPressedInteract?.Invoke(_player);

                if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.Interact))
                    OnReleaseInteract?.Invoke(_player);

                // Back reacts on release, here and in HandleUIInput.
                if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.Back))
                    OnPressedBack?.Invoke(_player);

                if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.SecondaryInteract))
                    OnSecondaryInteraction?.Invoke(_player);
            }

            if (_playerCharacter && !_playerCharacter.Paused)
            {
                // While steering back, each step re-issues the path and ends the move once the
                // character is inside the stop margin and grounded.
                if (_movingOnScreen)
                {
                    MoveBackOnScreen();

                    if (GameCamera.IsWithinCameraBounds(_playerCharacter.transform.position, StopMoveBackOnScreenEdgeDistance) && _playerCharacter.PhysicsComponent.Grounded)
                    {
                        StopMovingBackOnScreen();
                    }
                }
                else
                {
                    // Normal control; HandleSharedInput also cancels any pathfinding still
                    // running.
                    HandleSharedInput();

                    // Leaving the camera bounds is handled per mode: versus flags the edge for the
                    // knockback in UpdateAuthority, while other modes start steering back once the
                    // character is grounded outside the start margin.
                    if (GameSettings.IsVersus)
                    {
                        if (!GameCamera.IsWithinCameraBounds(_playerCharacter.transform.position, IsOnEdgeOfScreenDistance))
                            _isOnEdgeOfScreen = true;
                        else
                            _cameraPushIsActive = false;
                    }
                    else
                    {
                        if (!GameCamera.IsWithinCameraBounds(_playerCharacter.transform.position, StartMoveBackOnScreenEdgeDistance) && _playerCharacter.PhysicsComponent.Grounded)
                            StartMovingBackOnScreen();
                    }
                }
            }
        }
    }

    private void HandleUIInput()
    {
        // UI input is ignored under the loading screen or without a controller.
        if (LoadingScreen.IsVisible || RewiredPlayerController == null)
            return;

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.NextTab))
            OnUINext?.Invoke(_player);

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.PreviousTab))
            OnUIPrevious?.Invoke(_player);

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.OpenHatMenu))
            OnUIOpenHatMenu?.Invoke(_player);

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.Ready))
            OnUIReady?.Invoke(_player);

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.OpenAdditionalSettings))
            OnUIAdditionalSettings?.Invoke(_player);

        // UIHorizontal is a single axis: a positive press raises OnUIHorizontalRight and a
        // negative press raises OnUIHorizontalLeft.
        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.UIHorizontal))
            OnUIHorizontalRight?.Invoke(_player);

        if (RewiredPlayerController.GetNegativeButtonDown((int)RewiredConsts.Action.UIHorizontal))
            OnUIHorizontalLeft?.Invoke(_player);

        // Back goes to listeners while any object is in ObjectsPreventingWindowBack; otherwise it
        // closes the top window, but not while the game is paused.
        if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.Back))
        {
            if (ObjectsPreventingWindowBack.Count > 0)
            {
                OnPressedBack?.Invoke(_player);
            }
            else if (!LevelManager.Paused)
            {
                UIWindow topWindow = UIWindow.GetTopLevelWindow();
                if (topWindow)
                    topWindow.Back();
            }
        }
    }

    private void HandleSharedInput()
    {
        // Player input overrides automatic movement, so a running path is cancelled every time
        // shared input is handled.
        if (_playerCharacter.PathfinderComponent.MovingToTarget)
            _playerCharacter.PathfinderComponent.StopPathfinding();

        if (_playerCharacter.PhysicsComponent.Grounded)
            _playerCharacter.PhysicsComponent.SetTwoWayCollision(_playerCharacter.PhysicsComponent.CollideWithTwoWayPassable, _playerCharacter.PhysicsComponent.CollideWithTwoWayPassable);
        else
            _playerCharacter.PhysicsComponent.SetTwoWayCollision(_playerCharacter.PhysicsComponent.CollideWithTwoWayPassable, _playerCharacter.PhysicsComponent.CollideWithTwoWayPassable);

        // Most handlers below rely on this guard instead of checking the controller themselves.
        if (RewiredPlayerController != null)
        {
            HandleWaaaghInput();
            HandleMovementInput();
            HandleWeaponActionsInput();
            HandleWeaponCyclingInput();
            HandleWeaponQuickSwappingInput();
        }
    }

    private void HandleWaaaghInput()
    {
        if (_disableWaaaghInput)
            return;

        if (_playerCharacter == null || _playerCharacter.WaaaghComponent == null)
            return;

        // WAAAGH starts from its own button or from the Right and Left pair: each pair check fires
        // on the frame one button goes down while the other is already held, so either pressing
        // order works.
        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.Start_WAAAGH))
            _playerCharacter.WaaaghComponent.StartWaaagh();

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.StartWAAAGHRight) && RewiredPlayerController.GetButton((int)RewiredConsts.Action.StartWAAAGHLeft))
            _playerCharacter.WaaaghComponent.StartWaaagh();
        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.StartWAAAGHLeft) && RewiredPlayerController.GetButton((int)RewiredConsts.Action.StartWAAAGHRight))
            _playerCharacter.WaaaghComponent.StartWaaagh();
    }

    private void HandleMovementInput()
    {
        if (_disableMovementInput)
            return;

        if (RewiredPlayerController == null)
            return;

        if (_playerCharacter.MovementController == null)
            return;

        // Jump while holding Crouch drops through the floor instead of jumping.
        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.Jump))
        {
            if (RewiredPlayerController.GetButton((int)RewiredConsts.Action.Crouch))
                _playerCharacter.MovementController.OnFallThroughFloorTrigger();
            else
                _playerCharacter.MovementController.OnJumpInputDown();
        }

        if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.Jump))
            _playerCharacter.MovementController.OnJumpInputUp();

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.Crouch))
        {
            // The reverse order, Crouch pressed while Jump is held, only drops through when
            // airborne, and the crouch is still sent afterwards.
            if (RewiredPlayerController.GetButton((int)RewiredConsts.Action.Jump) && !_playerCharacter.PhysicsComponent.Grounded)
                _playerCharacter.MovementController.OnFallThroughFloorTrigger();

            _playerCharacter.MovementController.OnCrouchInputDown();
        }

        if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.Crouch))
            _playerCharacter.MovementController.OnCrouchInputUp();

        // The Dash action triggers the shoulder bash.
        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.Dash))
            _playerCharacter.MovementController.OnShoulderBashInputTriggered();
    }

    private void HandleWeaponActionsInput()
    {
        if (_disableWeaponActionsInput)
            return;

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.Shoot))
            _playerCharacter.WeaponManagerComponent.TryRangedAttack(0);

        // Releasing Shoot or the melee button both call StopFiringWeapon with 0, while releasing
        // the grenade button finishes its attack override.
        if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.Shoot))
            _playerCharacter.WeaponManagerComponent.StopFiringWeapon(0, false);

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.UseMeleeWeapon))
            _playerCharacter.WeaponManagerComponent.TryMeleeAttack();

        if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.UseMeleeWeapon))
            _playerCharacter.WeaponManagerComponent.StopFiringWeapon(0, false);

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.ThrowGrenade))
            _playerCharacter.WeaponManagerComponent.TryThrowAttack();

        if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.ThrowGrenade))
            _playerCharacter.WeaponManagerComponent.FinishAttackOverrideGrenade();

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.ReloadWeapon))
            _playerCharacter.WeaponManagerComponent.StartReloadingActiveWeapon();
    }

    private void HandleWeaponCyclingInput()
    {
        if (_disableWeaponCyclingInput)
            return;

        // Gamepads cycle only forward, on a short press release, closing the weapon wheel first;
        // keyboard and mouse cycle both ways on button release.
        if (IsUsingGamepad)
        {
            if (RewiredPlayerController.GetButtonShortPressUp((int)RewiredConsts.Action.NextWeapon))
            {
                _playerCharacter.PlayerWeaponManagerComponent.CloseWeaponWheel();
                _playerCharacter.WeaponManagerComponent.NextWeapon();
            }
        }
        else
        {
            if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.NextWeapon))
                _playerCharacter.WeaponManagerComponent.NextWeapon();

            if (RewiredPlayerController.GetButtonUp((int)RewiredConsts.Action.PreviousWeapon))
                _playerCharacter.WeaponManagerComponent.PreviousWeapon();
        }

        if (_playerCharacter.HasPlayerWeaponManagerComponent)
        {
            if (IsUsingGamepad)
            {
                // On gamepads only a long press opens or closes the wheel.
                if (RewiredPlayerController.GetButtonLongPressDown((int)RewiredConsts.Action.OpenWeaponWheel))
                {
                    _playerCharacter.PlayerWeaponManagerComponent.ToggleWeaponWheel();
                }
            }
            else
            {
                // With a mouse, pressing toggles the wheel and releasing after a long press closes
                // it, so a tap toggles it while a hold shows it only until release.
                if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.OpenWeaponWheel))
                    _playerCharacter.PlayerWeaponManagerComponent.ToggleWeaponWheel();

                if (RewiredPlayerController.GetButtonLongPressUp((int)RewiredConsts.Action.OpenWeaponWheel))
                    _playerCharacter.PlayerWeaponManagerComponent.CloseWeaponWheel();
            }
        }


    }

    private void HandleWeaponQuickSwappingInput()
    {
        if (_disableWeaponQuickSwappingInput)
            return;

        // Each button equips the weapon currently held in that category, looked up through
        // GetEquippedWeapon.
        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.EquipSlugga))
            _playerCharacter.WeaponManagerComponent.EquipWeapon(_playerCharacter.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.Slugga));

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.EquipShoota))
            _playerCharacter.WeaponManagerComponent.EquipWeapon(_playerCharacter.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.Shoota));

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.EquipBoomstikk))
            _playerCharacter.WeaponManagerComponent.EquipWeapon(_playerCharacter.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.Boomstikk));

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.EquipRokkitlauncha))
            _playerCharacter.WeaponManagerComponent.EquipWeapon(_playerCharacter.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.RokkitLauncha));

        if (RewiredPlayerController.GetButtonDown((int)RewiredConsts.Action.EquipBurna))
            _playerCharacter.WeaponManagerComponent.EquipWeapon(_playerCharacter.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.Burna));
    }

    private void CheckIfUsingController()
    {
        // Keeps the previous mode when there is no controller or no active one yet; only a
        // Joystick counts as a gamepad, and any other controller type means mouse mode.
        if (RewiredPlayerController != null && RewiredPlayerController.controllers != null && RewiredPlayerController.controllers.GetLastActiveController() != null)
            IsUsingGamepad = RewiredPlayerController.controllers.GetLastActiveController().type == ControllerType.Joystick;
    }

    protected void ControllerDisconnected()
    {
        // The event is static, so each subscribed instance receives it; only one that was on a
        // gamepad and now has no active controller reacts.
        if (IsUsingGamepad && RewiredPlayerController.controllers.GetLastActiveController() == null)
        {
            CheckIfUsingController();

            // The message box is skipped during cutscenes and loading screens, but IsDisconnected
            // is set either way.
            if (!Cutscenes.IsPlaying && !LoadingScreen.IsVisible)
            {
                UIWindow.OpenWindow<MessageBox>(GlobalReferences.DefaultMessageBoxPrefab, (createdBox) =>
                {
                    _createdMessageBox = createdBox;

                    // The callback acts only if no reconnect has cleared IsDisconnected: a lone
                    // local player tries to claim another controller, while with several local
                    // players this one is removed along with its controller, character and player
                    // object.
                    _createdMessageBox.SetMessageBoxParameters(_controllerDisconectedTitle, _controllerDisconectedDescription, null, () =>
                    {
                        if (IsDisconnected)
                        {
                            if (GameManager.LocalPlayerCount == 1)
                            {
                                ClaimNextController();
                            }
                            else
                            {
                                ControllerManager.ReleasePlayer(ref RewiredPlayerController);

                                if (_playerCharacter)
                                    _playerCharacter.NetworkedDestroy();

                                Destroy(_player.gameObject);
                            }
                        }
                    }, true);
                });
            }

            IsDisconnected = true;
        }
    }

    protected void ControllerConnected()
    {
        // Unity's object check is false once the box has been destroyed, so a closed box is not
        // closed again.
        if (_createdMessageBox)
        {
            _createdMessageBox.Close();
            IsDisconnected = false;
        }
    }

    /// <summary>
    /// Returns false and raises nothing when no controller could be claimed.
    /// </summary>
    public bool ClaimNextController()
    {
        if (!ControllerManager.ClaimNextAvailablePlayer(ref RewiredPlayerController))
        {
            Debug.LogWarning("Failed to claim next player");
            return false;
        }

        CheckIfUsingController();

        OnClaimedController?.Invoke(RewiredPlayerController);

        return true;
    }

    public void ClaimController(Player newController)
    {
        // The current controller is released before the new one is passed by ref to
        // ClaimFirstAvailablePlayer, which may change what this component holds afterwards.
        ControllerManager.ReleasePlayer(ref RewiredPlayerController);
        RewiredPlayerController = newController;

        if (!ControllerManager.ClaimFirstAvailablePlayer(ref RewiredPlayerController))
        {
            Debug.LogWarning("Failed to claim next player");
            return;
        }

        CheckIfUsingController();

        OnClaimedController?.Invoke(RewiredPlayerController);
    }

    private void MoveBackOnScreen()
    {
        // Called every fixed step while _movingOnScreen is set; IgnoreCameraBounds ends the move
        // instead.
        if (IgnoreCameraBounds)
        {
            StopMovingBackOnScreen();
            return;
        }

        // Targets the character returned by GetLastVisiblePlayerCharacter, else the next
        // checkpoint; the distance output of GetNextCheckpoint is not needed.
        CoreEntity visiblePlayer = LevelManager.GetLastVisiblePlayerCharacter(false, _playerCharacter);
        if (visiblePlayer)
            _playerCharacter.PathfinderComponent.MoveToTarget(visiblePlayer.transform, true);
        else
        {
            float dummyDist = 0;
            _playerCharacter.PathfinderComponent.MoveToTarget(_playerCharacter.GridTransform.GetNextCheckpoint(ref dummyDist)?.transform, true);
        }

        _playerCharacter.PathfinderComponent.TeleportToLastInvisibleNode(-1);
    }

    private void StartMovingBackOnScreen()
    {
        if (IgnoreCameraBounds)
            return;

        // Guards against subscribing FailedToPathBackOnScreen twice; StopMovingBackOnScreen
        // removes the handler and must stay paired with this.
        if (_movingOnScreen)
            return;

        _playerCharacter.PathfinderComponent.OnFailedToFindPath += FailedToPathBackOnScreen;

        // A held shot is stopped so the character does not keep firing while it is steered back.
        if (_playerCharacter.WeaponManagerComponent.WantsToFire(0))
            _playerCharacter.WeaponManagerComponent.StopFiringWeapon(0, false);

        _movingOnScreen = true;
    }

    private void StopMovingBackOnScreen()
    {
        if (!_movingOnScreen)
            return;

        _playerCharacter.PathfinderComponent.OnFailedToFindPath -= FailedToPathBackOnScreen;

        _movingOnScreen = false;
    }

    private void FailedToPathBackOnScreen()
    {
        // Fallback when no path is found: teleport to the visible character, or else to the last
        // other character from GetSortedPlayerCharacters. If neither exists, the move stays active
        // and is tried again on the next fixed step.
        CoreEntity visiblePlayer = LevelManager.GetLastVisiblePlayerCharacter(false, _playerCharacter);
        if (!visiblePlayer)
            visiblePlayer = LevelManager.GetSortedPlayerCharacters(false).LastOrDefault(playerCharacter => _playerCharacter != playerCharacter);

        if (visiblePlayer)
        {
            _playerCharacter.PhysicsComponent.Teleport(visiblePlayer.transform.position, true);

            // A crouch press and release is sent when the target crouches, so the teleported
            // character takes the same stance.
            if (visiblePlayer.MovementController.IsCrouching)
            {
                _playerCharacter.MovementController.OnCrouchInputDown();
                _playerCharacter.MovementController.OnCrouchInputUp();
            }

            StopMovingBackOnScreen();
        }
    }

    /// <summary>
    /// Stops firing and movement so that disabling input leaves no held action behind.
    /// </summary>
    private void ResetInput()
    {
        ResetWeaponInput();
        ResetMovementInput();
    }

    private void ResetWeaponInput()
    {
        if (_playerCharacter && _playerCharacter.HasWeaponManagerComponent)
        {
            _playerCharacter.WeaponManagerComponent.StopFiringWeapon(0, true);
            _playerCharacter.WeaponManagerComponent.FinishAttackOverride();
        }
    }

    private void ResetMovementInput()
    {
        if (!_playerCharacter)
            return;

        // Cancels any path, then zeroes MovementInput and pushes it to the character, which also
        // zeroes the value sent to remote copies.
        if (_playerCharacter.HasPathfinder && _playerCharacter.PathfinderComponent.MovingToTarget)
            _playerCharacter.PathfinderComponent.StopPathfinding();

        MovementInput = Vector2.zero;

        if (_playerCharacter.HasMovementController)
            _playerCharacter.MovementController.SetDirectionalInput(MovementInput);
    }

    public void EnableInput()
    {
        enabled = true;
    }

    /// <summary>
    /// Resets input before setting enabled to false.
    /// </summary>
    public void DisableInput()
    {
        ResetInput();
        enabled = false;
    }

    public void EnableWaaaghInput()
    {
        this._disableWaaaghInput = false;
    }

    public void DisableWaaaghInput()
    {
        this._disableWaaaghInput = true;
    }

    public void EnableMovementInput()
    {
        this._disableMovementInput = false;
    }

    /// <summary>
    /// Resets before locking so the last directional input is not left applied.
    /// </summary>
    public void DisableMovementInput()
    {
        ResetMovementInput();

        this._disableMovementInput = true;
    }

    public void EnableWeaponActionsInput()
    {
        this._disableWeaponActionsInput = false;
    }

    /// <summary>
    /// Stops firing before locking weapon actions, for the same reason.
    /// </summary>
    public void DisableWeaponActionsInput()
    {
        ResetWeaponInput();

        this._disableWeaponActionsInput = true;
    }

    public void EnableWeaponCyclingInput()
    {
        this._disableWeaponCyclingInput = false;
    }

    /// <summary>
    /// The cycling, quick-swapping and WAAAGH locks only set their flag; nothing is reset.
    /// </summary>
    public void DisableWeaponCyclingInput()
    {
        this._disableWeaponCyclingInput = true;
    }

    public void EnableWeaponQuickSwappingInput()
    {
        this._disableWeaponQuickSwappingInput = false;
    }

    public void DisableWeaponQuickSwappingInput()
    {
        this._disableWeaponQuickSwappingInput = true;
    }

    private void OnDestroy()
    {
        // Mouse mode frees the cursor. The controller is handed back and the static event handlers
        // are removed so they no longer reach this destroyed component.
        if (!IsUsingGamepad)
            Cursor.lockState = CursorLockMode.None;

        ControllerManager.ReleasePlayer(ref RewiredPlayerController);

        ControllerManager.ConnectedController -= ControllerConnected;
        ControllerManager.OnDisconnectedController -= ControllerDisconnected;
    }
}
