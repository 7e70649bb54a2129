using UnityEngine;

/// <summary>
/// Reports completion to the owning CoreEntity, either when a single state exits or when a whole
/// sub-state machine exits, chosen by IsStateMachine.
/// </summary>
public class AnimationCompleteEvent : StateMachineBehaviour
{
	public bool IsStateMachine;

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if ((bool)(Object)(object)animator && !IsStateMachine)
		{
			CoreEntity val = ((Component)animator).GetComponent<CoreEntity>();
			// Falls back to a parent so the Animator can sit on a child object of the entity.
			if (!(bool)(Object)(object)val)
			{
				val = ((Component)animator).GetComponentInParent<CoreEntity>();
			}
			if ((bool)(Object)(object)val && val.HasAnimationComponent)
			{
				val.AnimationComponent.AnimationComplete();
			}
		}
	}

	public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
		// Unlike OnStateExit, no null check on the animator is made here.
		if (IsStateMachine)
		{
			CoreEntity val = ((Component)animator).GetComponent<CoreEntity>();
			if (!(bool)(Object)(object)val)
			{
				val = ((Component)animator).GetComponentInParent<CoreEntity>();
			}
			if ((bool)(Object)(object)val && val.HasAnimationComponent)
			{
				val.AnimationComponent.AnimationComplete();
			}
		}
	}
}
