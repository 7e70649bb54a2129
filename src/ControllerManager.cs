using System;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary> Global manager for ZENMEREN controller inputs </summary>
public class ControllerManager : MonoBehaviour
{
	#region Events

	/// <summary> Delegate for when a global input event occurs </summary>
	public delegate void OnGlobalInputEvent(Player player);

	/// <summary> Called when a player pauses </summary>
	public static OnGlobalInputEvent OnPause;

	/// <summary> Delegate for when a controller disconnects </summary>
	public delegate void DisconectedController();

	/// <summary> Called when a controller disconnects and this object is instantiated </summary>
	public static DisconectedController OnDisconnectedController;

	/// <summary> Delegate for when a controller connects </summary>
	public delegate void ConectedController();

	/// <summary> Called when a controller connects and this object is instantiated </summary>
	public static ConectedController ConnectedController;

	#endregion
	
	/// <summary> This controller manager's instance </summary>
	public static ControllerManager Instance
	{
		// The lazy getter can attach the component to the InputManager object when no
		// ControllerManager exists yet, and it returns null if neither is found.
		get
		{
			if (!_instance)
			{
				_instance = FindObjectOfType<ControllerManager>();
				if (!_instance)
				{
					// If this object hasn't been spawned, we can't get it with find, so try to find a
					// manager and if that exists as a child and make sure we add this script to a
					// persistent object.
					InputManager inputManager = FindObjectOfType<InputManager>();
					if (inputManager)
					{
						_instance = inputManager.gameObject.AddComponent<ControllerManager>();
					}
				}
			}

			return _instance;
		}
		protected set => _instance = value;
	}
	protected static ControllerManager _instance;

