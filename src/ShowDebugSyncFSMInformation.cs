/*
 * Shows an on-screen debug readout of the active state of the FSM held by this object's SyncFSM
 * and of every FSM variable flagged for network sync. Start collects the flagged variables once,
 * so OnGUI lists only the variables present at start, each with its name and raw value.
 */
#region Using Statements

using System.Collections.Generic;
using UnityEngine;
#pragma warning disable CS1591 // Disables warning for not writing comments

#endregion

public class ShowDebugSyncFSMInformation : MonoBehaviour
{
	private List<HutongGames.PlayMaker.NamedVariable> _networkVariables;

	private PlayMakerFSM _fsm;

	private void Start()
	{
		_fsm = GetComponent<SyncFSM>()?.Fsm;
		_networkVariables = new List<HutongGames.PlayMaker.NamedVariable>(_fsm.FsmVariables.GetAllNamedVariables().Length);

		//Retrieve all networking variables
		var allNamedVariables = _fsm.FsmVariables.GetAllNamedVariables();
		foreach (var namedVariable in allNamedVariables)
		{
			if (namedVariable.NetworkSync)
			{
				_networkVariables.Add(namedVariable);
			}
		}
	}

	private void OnGUI()
	{
		GUILayout.Label("Synced FSM state: " + _fsm.ActiveStateName);

		foreach (var networkVariable in _networkVariables)
		{
			GUILayout.Label(networkVariable.Name + ": " + networkVariable.RawValue);
		}
	}
}
