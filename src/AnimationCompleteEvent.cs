/*
 * Tells the owning CoreEntity's animation component that an animation has finished. Without
 * IsStateMachine, this fires when a single animator state exits. With IsStateMachine set, it fires
 * only when a sub-state machine exits.
 */
using UnityEngine;

public class AnimationCompleteEvent : StateMachineBehaviour
{
	public bool IsStateMachine;

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (animator && !IsStateMachine)
		{
			// The search checks the animator's own object first, then falls back to its parents.
			CoreEntity entity = animator.GetComponent<CoreEntity>();
			if (!entity)
			{
				entity = animator.GetComponentInParent<CoreEntity>();
			}
			// Entities without an animation component are skipped silently.
			if (entity && entity.HasAnimationComponent)
			{
				entity.AnimationComponent.AnimationComplete();
			}
		}
	}

	public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
		if (IsStateMachine)
		{
			CoreEntity entity = animator.GetComponent<CoreEntity>();
			if (!entity)
			{
				entity = animator.GetComponentInParent<CoreEntity>();
			}
			if (entity && entity.HasAnimationComponent)
			{
				entity.AnimationComponent.AnimationComplete();
			}
		}
	}
}
