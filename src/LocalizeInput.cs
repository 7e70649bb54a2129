/*
 * After Localize produces a translation, replaces each action name written between angle brackets
 * with that action's current binding. The player comes from GetPlayer and the controller from the
 * player's last active device. Each piece is then looked up in Rewired's controller maps. Keyboard
 * bindings become key names, and joystick bindings become TextMeshPro sprite tags named after the
 * bound element.
 */
using System.Collections.Generic;
using I2.Loc;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class LocalizeInput : PlayerLoadoutComponent
{
	protected Localize loc;
	protected Player _rewiredPlayer;

	protected string _platformIdentifier = string.Empty;

	void Awake()
	{
		loc = GetComponent<Localize>();
		loc.LocalizeEvent.AddListener(OnLocalize);

		_platformIdentifier = "Xbox";

		// Forces an initial localization pass so the replacement runs on the first text shown.
		loc.OnLocalize(true);
	}

	protected void OnLocalize()
	{
		if (!string.IsNullOrEmpty(Localize.MainTranslation))
		{
			// MainTranslation is a static string, replaced in place here by ref.
			ReplaceWithInput(ref Localize.MainTranslation);
		}
	}

	protected void ReplaceWithInput(ref string translation)
	{
		// Both brackets are removed: "Press <Jump> now" splits into "Press ", "Jump" and " now".
		// Every piece goes through TryReplace, and pieces that match no action stay as they are.
		string[] split = translation.Split('<', '>');
		_rewiredPlayer = GetPlayer();

		// With no active controller, the first joystick is used, or the keyboard if there is none.
		// A mouse is treated as the keyboard.
		Controller controller = _rewiredPlayer.controllers.GetLastActiveController();
		if (controller == null)
		{
			if (_rewiredPlayer.controllers.joystickCount > 0)
			{
				controller = _rewiredPlayer.controllers.Joysticks[0];
			}
			else
			{
				controller = _rewiredPlayer.controllers.Keyboard;
			}
		}
		else if (controller.type == ControllerType.Mouse)
		{
			controller = _rewiredPlayer.controllers.Keyboard;
		}

		translation = "";
		for (int i = 0; i < split.Length; i++)
		{
			TryReplace(controller, ref split[i]);
			translation += split[i];
		}
	}

	protected void TryReplace(Controller controller, ref string toReplace)
	{
		if (string.IsNullOrEmpty(toReplace))
		{
			return;
		}

		int lastCharIndex = toReplace.Length - 1;
		string axisAppendix = string.Empty;
		// A trailing + or - picks the positive or negative axis binding and is removed before
		// lookup. For example, "MoveX+" looks up "MoveX".
		if (toReplace[lastCharIndex] == '+' || toReplace[lastCharIndex] == '-')
		{
			axisAppendix += toReplace[lastCharIndex];
			toReplace = toReplace.Remove(lastCharIndex);
		}

		List<ActionElementMap> actions = new List<ActionElementMap>();

		if (_rewiredPlayer == null)
		{
			Debug.LogWarning("Rewired player was null when trying to replace input text");
			return;
		}
		if (_rewiredPlayer.controllers == null)
		{
			Debug.LogWarning("Controllers were null on rewired player when trying to replace input text");
			return;
		}
		if (_rewiredPlayer.controllers.maps == null)
		{
			Debug.LogWarning("ControllerMaps were null on rewired player when trying to replace input text");
		}
		_rewiredPlayer.controllers.maps.GetElementMapsWithAction(controller, toReplace, true, actions);

		// An empty result means the piece was plain text, so it is left unchanged.
		if (actions == null || actions.Count == 0)
			return;
		switch (controller.type)
		{
			case ControllerType.Keyboard:
				// Without a suffix, the first map's key is used. With one, the map of matching
				// pole is used. If none matches, the piece becomes null and the concatenation adds
				// nothing for it.
				toReplace = actions[0].keyboardKeyCode.ToString();
				if (axisAppendix == "+")
				{
					toReplace = actions.Find(element => element.axisContribution == Pole.Positive)?.keyboardKeyCode.ToString();
				}
				else if (axisAppendix == "-")
				{
					toReplace = actions.Find(element => element.axisContribution == Pole.Negative)?.keyboardKeyCode.ToString();
				}
				break;
			case ControllerType.Joystick:
				// A button binding is preferred over an axis. Element identifier X with suffix "+"
				// becomes <sprite name="X+">. Controller types other than keyboard and joystick
				// leave the piece unchanged.
				ActionElementMap element1 = actions.Find(element => element != null && element.elementType == ControllerElementType.Button);
				if (element1 == null)
				{
					element1 = actions[0];
				}

				if (element1 == null)
				{
					Debug.LogWarning("Action element was null");
					return;
				}

				string textMeshProElement = element1.elementIdentifierName;
				toReplace = $"<sprite name=\"{textMeshProElement}{axisAppendix}\">";
				break;
		}
	}

	/// <summary>
	/// If Owner is unset, it is assigned to the first local player and that player's Rewired player
	/// is used. If there is still no owner, the player holding the last active controller is used,
	/// and the system player is the fallback.
	/// </summary>
	protected Player GetPlayer()
	{
		if (!Owner)
		{
			Owner = GameManager.FirstLocalPlayer;
		}

		Player target = ReInput.players.SystemPlayer;
		if (Owner)
		{
			target = Owner.InputComponent.RewiredPlayerController;
		}
		else
		{
			Controller controller = ReInput.controllers.GetLastActiveController();
			foreach (var player in ReInput.players.Players)
			{
				if (player.controllers.ContainsController(controller))
				{
					target = player;
					break;
				}
			}
		}
		return target;
	}

	/// <summary>
	/// Nothing is stored here. The player is resolved anew on each localization.
	/// </summary>
	protected override void LinkPlayer(ZENMERENPlayer player)
	{
	}
}
