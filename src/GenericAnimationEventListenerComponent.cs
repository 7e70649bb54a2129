/*
 * Forwards animation events to subscribers of OnAnimationEvent; the overload without an argument
 * passes an empty id.
 */
#region Using Statements


using UnityEngine;

#endregion

[RequireComponent(typeof(Animator))]
public class GenericAnimationEventListenerComponent : MonoBehaviour
{
	public delegate void OnAnimationEventEvent(string id);
	public OnAnimationEventEvent OnAnimationEvent;

	public void Event(string id)
	{
		OnAnimationEvent?.Invoke(id);
	}

	public void Event()
	{
		OnAnimationEvent?.Invoke("");
	}
}
