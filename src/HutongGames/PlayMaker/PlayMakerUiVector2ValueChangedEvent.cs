/*
 * Forwards a ScrollRect's value changes to the FSM as a UiVector2ValueChanged event, storing the
 * new position in the event data first. Initialize adds the listener once and falls back to a
 * ScrollRect on the same object.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

namespace HutongGames.PlayMaker
{

[AddComponentMenu("PlayMaker/UI/UI Vector2 Value Changed Event")]
public class PlayMakerUiVector2ValueChangedEvent : PlayMakerUiEventBase
{
	public ScrollRect scrollRect;

	protected override void Initialize()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;
		if (scrollRect == null)
		{
			scrollRect = GetComponent<ScrollRect>();
		}
		if (scrollRect != null)
		{
			scrollRect.onValueChanged.AddListener(OnValueChanged);
		}
	}

	protected void OnDisable()
	{
		// Clearing the flag lets the next Initialize call add the listener again.
		initialized = false;
		if (scrollRect != null)
		{
			scrollRect.onValueChanged.RemoveListener(OnValueChanged);
		}
	}

	private void OnValueChanged(Vector2 value)
	{
		base.Fsm.EventData.Vector2Data = value;
		SendEvent(FsmEvent.UiVector2ValueChanged);
	}
}
}
