/*
 * Base class for networked components that splits Unity's Awake, Start, Update, FixedUpdate and
 * LateUpdate into hooks for each role. Inside a room the MasterClient hooks run only on the master
 * client, and the Authority hooks only on the PhotonView's owner. Outside a room both always run,
 * and the Client hook runs last on every instance. Pausing is shared through a buffered RPC, and
 * helpers wrap PhotonView RPCs to all players, to the others, to the owner or to chosen players.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(PhotonView))]
public class ZENMERENNetworkBehaviour : MonoBehaviourPun, IPunObservable
{
	public delegate void OnPauseEvent();
	public OnPauseEvent OnPause;
	public OnPauseEvent OnResume;
	protected bool _paused;

	public string FullNetworkedName { 
		get { 
			// Unity's overloaded check makes this return null once the component has been
			// destroyed.
			if(!this)
			{
				return null;
			}

			return "(" + GetType().ToString() + ") " + this.name + " with netid " + photonView.InstantiationId; 
		} 
	}

	public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{

	}

	public bool IsLocal { get; private set; }

	public bool IsSceneObject
	{
		get
		{
			if(!photonView)
			{
				return false;
			}
			return photonView.IsSceneView;
		}
	}


	/// <summary>
	/// Sent buffered, so players who join later also get the latest pause state.
	/// </summary>
	public virtual void Pause()
	{
		RPCBuffered("RPCPause", true);
	}

	public virtual void Resume()
	{
		RPCBuffered("RPCPause", false);
	}

	/// <summary>
	/// Runs on every client, including late joiners that replay the buffer, and fires OnPause or
	/// OnResume to match.
	/// </summary>
	[PunRPC]
	protected void RPCPause(bool paused)
	{
		_paused = paused;

		if(_paused)
		{
			OnPause?.Invoke();
		}
		else
		{
			OnResume?.Invoke();
		}
	}

	public virtual bool Paused { get { return _paused; } }

	protected virtual void Awake()
	{
		// A subclass can return true from DelayAwakeAndStart to skip all role hooks here and in
		// Start.
		if(DelayAwakeAndStart())
			return;

		IsLocal = photonView.IsMine;

		if(PhotonNetwork.InRoom)
		{
			if(PhotonNetwork.IsMasterClient)
			{
				PreStartMasterClient();
			}

			if(photonView.IsMine)
			{
				PreStartAuthority();
			}
		}
		else
		{
			PreStartMasterClient();
			PreStartAuthority();
		}

		PreStartClient();
	}

	protected virtual void Start()
	{
		if(DelayAwakeAndStart())
			return;

		// IsLocal is set again here, so a change of ownership between Awake and Start reaches the
		// update paths that read it.
		IsLocal = photonView.IsMine;

		if (PhotonNetwork.InRoom)
		{
			if(PhotonNetwork.IsMasterClient)
			{
				StartMasterClient();
			}

			
			if(IsLocal)
			{
				StartAuthority();
			}
		}
		else
		{
			StartMasterClient();
			StartAuthority();
		}

		StartClient();
	}

	protected virtual void PreStartMasterClient()
	{

	}

	protected virtual void PreStartAuthority()
	{
	}

	protected virtual void PreStartClient()
	{
	}

	protected virtual void StartMasterClient()
	{
		
	}

	protected virtual void StartAuthority()
	{

	}

	protected virtual void StartClient()
	{
		
	}

	protected virtual void UpdateAuthority()
	{

	}

	protected virtual void UpdateMasterClient()
	{
		
	}

	protected virtual void UpdateClient()
	{
		
	}


	
	protected void Update()
	{
		// A paused instance, or one without a view, runs no hooks, not even the Client ones.
		if(Paused || !photonView)
			return;

		// Of the three update methods, only Update stops every hook while waiting for hot join;
		// FixedUpdate and LateUpdate keep running.
		if(PhotonNetwork.InRoom)
		{
			// if we are waiting for our master client to load up a scene, let him do so and don't update anything
			if(GGWPUNRoomManager.WaitingForHotJoin)
				return;

			if(PhotonNetwork.IsMasterClient)
			{
				UpdateMasterClient();
			}

			if(IsLocal)
			{
				UpdateAuthority();
			}
		}
		else
		{
			UpdateMasterClient();
			UpdateAuthority();
		}

		UpdateClient();
	}

	protected virtual void FixedUpdateAuthority()
	{

	}

	protected virtual void FixedUpdateMasterClient()
	{
		
	}

	protected virtual void FixedUpdateClient()
	{
		
	}

	protected void FixedUpdate()
	{
		if(Paused || !photonView)
			return;


		if(PhotonNetwork.InRoom)
		{
			if(PhotonNetwork.IsMasterClient)
			{
				FixedUpdateMasterClient();
			}

			if(IsLocal)
			{
				FixedUpdateAuthority();
			}
		}
		else
		{
			FixedUpdateMasterClient();
			FixedUpdateAuthority();
		}

		FixedUpdateClient();
	}

	protected virtual void LateUpdateAuthority()
	{

	}

	protected virtual void LateUpdateMasterClient()
	{
		
	}

	protected virtual void LateUpdateClient()
	{
		
	}


	protected void LateUpdate()
	{
		if(Paused || !photonView)
			return;


		if(PhotonNetwork.InRoom)
		{
			if(PhotonNetwork.IsMasterClient)
			{
				LateUpdateMasterClient();
			}

			if(IsLocal)
			{
				LateUpdateAuthority();
			}
		}
		else
		{
			LateUpdateMasterClient();
			LateUpdateAuthority();
		}

		LateUpdateClient();
	}


	protected virtual bool DelayAwakeAndStart()
	{
		return false;
	}

	public void RPC(System.Action methodName)
	{
		// Sends to all players under the delegate's method name, with no parameters.
		RPC(methodName.Method.Name);
	}

	public void RPC(string methodName, params object[] parameters)
	{
		if(photonView)
		{
			photonView.RPC(methodName, RpcTarget.All, parameters);
		}
		else
		{
			Debug.LogError("Photonview was null when trying to send RPC: " + methodName);
		}
	}

	public void RPCOther(string methodName, params object[] parameters)
	{
		if(photonView)
		{
			photonView.RPC(methodName, RpcTarget.Others, parameters);
		}
		else
		{
			Debug.LogError("Photonview was null when trying to send RPC: " + methodName);
		}
	}

	public void Command(string methodName, params object[] parameters)
	{
		// A view without an owner sends the command to the master client instead.
		if(photonView.Owner != null)
		{
			photonView.RPC(methodName, photonView.Owner, parameters);
		}
		else
		{
			photonView.RPC(methodName, PhotonNetwork.MasterClient, parameters);
		}
	}

	public void TargetRPC(string methodName, ZENMERENPlayer targetPlayer, params object[] parameters)
	{
		TargetRPC(methodName, targetPlayer.photonView.Owner, parameters);
	}

	public void TargetRPC(string methodName, Player targetPlayer, params object[] parameters)
	{
		photonView.RPC(methodName, targetPlayer, parameters);
	}

	
	public void MultitargetRPC(string methodName, List<ZENMERENPlayer> targetPlayers, params object[] parameters)
	{
		// A single target goes through the ordinary targeted RPC; more targets are sent as one raw
		// RPC event addressed by actor numbers.
		if(targetPlayers.Count == 1)
		{
			TargetRPC(methodName, targetPlayers[0], parameters);
		}
		else
		{
			int[] targetActorNumbers = new int[targetPlayers.Count];
			for (int i = 0; i < targetPlayers.Count; i++)
			{
				targetActorNumbers[i] = targetPlayers[i].photonView.Owner.ActorNumber;
			}
			MultitargetRPC(methodName, targetActorNumbers, parameters);
		}
	}

	public void MultitargetRPC(string methodName, List<Player> targetPlayers, params object[] parameters)
	{
		if(targetPlayers.Count == 1)
		{
			TargetRPC(methodName, targetPlayers[0], parameters);
		}
		else
		{
			int[] targetActorNumbers = new int[targetPlayers.Count];
			for (int i = 0; i < targetPlayers.Count; i++)
			{
				targetActorNumbers[i] = targetPlayers[i].ActorNumber;
			}

			MultitargetRPC(methodName, targetActorNumbers, parameters);
		}
	}

	private void MultitargetRPC(string methodName, int[] targetActors, params object[] parameters)
	{
		ExitGames.Client.Photon.Hashtable rpcEvent = new ExitGames.Client.Photon.Hashtable();
		// The event table uses numeric keys: 0 for the view id, 1 for the prefix when positive, 2
		// for the send timestamp, 5 for the registered shortcut index or else 3 for the method
		// name, and 4 for the parameters when there are any.
		rpcEvent[(byte) 0] = (photonView.ViewID); // LIMITS PHOTONVIEWS&PLAYERS
		if (photonView.Prefix > 0)
		{
			rpcEvent[(byte) 1] = (short) photonView.Prefix;
		}
		rpcEvent[(byte) 2] = PhotonNetwork.ServerTimestamp;

		int rpcIndex = 0;
		if (PhotonNetwork.rpcShortcuts.TryGetValue(methodName, out rpcIndex))
		{
			rpcEvent[(byte) 5] = (byte) rpcIndex; 
		}
		else
		{
			rpcEvent[(byte)3] = methodName; 
		}

		if (parameters != null && parameters.Length > 0)
		{
			rpcEvent[(byte)4] = (object[]) parameters;
		}

		// Sent reliably, so each targeted actor receives it.
		ExitGames.Client.Photon.SendOptions sendOptions = new ExitGames.Client.Photon.SendOptions() { Reliability = true, Encrypt = false };

		RaiseEventOptions options = new RaiseEventOptions() { TargetActors = targetActors };

		PhotonNetwork.RaiseEvent(PunEvent.RPC, rpcEvent, options, sendOptions);
	}
	
	public void RPCBuffered(string methodName, params object[] parameters)
	{

		if(photonView)
		{
			// Earlier buffered calls of this method for this view are cleared first, so repeated
			// Pause and Resume calls leave late joiners only the newest one.
			PhotonNetwork.OpCleanRpcBuffer(photonView, methodName);
			photonView.RPC(methodName, RpcTarget.AllBuffered, parameters);
		}
		else
		{
			Debug.LogError("Photonview was null when trying to send RPC: " + methodName);
		}
	}

	public void ClearBufferedRPC(string methodName)
	{
		// Also checks this, so a call on a destroyed component logs an error instead of touching
		// its view.
		if(this && photonView)
		{
			PhotonNetwork.OpCleanRpcBuffer(photonView, methodName);
		}
		else
		{
			Debug.LogError("Photonview was null when trying to remove buffered RPC: " + methodName);
		}
	}
}
