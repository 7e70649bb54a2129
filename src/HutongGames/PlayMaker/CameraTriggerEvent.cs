/*
 * Turns the enter and leave notifications of a CameraTrigger on the target object into FSM events
 * while the state is active. On entry it resolves and caches the component. It can fire one event
 * right away from the trigger's current overlap state. It then subscribes handlers only for the
 * events that are set, and exit removes both handlers.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class CameraTriggerEvent : FsmStateAction
	{
		[CheckForComponent(typeof(CameraTrigger))]
		[Tooltip("The GameObject to detect camera on.")]
		public FsmOwnerDefault TargetObject;

		[Tooltip("Event to send if the trigger event is detected.")]
		public FsmEvent TriggerEnteredEvent;
		[Tooltip("Event to send if the trigger event is detected.")]
		public FsmEvent TriggerExitEvent;

		[Tooltip("Check if the state is already active when the action starts")]
		public FsmBool CheckOnEnter;

		private CameraTrigger _cachedProxy;

		public override void OnEnter()
		{
			base.OnEnter();
			GetProxyComponent();

			// Without the component there is nothing to listen to, so the action finishes instead
			// of waiting.
			if (!_cachedProxy)
			{
				Finish();
				return;
			}

			// At most one of the two checks below can pass, since they test opposite values of
			// CameraOverLapsTrigger.
			if (CheckOnEnter.Value)
			{
				if (TriggerEnteredEvent != null && _cachedProxy.CameraOverLapsTrigger)
				{
					CameraTriggerEnteredEvent();
				}
				if (TriggerExitEvent != null && !_cachedProxy.CameraOverLapsTrigger)
				{
					CameraTriggerLeaveEvent();
				}
			}

			if (TriggerEnteredEvent != null)
			{
				_cachedProxy.TriggerEnterEvent += CameraTriggerEnteredEvent;
			}

			if (TriggerExitEvent != null)
			{
				_cachedProxy.TriggerLeaveEvent += CameraTriggerLeaveEvent;
			}
		}

		protected void CameraTriggerEnteredEvent()
		{
			Fsm.Event(TriggerEnteredEvent);
		}
		protected void CameraTriggerLeaveEvent()
		{
			Fsm.Event(TriggerExitEvent);
		}

		private void GetProxyComponent()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(TargetObject);
			_cachedProxy = go ? go.GetComponent<CameraTrigger>() : null;
		}

		public override void OnExit()
		{
			if (_cachedProxy)
			{
				// Removing a handler that was never added does nothing on a C# delegate, so both
				// are removed whichever events were set.
				_cachedProxy.TriggerEnterEvent -= CameraTriggerEnteredEvent;
				_cachedProxy.TriggerLeaveEvent -= CameraTriggerLeaveEvent;
			}
		}
	}
}
