/*
 * Completing a section sends CompleteEventName to the PlayMakerFSM on the same object and logs the
 * completion.
 */
using UnityEngine;

public class LevelSection : MonoBehaviour
{
	private bool _completed;

	public string CompleteEventName = "";

	public void Complete()
	{
		GetComponent<PlayMakerFSM>().SendEvent(CompleteEventName);
		Debug.Log("Completing levelsection " + base.name, this);
	}
}
