/*
 * Scrolls a ScrollRect vertically from a Rewired action axis. Each frame the first player whose
 * axis is nonzero drives the scroll.
 */
using System.Diagnostics;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(ScrollRect))]
public class GamepadScrollSupport : MonoBehaviour
{
	private ScrollRect _scrollRect;

	[SerializeField]
	[ActionIdProperty(typeof(RewiredConsts.Action))]
	protected int _scrollAction;

	private void Start()
	{
		_scrollRect = GetComponent<ScrollRect>();
	}

	private void Update()
	{
		foreach (Player player in ReInput.players.AllPlayers)
		{
			float axis = player.GetAxis(_scrollAction);
			if (axis != 0)
			{
				Scroll(axis);
				// Only the first player with input counts, so two players do not add their speeds.
				break;
			}
		}
	}

	private void Scroll(float axis)
	{
		// Position is normalized, so an axis of 1 moves one full scroll range per second.
		_scrollRect.normalizedPosition = new Vector2(_scrollRect.normalizedPosition.x,
			_scrollRect.normalizedPosition.y + axis * Time.deltaTime);
	}
}
