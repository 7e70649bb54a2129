/*
 * Status effect that, once started, deals Damage to its owner every DamageInterval seconds until
 * Amount hits are done, then ends. Fresh hits while it runs push the next tick back. When the
 * owner's health falls to HealthLeftWhenPanic or lower, the owner panics instead and ticks stop.
 * Panic stops firing, releases any turret and swaps the regular FSM for the panic FSM.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/DamageTypeEffect/Damage over Time")]
public class DamageOverTimeEffect : DamageTypeEffect
{
    public DamageDescription Damage;
    public float DamageInterval = 1f;
    [Tooltip("Amount of times dealing damage over time, to find the length of the effect: Amount * DamageInterval")]
    public int Amount = 5;
    public bool CanPanic = true;
    public float HealthLeftWhenPanic = 10f;
    [HideInInspector] public bool IsPanicking = false;

    public FsmTemplate PanicTemplate;
    
    protected float _startTime = -1f;
    protected float _lastHitTime = -1f;
    protected int _amtDone;

    public override void StartEffect()
    {
        base.StartEffect();
        _lastHitTime = Time.time;
        _startTime = Time.time;
        _amtDone = 0;

        // An owner already at or below the panic health panics right away, before any tick.
        if (_owner.HealthComponent.CurrentHealth <= HealthLeftWhenPanic)
        {
            StartPanic();
        }
    }

    public override void IncomingDamage(TakeDamageDescription description)
    {
        base.IncomingDamage(description);
        if (EffectStarted)
        {
            // Each new hit restarts the interval, so steady hits delay ticks; _amtDone is kept, so
            // the tick count still ends the effect.
            _lastHitTime = Time.time;
            _startTime = Time.time;
        }
    }

    public override void UpdateEffect()
    {
        base.UpdateEffect();

        if (!EffectStarted || IsPanicking) return;

        // Example: DamageInterval 1 and Amount 5 give ticks just after 1, 2, 3, 4 and 5 seconds,
        // ending the effect at about 5 seconds.
        if (_lastHitTime + DamageInterval < Time.time)
        {
            // Ticks reuse the weapon hash of the latest hit on the owner.
            Damage.DamageWeaponHash = _lastDamageWeaponHash;
            Damage.Hit(_owner.HealthComponent, null);
            _lastHitTime = Time.time;
            _amtDone++;

            // Once panicking, UpdateEffect returns early, so this branch runs at most once per
            // effect.
            if (CanPanic && _owner.HealthComponent.CurrentHealth <= HealthLeftWhenPanic && _owner.DamageEffectHandlerComponent.FSMToReplace)
            {
                StartPanic();
                EffectSwitchedState?.Invoke(this);
            }
            else if (_amtDone == Amount)
            {
                EndEffect();
            }
        }
    }

    public override void SwitchEffectState()
    {
        base.SwitchEffectState();

        StartPanic();
    }

    protected virtual void StartPanic()
    {
        // The guard lets StartEffect, UpdateEffect and SwitchEffectState all call this without
        // repeating the panic steps.
        if (IsPanicking)
        {
            return;
        }

        IsPanicking = true;

        _owner.WeaponManagerComponent.StopFiringWeapon(0, true);

        WeaponManagerComponent wmc = _owner.GetComponent<WeaponManagerComponent>();
        if (wmc != null)
        {
            wmc.TryReleaseTurret();
        }

        // The FSM swap needs both a template and a live FSMToReplace; clearing FSMToReplace keeps
        // later panic checks from swapping again.
        if (PanicTemplate != null && _owner.DamageEffectHandlerComponent.FSMToReplace)
        {
            _owner.DamageEffectHandlerComponent.FSMToReplace.enabled = false;
            _owner.DamageEffectHandlerComponent.FSMToReplace = null;
            _owner.DamageEffectHandlerComponent.PanicFSM.enabled = true;
        }

        _owner.AnimationComponent.TriggerPanic();
        // Fire panic also switches the owner to its dead skin.
        if (DamageType == EDamageType.EDT_Fire)
        {
            _owner.AnimationComponent.SetDeadSkin(true);
        }
    }
}
