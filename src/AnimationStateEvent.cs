/*
 * Attaches to animator states or sub-state machines and turns their enter, exit and update
 * callbacks into AnimationEventHandlerComponent calls. IsStateMachine picks the callback pair that
 * is live: state callbacks use Unity's layer index, and sub-state-machine callbacks use the
 * hand-set LayerIndex. weaponAnimationState picks the handler method, and Firing and Reload also
 * pass a weapon slot derived from the layer. OnStateUpdate compares normalized time with the
 * previous frame to detect loops.
 */
using UnityEngine;

public class AnimationStateEvent : StateMachineBehaviour
{
    /// <summary>
    /// Period used for wrap detection. With 1.0, a wrap is reported once per full cycle of the
    /// state's clip.
    /// </summary>
    public float AnimationStateEndTime = 1.0f;
    public AnimationStateType weaponAnimationState;
    /// <summary>
    /// Previous update's normalized time modulo AnimationStateEndTime. It is zeroed on state enter
    /// so the first update cannot look like a wrap.
    /// </summary>
    protected float _cachedAnimtime = 0.0f;
    public bool IsStateMachine;
    /// <summary>
    /// Read only by the sub-state-machine callbacks, which Unity gives no layer index, so it must
    /// match the layer that holds the machine.
    /// </summary>
    public int LayerIndex;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The reset comes before the IsStateMachine check, so wrap tracking restarts on every
        // state entry in both modes.
        _cachedAnimtime = 0.0f;

        if (IsStateMachine)
        {
            return;
        }

        HandleEnter(animator, layerIndex);
    }

    public override void OnStateMachineEnter(UnityEngine.Animator animator, int stateMachinePathHash)
    {
        if (!IsStateMachine)
        {
            return;
        }

        HandleEnter(animator, LayerIndex);
    }

    public override void OnStateMachineExit(UnityEngine.Animator animator, int stateMachinePathHash)
    {
        if (!IsStateMachine)
        {
            return;
        }

        HandleExit(animator, LayerIndex);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (IsStateMachine)
        {
            return;
        }

        HandleExit(animator, layerIndex);
    }

    /// <summary>
    /// Only these four AnimationStateType values do anything, and other values fall through. The
    /// Animator's GameObject needs an AnimationEventHandlerComponent, because the GetComponent
    /// result is used without a check.
    /// </summary>
    protected void HandleEnter(Animator animator, int layerIndex)
    {
        switch (weaponAnimationState)
        {
            case AnimationStateType.Firing:
                GetAnimationEventHandler(animator).FireAnimationStarted(GetSlot(layerIndex));
                break;
            case AnimationStateType.Reload:
                GetAnimationEventHandler(animator).ReloadAnimationStarted(GetSlot(layerIndex));
                break;
            case AnimationStateType.Stumble:
                GetAnimationEventHandler(animator).StumbleStarted();
                break;
            case AnimationStateType.Death:
                GetAnimationEventHandler(animator).DeathAnimationStarted();
                break;
        }
    }

    protected void HandleExit(Animator animator, int layerIndex)
    {
        switch (weaponAnimationState)
        {
            case AnimationStateType.Firing:
                GetAnimationEventHandler(animator).FireAnimationFinished(GetSlot(layerIndex));
                break;
            case AnimationStateType.Reload:
                GetAnimationEventHandler(animator).ReloadAnimationFinished(GetSlot(layerIndex));
                break;
            case AnimationStateType.Stumble:
                GetAnimationEventHandler(animator).StumbleEnded();
                break;
            case AnimationStateType.Death:
                GetAnimationEventHandler(animator).DeathAnimationCompleted();
                break;
        }
    }

    /// <summary>
    /// Runs whatever IsStateMachine is set to, using the layer index that Unity passes.
    /// </summary>
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // A drop in the wrapped time means the state looped. For example, with end time 1.0, a
        // previous value of 0.95 and a normalized time of 1.02 give 0.02, which is less than 0.95,
        // so only Reload or Death react.
        if (_cachedAnimtime > stateInfo.normalizedTime % AnimationStateEndTime)
        {
            switch (weaponAnimationState)
            {
                case AnimationStateType.Reload:
                    GetAnimationEventHandler(animator).ReloadAnimationLooped(GetSlot(layerIndex));
                    break;
                case AnimationStateType.Death:
                    GetAnimationEventHandler(animator).DeathAnimationCompleted();
                    break;
            }
        }


        // Stored after the comparison, so the next update compares against this frame.
        _cachedAnimtime = stateInfo.normalizedTime % AnimationStateEndTime;
    }

    protected AnimationEventHandlerComponent GetAnimationEventHandler(UnityEngine.Animator animator)
    {
        return animator.GetComponent<AnimationEventHandlerComponent>();
    }

    /// <summary>
    /// Subtracts two, so layer 2 gives slot 0 and layer 7 gives slot 5. Lower layers give negative
    /// slots, which the handler's arrays reject.
    /// </summary>
    protected int GetSlot(int layerIndex)
    {
        return layerIndex - 2;
    }
}
