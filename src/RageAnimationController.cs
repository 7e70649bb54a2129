/*
 * Keeps an Animator bool parameter (RageFull by default) in step with whether the owner's rage has
 * reached its maximum. SetOwner destroys this component when the owner has no rage component.
 * Otherwise it applies the current state and subscribes to rage changes, and OnEnable reapplies
 * the state after the component is re-enabled.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RageAnimationController : OwnedEntityUI
{
    [SerializeField]
    protected string _boolParameterName = "RageFull";
    protected WAAAGHComponent _waaaghComponent;
    protected Animator _animator;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if (!owner.HasWaaaghComponent)
        {
            Debug.LogWarning(owner.name + ": No EnergyComponent to add the visualizer to");
            Destroy(this);
            return;
        }

        _waaaghComponent = owner.WaaaghComponent;

        // Sets the initial state before subscribing, since no change event has fired yet.
        OnRageChange(_waaaghComponent, _waaaghComponent.CurrentRage, _waaaghComponent.CurrentRage);

        _waaaghComponent.OnRageChange += OnRageChange;
    }

    private void OnEnable()
    {
        if(_waaaghComponent)
        {
            OnRageChange(_waaaghComponent, _waaaghComponent.CurrentRage, _waaaghComponent.CurrentRage);
        }
    }

    private void OnRageChange(WAAAGHComponent waaaghComponent, float previousRage, float newRage)
    {
        // Reads CurrentRage from the stored component rather than newRage, so the same handler
        // serves the initial call, OnEnable and real events.
        _animator.SetBool(_boolParameterName, _waaaghComponent.CurrentRage >= _waaaghComponent.MaxRage);
    }
}
