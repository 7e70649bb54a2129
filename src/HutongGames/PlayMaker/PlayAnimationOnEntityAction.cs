/*
 * Three animation actions drive _component.AnimationComponent: one plays a single clip, one stops
 * a looping one-shot, and one plays an in/loop/out clip sequence. Each issues its command in
 * OnValidatedEnter. When OnAnimationCompleteEvent is set, it subscribes to OnAnimationCompleted
 * and stays active until the callback sends the event and finishes; otherwise it finishes at once.
 * OnExit removes the subscription unless the component is already destroyed, so a completion after
 * the state has exited does not call back into the action.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[ActionCategory(ActionCategory.Animation)]
	public class PlayAnimationOnEntityAction : AbstractEntityAction<AnimationComponent>
	{
		public FsmEvent OnAnimationCompleteEvent;
		public AnimationClip AnimationClip;
		public FsmBool Loop;

		public override void Reset()
		{
			// Reset clears only the completion event, so by default the action finishes right
			// after starting the clip.
			OnAnimationCompleteEvent = null;
		}

		protected override void OnValidatedEnter()
		{
			_component.AnimationComponent.PlayAnimation(AnimationClip, Loop.Value);

			if (OnAnimationCompleteEvent != null)
			{
				_component.OnAnimationCompleted += AnimationComplete;
			}
			else
			{
				Finish();
			}
		}

		protected void AnimationComplete()
		{
			Fsm.Event(OnAnimationCompleteEvent);
			Finish();
		}

		public override void OnExit() 
		{
			base.OnExit ();
			if (!_component)
			{
				// Die Component ist bereits zerstört
				return;
			} 
			_component.OnAnimationCompleted -= AnimationComplete;
		}
	}

	[ActionCategory(ActionCategory.Animation)]
	public class StopLoopAnimationOnEntityAction : AbstractEntityAction<AnimationComponent>
	{

        public FsmEvent OnAnimationCompleteEvent;

		public override void Reset() {

            OnAnimationCompleteEvent = null;
		}

		protected override void OnValidatedEnter()
		{
			// Stops a looping one-shot rather than starting a clip; the completion event, if set,
			// is sent on the next OnAnimationCompleted callback.
			_component.AnimationComponent.StopLoopingOneShot();

            if (OnAnimationCompleteEvent != null)
            {
                _component.OnAnimationCompleted += AnimationComplete;
            }
            else
            {
                Finish();
            }
        }

        protected void AnimationComplete()
        {
            Fsm.Event(OnAnimationCompleteEvent);
            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            if (!_component)
            {
                // Die Component ist bereits zerstört
                return;
            }
            _component.OnAnimationCompleted -= AnimationComplete;
        }
    }
	
	[ActionCategory(ActionCategory.Animation)]
	public class PlayLoopAnimationOnEntityAction : AbstractEntityAction<AnimationComponent>
	{
		public FsmEvent OnAnimationCompleteEvent;
		public AnimationClip LoopInAnimationClip;
		public AnimationClip LoopAnimationClip;
		public AnimationClip LoopOutAnimationClip;
		public bool LoopClip = true;

		public override void Reset() {
			// Reset restores LoopClip to true as well as clearing the completion event.
			LoopClip = true;
            OnAnimationCompleteEvent = null;
		}
		
		protected override void OnValidatedEnter()
		{
            _component.AnimationComponent.PlayAnimation(LoopInAnimationClip, LoopAnimationClip, LoopOutAnimationClip, LoopClip);

            if (OnAnimationCompleteEvent != null)
            {
                _component.OnAnimationCompleted += AnimationComplete;
            }
            else
            {
                Finish();
            }
        }

        protected void AnimationComplete()
        {
            Fsm.Event(OnAnimationCompleteEvent);
            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            if (!_component)
            {
                // Die Component ist bereits zerstört
                return;
            }
            _component.OnAnimationCompleted -= AnimationComplete;
        }
    }
}
