/*
 * Sends entry and exit through Photon RPCs to all clients, so every client runs the base
 * EntityTrigger handling for the same entities. Only the client where the entity is local sends
 * them, which keeps each event from being sent more than once.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class NetworkedEntityTrigger : EntityTrigger
{
	[HideInInspector]
	public PhotonView PhotonView;

	protected virtual void Awake()
	{
		PhotonView = GetComponent<PhotonView>();
	}

	protected override void EntityEntered(CoreEntity entity)
	{
		if (entity.IsLocal)
		{
			// The EntityEntered override sends this RPC, and the handler calls the base method so
			// it does not send it again.
			PhotonView.RPC(nameof(RPCAddEnteredEntity), RpcTarget.All, entity);
		}
	}

	protected override void EntityLeft(CoreEntity entity, int viewId)
	{
		// No RPC is sent while the trigger object is inactive.
		if (entity.IsLocal && gameObject.activeInHierarchy)
		{
			PhotonView.RPC(nameof(RPCRemoveEnteredEntity), RpcTarget.All, entity, entity.photonView.ViewID);
		}
	}

	[PunRPC]
	protected void RPCAddEnteredEntity(CoreEntity entity)
	{
		base.EntityEntered(entity);
	}

	[PunRPC]
	protected void RPCRemoveEnteredEntity(CoreEntity entity, int viewId)
	{
		base.EntityLeft(entity, viewId);
	}
}