	/// <summary> True if UI input was consumed this frame, false if not </summary>
	public static bool ConsumedUIInputThisFrame;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		// Rewired events are hooked in Start rather than Awake, after Instance has been set.
		if (Instance)
		{
			ReInput.ControllerDisconnectedEvent += ControllerDisconnected;
			ReInput.ControllerConnectedEvent += ControllerConnected;
		}
	}

	private void Update()
	{
		// Reset every frame, so the flag only reports input consumed during the current frame.
		ConsumedUIInputThisFrame = false;
		bool hasPlayerCharacterDisconnected = false;

		foreach (CoreEntity playerCharacter in LevelManager.PlayerCharacters)
		{
			// The loop stops at the first disconnected owner, so the flag is true when any player
			// character's owner is disconnected.
			hasPlayerCharacterDisconnected = playerCharacter.Owner.InputComponent.IsDisconnected;
			if (hasPlayerCharacterDisconnected) { break; }
		}

		// If back button is pressed, handle going back on the UI system
		foreach (Player rePlayer in ReInput.players.Players)
		{
			if (rePlayer.GetButtonDown(RewiredConsts.Action.Back))
			{
				UIWindow window = UIWindow.GetTopLevelWindow();

				// Don't allow player to close window if they are in the process of loading into level
				if (rePlayer.isPlaying == false || LevelManager.Paused)
				{
					if (!GGWPUNLevelLoadManager.LoadingLevel && !Cutscenes.IsPlaying && window)
					{
						// Special case for dropdown elements: first try to close dropdown if open
						TMP_Dropdown[] dropdowns = window.GetComponentsInChildren<TMP_Dropdown>();
						if (dropdowns != null)
						{
							foreach (TMP_Dropdown dropdown in dropdowns)
							{
								// An open dropdown takes the back press first: selecting the
								// dropdown closes it and the window itself stays open.
								if (dropdown.IsExpanded)
								{
									dropdown.Select();
									ConsumedUIInputThisFrame = true;
									return;
								}
							}
						}

						// Special case for input field, since selectables in 'Card'
						// types cannot escape input field
						// without entering character for some reason?
						GameObject currentSelectedElement
							= EventSystem.current?.currentSelectedGameObject;
						if (currentSelectedElement
							    && currentSelectedElement.GetComponent<InputFieldCancelHandler>())
						{
							// Cancel on an input field stops the window from closing, but unlike
							// the other branches it does not mark the input as consumed.
							currentSelectedElement.GetComponent<InputFieldCancelHandler>().OnCancel(null);
							return;
						}

						window.Back();
						ConsumedUIInputThisFrame = true;
						return;
					}
				}
			}

			// The pause press is ignored while any connection is still preparing a cutscene.
			if (rePlayer.GetButtonDown(RewiredConsts.Action.Pause) && !GGWPUNLevelLoadManager.LoadingLevel
				&& !Cutscenes.IsPlaying
				&& GGWPUNCustomPlayerProperties.AllConnectionsProperty(CustomPlayerProperty.PREPARING_CUTSCENE, false))
			{
				UIWindow window = UIWindow.GetTopLevelWindow();

				//Try closing the window we're currently on
				if (window)
				{
					if (window.name.Contains(GlobalReferences.PauseWindowName))
					{
						window.Back();
					}
					else
					{
						// If we we have disconnected, attempt to close pause window if one is open already.
						if (hasPlayerCharacterDisconnected)
						{
							UIWindow pauseWindow = null;
							pauseWindow = UIWindow.WindowOnStack(GlobalReferences.DefaultPauseWindowPrefab.WindowStackPriority);

							// Close current pause window if we have one opened already, otherwise pause
							if (pauseWindow != null && pauseWindow.name.Contains(GlobalReferences.PauseWindowName))
							{
								pauseWindow.Back();
							}
							else
							{
								OnPause?.Invoke(rePlayer);
							}
						}
					}
				}
				else
				{
					OnPause?.Invoke(rePlayer);
				}

				ConsumedUIInputThisFrame = true;
				// Returning here ends the loop, so only the first player's pause press counts in a
				// frame.
				return;
			}
		}
	}

	private void OnDestroy()
	{
		ReInput.ControllerDisconnectedEvent -= ControllerDisconnected;
		ReInput.ControllerConnectedEvent -= ControllerConnected;
	}

	private void ControllerConnected(ControllerStatusChangedEventArgs args)
	{
		ConnectedController?.Invoke();
	}

	private void ControllerDisconnected(ControllerStatusChangedEventArgs args)
	{
		OnDisconnectedController?.Invoke();
	}

	/// <summary> Tries to find an available rePlayer. Can return null </summary>
	/// <param name="rePlayer"> A reference to the player you are TRYING to get. Can be null. Pass by reference, you need to pass the var you are trying to assign </param>
	/// <returns> True if succesfully found an available player and controller, False if not </returns>
	public static bool ClaimFirstAvailablePlayer(ref Player rePlayer)
	{
		//Check if the input player is valid
		rePlayer ??= FindFirstAvailablePlayer();

		//We didn't find a player to use
		if (rePlayer == null)
		{
			return false;
		}

		//We found the player so it it's mark as playing
		rePlayer.isPlaying = true;

		//If the player we found already has a controller, we're done
		if (PlayerHasControllerAssigned(rePlayer))
		{
			return true;
		}

		//If the player doesn't have a controller, let's find one for it
		Controller controller = FindFirstAvailableController();

		if (controller == null)
		{
			return false;
		}

		rePlayer.controllers.AddController(controller, true);

		return true;
	}

	/// <summary> Releases a claimed player, and then removes it from the input reference player </summary>
	public static void ReleasePlayer(ref Player rePlayer)
	{
		if (rePlayer == null)
		{
			return;
		}

		rePlayer.isPlaying = false;
		rePlayer = null;
	}

	#region Controller Checks

	/// <summary> Searches for an available controller </summary>
	public static Controller FindFirstAvailableController()
	{
		//First let's check if we even have a spare controller. If we do, use that first. The GetLastActiveController will return the keyboard controller if we are using keyboard and mouse
		Controller spareController = ReInput.controllers.GetLastActiveController();

		//If we have a spare controller, return that because we can probably asume this player wants to play
		if (spareController != null && !ReInput.controllers.IsControllerAssigned(spareController.type, spareController))
		{
			//If we have a spare controller and it's a mouse, return the keyboard instead so the mouse isn't used as a separate controller
			if (spareController.type == ControllerType.Mouse)
			{
				// A free mouse maps to the keyboard so mouse and keyboard make up one input.
				if (!ReInput.controllers.IsControllerAssigned(ControllerType.Keyboard, 0))
				{
					return ReInput.controllers.Keyboard;
				}
			}
			//Otherwise we just return the last active controller
			else
			{
				return spareController;
			}
		}

		//If we don't have a spare controller, search through the available controllers. Prioritize the keyboard first
		if (!ReInput.controllers.IsControllerAssigned(ControllerType.Keyboard, 0))
		{
			//Returns the keyboard (Mouse is fine to Keyboard) either if the Mouse and keyboard are on the same device or if Keyboard & Mouse are the default navigation,
			//and thus can be concidered as the same input for the player when using the ui
			return ReInput.controllers.GetController(ControllerType.Keyboard, 0);
		}

		//Then if we don't have a joystick available, search for an unused joystick
		else
		{
			//Goes through the available joysticks, and returns the first unused one
			foreach (Joystick joystick in ReInput.controllers.GetControllers(ControllerType.Joystick))
			{
				if (!ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, joystick))
				{
					return joystick;
				}
			}
		}

		//If this happens, no controllers were available
		return null;
	}

	#endregion

	/// <summary> Tries to find the first player that isn't claimed and has a controller </summary>
	private static Player FindFirstAvailablePlayer()
	{
		//First search for an unused player that already has the latest active controller, since a lot of consoles auto assign controllers, we don't want to block the player from that
		Player emptyPlayer = null;

		//Get the latest active controller, if it's a keyboard we want to ignore that and go to the keyboard controller
		Controller controller = ReInput.controllers.GetLastActiveController();

		// Keyboards are skipped here and handled by the generic search below.
		if (controller != null && controller.type != ControllerType.Keyboard)
		{
			foreach (Player player in ReInput.players.Players)
			{
				//We got an unused player that has the latest controller, return that
				if (!player.isPlaying && player.controllers.ContainsController(controller))
				{
					return player;
				}
			}
		}

		//If we got here we didn't get back a player with the right controller, or we have keyboard, so get the first available player
		foreach (Player player in ReInput.players.Players)
		{
			//Find a player that isn't playing
			if (!player.isPlaying)
			{
				//If the player has a controller, we found an unused player that we can proceed with
				if (PlayerHasControllerAssigned(player))
				{
					return player;
				}

				//Remember the first free player without a controller as a fallback, but keep looking for one with a controller
				emptyPlayer ??= player;
			}
		}

		//This returns either a player or null
		return emptyPlayer;
	}

	/// <summary> Checks if a player has a controller assigned </summary>
	private static bool PlayerHasControllerAssigned(Player rePlayer)
	{
		if (rePlayer == null)
		{
			return false;
		}

		//Check the player if it has a keyboard or joystick assigned to it, if it does, it has a controller
		if (rePlayer.controllers.hasKeyboard || rePlayer.controllers.joystickCount > 0)
		{
			return true;
		}

		return false;
	}

	/// <summary> Tries to find and assign a player to a controller. We use this to assign a new player to an old controller if that controller/player gets disassociated out of some reason </summary>
	private static void TryCreateAndAssignPlayerToController(Controller controller, bool ignoreCheck = false)
	{
		//We don't want to do anything at the moment if the tested controller is still owned by a player
		//Up for debate if we should search for an empty player and then assign it
		if (ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, controller) && !ignoreCheck)
		{
			Debug.LogWarning("Controller is already assigned to a player, we're removing this controller from that player and adding an unused one if it exists");

			Player occupyingPlayer = null;

			foreach (Player foundPlayer in ReInput.players.GetPlayers())
			{
				if (foundPlayer.controllers.ContainsController(controller))
				{
					occupyingPlayer = foundPlayer;
					break;
				}
			}

			//Give the occupying player another controller
			if (occupyingPlayer != null)
			{
				//Try to find another controller to associate with the player
				foreach (Controller c in ReInput.controllers.GetControllers(ControllerType.Joystick))
				{
					if (!ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, c))
					{
						occupyingPlayer.controllers.AddController(c, true);

						Debug.Log("Found another controller to link to the player losing his controller");
						break;
					}
				}
			}
		}
	}

	/// <summary> Cycles the claimed player for the input player to the next available player </summary>
	/// <param name="player"> Player to advance to next controller, pass by reference. </param>
	public static bool ClaimNextAvailablePlayer(ref Player player)
	{
		int ifCurrentPlayerIndex = 0;

		if (player != null)
		{
			// Reproducable and cycling Index of currently found controller in rewired player list.
			ifCurrentPlayerIndex = ReInput.players.Players.IndexOf(player) + 1;
		}

		// Look for next player and if not found loop back and look from index 0.
		for (int i = 0; i < ReInput.players.playerCount; i++)
		{
			// Wraps around, for example with 4 players and a start of 3 the indices checked are 3,
			// 0, 1, 2; when the current player is in the list it is checked last and can be picked
			// again.
			Player rePlayer = ReInput.players.Players[(ifCurrentPlayerIndex + i) % (ReInput.players.playerCount)];

			// Controller free and assigned.
			if (!rePlayer.isPlaying && PlayerHasControllerAssigned(rePlayer))
			{
				if (player != null)
				{
					// The old player is freed only after a replacement is found, so a failed cycle
					// leaves the current claim as it is.
					player.isPlaying = false;
				}
				rePlayer.isPlaying = true;

				player = rePlayer;

				return true;
			}
		}

		// No controller free or assigned. 
		return false;
	}
}
