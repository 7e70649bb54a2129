#region Using Statements

using HutongGames.PlayMaker.Pun2;

using Photon.Pun;
using Photon.Realtime;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
#pragma warning disable CS1591 // Disables warning for not writing comments

#endregion

/// <summary>
/// This component can easily sync the FSM of a player character on all connected clients
/// </summary>
[RequireComponent(typeof(PlayMakerPhotonGameObjectProxy))]
public class SyncFSM : ZENMERENNetworkBehaviour
{
	#region Fields

	/// <summary>
	/// Syncing the current state will update the active state name on clients who are not necessarily running the fsm
	/// </summary>
	[Tooltip("Syncing the current state will update the active state name on clients who are not necessarily running the fsm")]
	public bool SyncCurrentState = true;

	/// <summary>
	/// Disables the fsm on clients who are not the master client
	/// </summary>
	[Tooltip("Disables the fsm on clients who are not the master client")]
	public bool DisableFsmOnNonMasterClient = true;

	/// <summary>
	/// The fsm we want to sync
	/// </summary>
	[Tooltip("The fsm we want to sync")]
	public PlayMakerFSM Fsm;

	private string _currentStateName = "";
	protected bool _stale;
	protected const float STALE_TIME = 0.5f;

	protected Queue<string> _qNextStates = new Queue<string>();

	#endregion Fields

	#region Methods

	/// <summary>
	/// Falls back to a PlayMakerFSM on the same object and disables itself if none is found.
	/// </summary>
	protected override void StartClient()
	{
		if (Fsm == null)
		{
			Fsm = GetComponent<PlayMakerFSM>();
		}

		if (Fsm == null)
		{
			Debug.LogWarning("Unable to find FSM to sync, make sure to fill in 'Fsm' of SyncFSM on " + gameObject.name);
			enabled = false;
			return;
		}

		if (DisableFsmOnNonMasterClient)
		{
			// Only the master client runs the FSM, and the others just mirror its state.
			Fsm.enabled = PhotonNetwork.IsMasterClient;
		}

		GGWPUNRoomManager.OnMasterClientChanged += CheckMasterClient;
	}

	protected override void UpdateMasterClient()
	{
		if (SyncCurrentState && _currentStateName != Fsm.ActiveStateName)
		{
			_currentStateName = Fsm.ActiveStateName;
			// The second argument is read after assignment, so both state names are equal.
			RPCOther("RPCFsmStateChanged", Fsm.ActiveStateName, _currentStateName);
		}
	}

	[PunRPC]
	protected void RPCFsmStateChanged(string newStateName, string prevStateName)
	{
		// Changes are spaced out by at least STALE_TIME, and ones arriving meanwhile are queued in
		// order.
		if (!_stale)
		{
			ChangeFSMState(newStateName);
			StartCoroutine(WaitUntilNotStale());
		}
		else
		{
			_qNextStates.Enqueue(newStateName);
		}
	}

	protected void ChangeFSMState(string newStateName)
	{
		_currentStateName = newStateName;

		// When non-master FSMs are disabled, only the name is stored. It is applied if this client
		// becomes master.
		if (!DisableFsmOnNonMasterClient)
		{
			Fsm.SetState(_currentStateName);
		}

		_stale = true;
	}

	protected IEnumerator WaitUntilNotStale()
	{
		do
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(STALE_TIME);

			// Drains one queued state per STALE_TIME interval until the queue is empty.
			if (_qNextStates.Count > 0)
			{
				string _nextState = _qNextStates.Dequeue();
				ChangeFSMState(_nextState);
			}
		} while (_qNextStates.Count > 0);

		_stale = false;
	}

	protected void CheckMasterClient(Player player)
	{
		if (DisableFsmOnNonMasterClient)
		{
			Fsm.enabled = PhotonNetwork.IsMasterClient;
		}

		if (SyncCurrentState)
		{
			if (PhotonNetwork.IsMasterClient)
			{
				// A new master resumes from the last state it mirrored.
				Fsm.SetState(_currentStateName);
			}
		}
	}

	protected void OnDestroy()
	{
		GGWPUNRoomManager.OnMasterClientChanged -= CheckMasterClient;
	}
	#endregion Methods
}
