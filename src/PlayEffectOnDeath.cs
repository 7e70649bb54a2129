/*
 * Spawns a configured effect at the entity's position when its health component reports death; the
 * effect is pregenerated on client start, and without a health component the component disables
 * itself.
 */
using UnityEngine;

/// <summary>
/// This component simply plays an effect upon death
/// </summary>
[RequireComponent(typeof(HealthComponent))]
public class PlayEffectOnDeath : EntitySubComponent
{
    public FXDescription DeathFX = new FXDescription();
    public bool RandomRotation = false;

    protected override void StartClient()
    {
        base.StartClient();
        DeathFX.PregenerateVFX();
    }

    protected override void Start()
    {
        if (!CoreEntity.HasHealthComponent)
        {
            Debug.LogError("No health component on entity!");
            enabled = false;
        }
        else
        {
            CoreEntity.HealthComponent.OnDeathEvent += PlaySound;
        }
    }

    protected virtual void PlaySound(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        if (DeathFX != null && DeathFX.HasContent())
        {
            // With RandomRotation on, the Z angle comes from the integer overload of Random.Range,
            // so it is a whole degree from 0 to 359.
            DeathFX.SpawnFX(transform.position, RandomRotation ? Quaternion.Euler(0.0f, 0.0f, Random.Range(0, 360)) : transform.rotation);
        }
    }
}
