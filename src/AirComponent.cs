/*
 * Tracks an entity's air supply. While at least one source object is registered, air drains on
 * each authority update. Once the air is gone, choke damage hits the entity at a fixed interval,
 * and each hit is stronger than the last. With no sources left, air refills at the same rate until
 * the tank is full, and then the component disables itself. Listeners get the fill fraction
 * through AirChangedEvent, and only the local entity accepts source changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class AirComponent : EntitySubComponent
{
    public float Interval = 1f;
    /// <summary>
    /// This holds the Time.time after which the next choke hit may land. Starting at 1 means no hit
    /// before one second of play time, and each hit pushes it Interval seconds ahead.
    /// </summary>
    protected float _intervalTimer = 1f;

    public delegate void AirChanged(float airFillPercentage);
    public AirChanged AirChangedEvent;

    protected float _airLeft = 50f;

    [Tooltip("The size of the tank")]
    [SerializeField]
    protected float _maxAirLeft = 50f;
    [Tooltip("The speed at which we lose air")]
    [SerializeField]
    protected float _airLosingSpeed = 0.1f;

    [Header("Damage")]
    public DamageDescription ChokeDamage;
    public float ChokeDamageIncreasePerTick;
    /// <summary>
    /// This is a working copy of ChokeDamage whose Damage grows with each tick, so the configured
    /// description keeps its value. A fresh copy is taken whenever air use starts from a stopped
    /// state, which restarts the escalation.
    /// </summary>
    protected DamageDescription _chokeDamage;

    protected bool _losingAir = false;

    /// <summary>
    /// This is a set, so repeated starts from one source count once, and a single stop from that
    /// source ends its use.
    /// </summary>
    protected HashSet<Object> _sources = new();

    protected override void Start()
    {
        base.Start();
        // The component waits disabled until StartUsingAir enables it, and the refill branch
        // disables it again once the tank is full.
        enabled = false;
    }

    public virtual void StartUsingAir(Object source)
    {
        if (!IsLocal)
        {
            LogWarningVerbose(source.name + " tried to start using air on a non-local entity.", true);
            return;
        }

        if (_sources.Add(source))
        {
            LogVerbose("Starting to use air");

            if (!_losingAir)
            {
                _chokeDamage = ChokeDamage != null ? new DamageDescription(ChokeDamage) : null;
            }

            enabled = true;
            _losingAir = true;
        }
    }

    public virtual void StopUsingAir(Object source)
    {
        if (!IsLocal)
        {
            LogWarningVerbose(source.name + " tried to stop using air on a non-local entity.", true);
            return;
        }

        // Draining stops only when the last registered source leaves. Removing a source that was
        // never added changes nothing.
        if (_sources.Remove(source) && _sources.Count <= 0)
        {
            LogVerbose("Stopping to use air");
            _losingAir = false;
        }
    }

    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();

        if (_losingAir)
        {
            if (_airLeft > 0f)
            {
                // With the defaults (50 air, 0.1 per second), a full tank empties in 500 seconds.
                // The event stops firing once air reaches zero.
                _airLeft = Mathf.Max(0f, _airLeft - _airLosingSpeed * Time.deltaTime);
                AirChangedEvent?.Invoke(_airLeft / _maxAirLeft);
            }
            else if (_chokeDamage != null && _intervalTimer < Time.time)
            {
                // Damage rises before the hit is dealt. With ChokeDamage.Damage 1 and an increase
                // of 0.5, the first hit deals 1.5 and the next deals 2.
                _chokeDamage.Damage += ChokeDamageIncreasePerTick;
                _intervalTimer = Time.time + Interval;
                // _chokeDamage is null when ChokeDamage is unset, in which case no hit is dealt.
                _chokeDamage.Hit(CoreEntity, null);
            }
        }
        else
        {
            // Refill uses the draining rate, and the event fires on every update until the tank is
            // full.
            _airLeft += _airLosingSpeed * Time.deltaTime;
            if (_airLeft >= _maxAirLeft)
            {
                _airLeft = _maxAirLeft;
                enabled = false;
            }
            AirChangedEvent?.Invoke(_airLeft / _maxAirLeft);
        }
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        AirChangedEvent = null;
        ChokeDamage = null;
        ChokeDamageIncreasePerTick = 0;
        Interval = 1;
        _chokeDamage = null;
        _losingAir = false;
        _intervalTimer = 1f;

        _airLeft = 50f;
        _sources = new HashSet<Object>();
    }
}
