using UnityEngine;

/// <summary>
/// This makes sure an entity explodes when it dies. Without a health component
/// this will deactivate the component.
/// </summary>
[RequireComponent(typeof(HealthComponent))]
public class ExplodeOnDeath : EntitySubComponent
{
    [SerializeField]
    public ExplosionDescription _explosion;
    public Vector2 Offset = Vector2.zero;

    protected override void Start()
    {
        // RequireComponent guarantees the component exists, but the entity may still not report
        // it; the component then disables itself rather than throw later.
        if (!CoreEntity.HasHealthComponent)
        {
            Debug.LogError("No health component on entity!");
            enabled = false;
        }
        else
        {
            CoreEntity.HealthComponent.OnDeathEvent += DoExplosion;
            // Pregenerates twenty instances of the effect so the death explosion does not allocate
            // at the moment of death.
            _explosion.ExplosionFX.PregenerateVFX(20);
        }
    }

    protected virtual void DoExplosion(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        // The explosion uses a zero velocity, so it does not inherit the entity's motion.
        _explosion.Explode(((Vector2) this.transform.position + this.Offset), new Vector2(), CoreEntity);
    }
}
