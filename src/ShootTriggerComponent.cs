/*
 * Makes an entity act as a shootable switch: on authority, each death while it is hittable locks
 * it for ResetTimeDelay seconds, and then health and shield are fully restored.
 */
using UnityEngine;

public class ShootTriggerComponent : EntitySubComponent
{
    [SerializeField] protected bool Hittable = true;
    [SerializeField] protected float ResetTimeDelay = 10;
    
    protected float _resetTimer = 0;

    protected override void StartAuthority()
    {
        base.StartAuthority();
        
        HealthComponent.OnDeathEvent += OnDeath;
    }

    protected void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        // A death while the entity is already locked is ignored, so it does not restart the
        // countdown.
        if (Hittable)
        {
            Hittable = false;
            _resetTimer = ResetTimeDelay;
            
            Debug.Log("Interacted");
        }
    }

    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();

        if (Hittable)
        {
            return;
        }

        // Counts down in real frame time: a delay of 10 ends after about 600 frames at 60 frames
        // per second.
        _resetTimer -= Time.deltaTime;
        if (_resetTimer <= 0)
        {
            ResetTrigger();
        }
    }

    protected virtual void ResetTrigger()
    {
        Hittable = true;
        HealthComponent.RegenerateHealth(HealthComponent.MaxHealth);
        HealthComponent.RegenerateShield(HealthComponent.MaxShieldHealth);
    }
}
