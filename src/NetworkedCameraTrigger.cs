using UnityEngine;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Every client receives enter and leave RPCs from every player, so each client keeps the same
/// viewer list and runs the base camera logic together.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class NetworkedCameraTrigger : CameraTrigger
{
	[HideInInspector]
	public PhotonView PhotonView;

	// Use this for initialization
	protected virtual void Awake()
	{
		PhotonView = GetComponent<PhotonView>();
	}
	protected override void TriggerEntered()
	{
		// The local player is sent as the argument so each client can track who is inside the
		// area, not just how many.
		PhotonView.RPC("RPCTriggerEntered", RpcTarget.All, PhotonNetwork.LocalPlayer);
	}

	protected override void TriggerLeft()
	{
		PhotonView.RPC("RPCTriggerLeft", RpcTarget.All, PhotonNetwork.LocalPlayer);
	}

	[PunRPC]
	protected void RPCTriggerEntered(Player player)
	{
		// Check to see if we are the first person to enter the area
		if (_viewers.Count <= 0)
		{
			// Do the logic for the first person
			base.TriggerEntered();
		}

		// Added after the count check, so only the first entering player runs the base enter
		// logic.
		_viewers.Add(player);
	}

	[PunRPC]
	protected void RPCTriggerLeft(Player player)
	{
		// Removed before the count check, so the base leave logic runs only when the last viewer
		// leaves.
		_viewers.Remove(player);

		// Check to see if there are any viewers left
		if (_viewers.Count <= 0)
		{
			// Do the logic to return
			base.TriggerLeft();
		}
	}

	protected List<Player> _viewers = new List<Player>();
}
