/*
 * While its state is active, this PlayMaker action listens on the target's
 * GenericAnimationEventListenerComponent and sends OnAnimationEvent for matching animation events.
 * OnEnter stores the component in the listener field and subscribes, and OnExit uses the same
 * field to unsubscribe. If the target has no such component, the action finishes at once and never
 * fires.
 */
namespace ZENMEREN.PlayMaker
{
	using HutongGames.PlayMaker;
	using HutongGames.PlayMaker.Actions;
	using UnityEngine;
 
	public class GenericAnimationEventListener : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(GenericAnimationEventListenerComponent))]
		public FsmOwnerDefault Target;
		
		public FsmString AnimationID;
		public FsmEvent OnAnimationEvent;

		protected GenericAnimationEventListenerComponent listener;
		
		public override void OnEnter()
		{
			base.OnEnter();

			listener = Fsm.GetOwnerDefaultTarget(Target)?.GetComponent<GenericAnimationEventListenerComponent>();
			if (listener)
			{
				listener.OnAnimationEvent += OnAnimationListener;
			}

			if (!listener)
			{
				Finish();
			}
		}

		protected void OnAnimationListener(string id)
		{
			// A null or empty AnimationID matches every event id.
			if(!string.IsNullOrEmpty(AnimationID.Value))
			{
				if (id == AnimationID.Value)
				{
					Fsm.Event(OnAnimationEvent);
				}
			}
			else
			{
				Fsm.Event(OnAnimationEvent);
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			if (listener)
			{
				listener.OnAnimationEvent -= OnAnimationListener;
			}
		}
	}
}
