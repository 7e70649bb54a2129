/*
 * Mirrors the owner's base-layer Animator state on remote copies. The owner writes the state hash,
 * the seconds into the state and the state length, and receivers read them back in that order.
 * With hard sync on, remote animators are frozen at speed 0. Each physics step then interpolates
 * towards the received time and sets the animator there with Play.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorNetworkSync : ZENMERENNetworkBehaviour
{
	protected Animator _animator;

	[SerializeField]
	protected bool _predictFutureState;

	[SerializeField]
	protected bool _hardSyncAnimationTime = true;

	protected int _animationHash;
	protected float _animationLength;

	/// <summary>
	/// After the first packet _lastPacketTime is still -1, so interpolation begins only with the
	/// second packet.
	/// </summary>
	protected double _lastPacketTime = -1;
	protected double _currentPacketTime = -1;
	protected float _animationTimeAtLastPacket;
	protected float _targetAnimationTime;

	protected float _timeSinceLastPacket;

	protected override void PreStartClient()
	{
		base.PreStartClient();

		_animator = GetComponent<Animator>();

		if (!_animator)
		{
			Debug.LogError("No animator on " + gameObject.name);
			return;
		}

		if(!photonView.IsMine && _hardSyncAnimationTime)
		{
			_animator.speed = 0;
		}
	}

	protected override void FixedUpdateClient()
	{
		base.FixedUpdateClient();

		if(!photonView.IsMine && _hardSyncAnimationTime)
		{
			if(_lastPacketTime > 0)
			{
				_timeSinceLastPacket += Time.fixedDeltaTime;
				// With packets sent at 1.0 s and 1.1 s and 0.05 s elapsed, t is 0.5; Mathf.Lerp
				// clamps t at 1 when the next packet is late.
				float currentTime = Mathf.Lerp(_animationTimeAtLastPacket, _targetAnimationTime, (float)(_timeSinceLastPacket / (_currentPacketTime - _lastPacketTime)));

				GoToState(_animationHash, currentTime / _animationLength);
			}
		}
	}

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);

		if(stream.IsWriting)
		{
			var stateInfo = _animator.GetCurrentAnimatorStateInfo(0);

			stream.SendNext(stateInfo.shortNameHash);
			stream.SendNext(stateInfo.normalizedTime * stateInfo.length);
			stream.SendNext(stateInfo.length);
		}
		else
		{
			_animationHash = (int)stream.ReceiveNext();
			float animationProgress = (float)stream.ReceiveNext();
			_animationLength = (float)stream.ReceiveNext();

			if(_predictFutureState)
			{
				// Server timestamps are in milliseconds, so 80 ms in transit adds 0.08 s.
				animationProgress += (PhotonNetwork.ServerTimestamp - info.SentServerTimestamp) * 0.001f;
			}

			// Starting from the time currently shown keeps the new segment from jumping.
			_animationTimeAtLastPacket = _lastPacketTime > 0 ? Mathf.Lerp(_animationTimeAtLastPacket,
					_targetAnimationTime,
					(float)(_timeSinceLastPacket / (_currentPacketTime - _lastPacketTime))) : 0f;

			_targetAnimationTime = animationProgress;

			_timeSinceLastPacket = 0;

			_lastPacketTime = _currentPacketTime;
			_currentPacketTime = info.SentServerTime;

			var stateInfo = _animator.GetCurrentAnimatorStateInfo(0);

			// A change of state is applied at once rather than interpolated, and the segment
			// restarts at the received time.
			if(_animationHash != stateInfo.shortNameHash)
			{
				GoToState(_animationHash, animationProgress / _animationLength);
				_animationTimeAtLastPacket = animationProgress;
			}
		}
	}

	protected void GoToState(int currentStateHash, float normalizedTime) 
	{
		_animator.Play(currentStateHash, 0, normalizedTime);
	}
}
