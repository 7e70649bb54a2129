/*
 * Relays calls from the Animator to public delegate fields that other components subscribe to.
 * Clip animation events call the methods that take an AnimationEvent, and AnimationStateEvent
 * behaviours call the state methods (start, end, loop). Each method invokes one delegate through a
 * null-conditional, so a call with no subscriber does nothing. Weapon state events are kept per
 * weapon slot in six-entry arrays, and the slot is chosen by the caller. The three footstep
 * methods share one delegate and differ only in the FootstepEventType they pass.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationEventHandlerComponent : MonoBehaviour
{
    /// <summary>
    /// Footstep, FootstepLeft and FootstepRight all raise this one delegate, and the second
    /// argument tells subscribers which of them fired.
    /// </summary>
    public OnFootstepAnimationEvent OnAnimationFootstep;
    public OnAnimationEvent OnAnimationParticleStart;
    public OnAnimationEvent OnAnimationParticleStop;
    public OnAnimationEvent OnAnimationFire;
    public OnAnimationEvent OnAnimationReload;
    public OnAnimationEvent OnMeleeSwingEnded;
    public OnAnimationEvent OnMeleeSwingStarted;

    public OnAnimationStateEvent OnDeathAnimationEnded;
    public OnAnimationStateEvent OnDeathAnimationStarted;
    /// <summary>
    /// Each of these arrays has six null entries, one per weapon slot. Subscribers combine onto an
    /// element with +=, and a slot index outside 0 to 5 throws IndexOutOfRangeException.
    /// </summary>
    public OnAnimationStateEvent[] OnFireAnimationEnded = new OnAnimationStateEvent[6];
    public OnAnimationStateEvent[] OnFireAnimationStarted = new OnAnimationStateEvent[6];
    public OnAnimationStateEvent[] OnReloadAnimationEnded = new OnAnimationStateEvent[6];
    public OnAnimationStateEvent[] OnReloadAnimationLooped = new OnAnimationStateEvent[6];
    public OnAnimationStateEvent[] OnReloadAnimationStarted = new OnAnimationStateEvent[6];

    public OnAnimationStateEvent OnStumbleEnded;
    public OnAnimationStateEvent OnStumbleStarted;

    /// <summary>
    /// Cached in Awake. RequireComponent keeps an Animator on this GameObject, so GetComponent
    /// finds it, but any read before Awake sees null.
    /// </summary>
    public Animator Animator
    {
        get;
        protected set;
    }

    private void Awake()
    {
        Animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Unity animation events on clips call this by method name, and the AnimationEvent carries
    /// that event's parameters through to subscribers.
    /// </summary>
    public void Fire(AnimationEvent animEvent)
    {
        OnAnimationFire?.Invoke(animEvent);
    }

    public void MeleeStart(AnimationEvent animEvent)
    {
        OnMeleeSwingStarted?.Invoke(animEvent);
    }

    public void MeleeStop(AnimationEvent animEvent)
    {
        OnMeleeSwingEnded?.Invoke(animEvent);
    }

    public void Reload(AnimationEvent animEvent)
    {
        OnAnimationReload?.Invoke(animEvent);
    }

    public void Footstep(AnimationEvent animEvent)
    {
        OnAnimationFootstep?.Invoke(animEvent, FootstepEventType.Generic);
    }

    public void FootstepLeft(AnimationEvent animEvent)
    {
        OnAnimationFootstep?.Invoke(animEvent, FootstepEventType.Left);
    }

    public void FootstepRight(AnimationEvent animEvent)
    {
        OnAnimationFootstep?.Invoke(animEvent, FootstepEventType.Right);
    }

    /// <summary>
    /// AnimationStateEvent passes layerIndex minus two as the slot, so a firing state on layer 3
    /// raises OnFireAnimationStarted[1].
    /// </summary>
    public void FireAnimationStarted(int weaponIndex)
    {
        OnFireAnimationStarted[weaponIndex]?.Invoke();
    }

    public void FireAnimationFinished(int weaponIndex)
    {
        OnFireAnimationEnded[weaponIndex]?.Invoke();
    }

    public void ReloadAnimationStarted(int weaponIndex)
    {
        OnReloadAnimationStarted[weaponIndex]?.Invoke();
    }

    public void ReloadAnimationFinished(int weaponIndex)
    {
        OnReloadAnimationEnded[weaponIndex]?.Invoke();
    }

    /// <summary>
    /// AnimationStateEvent.OnStateUpdate raises this each time a reload state's normalized time
    /// wraps past its end time.
    /// </summary>
    public void ReloadAnimationLooped(int weaponIndex)
    {
        OnReloadAnimationLooped[weaponIndex]?.Invoke();
    }

    public void StumbleStarted()
    {
        OnStumbleStarted?.Invoke();
    }

    public void StumbleEnded()
    {
        OnStumbleEnded?.Invoke();
    }

    public void DeathAnimationStarted()
    {
        OnDeathAnimationStarted?.Invoke();
    }

    /// <summary>
    /// Both a Death state's exit and each wrap of its normalized time can reach this, so
    /// subscribers may receive it more than once for one death.
    /// </summary>
    public void DeathAnimationCompleted()
    {
        OnDeathAnimationEnded?.Invoke();
    }

    public void ParticleStart(AnimationEvent animEvent)
    {
        OnAnimationParticleStart?.Invoke(animEvent);
    }

    public void ParticleStop(AnimationEvent animEvent)
    {
        OnAnimationParticleStop?.Invoke(animEvent);
    }

    public delegate void OnAnimationEvent(AnimationEvent animEvent);

    public delegate void OnAnimationStateEvent();

    public delegate void OnFootstepAnimationEvent(AnimationEvent animEvent, FootstepEventType footstepEventTypes);
}
