/*
 * Destroys the projectile once its remaining lifetime runs out. The remaining time is shortened
 * after each impact that is not on the impassable layer.
 */
using System.Collections;

using UnityEngine;

public class ProjectileLifeTimeComponent : ProjectileSubComponent
{
    [Tooltip("The time this projectile can stay alive without hitting anything")]
    public float LifeTime = 1f;

    public bool RandomLifeTime;
    public float MinRandomLifeTime = 1;
    public float MaxRandomLifeTime = 1;

    public float LifeTimeReductionPerImpact = 0.6f;

    protected float _currentLifeTime;

    /// <summary>
    /// Fraction of the lifetime used: LifeTime 2 with 0.5 left gives 0.75.
    /// </summary>
    public float NormalizedLifetime => Mathf.Clamp01(1 - (_currentLifeTime / LifeTime));

    protected override void Awake()
    {
        base.Awake();
        ResetForReuse();

        _projectileSelf.OnImpact += delegate (HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, 
            int hitLayer)
            {
                if (hitLayer != PhysicsDefines.ImpassableLayer && gameObject.activeInHierarchy)
                {
                    // The reduction waits until the end of the frame. It is started only while the
                    // object is active, since inactive objects cannot run coroutines.
                    StartCoroutine(LateLifetimeReduction());
                }
            };
    }

    private IEnumerator LateLifetimeReduction()
    {
        yield return new WaitForEndOfFrame();

        // With the default 0.6, 1 second left becomes 0.6 seconds.
        _currentLifeTime *= LifeTimeReductionPerImpact;  
    }

    protected virtual void Update()
    {
        // A LifeTime of zero or less disables expiry.
        if (LifeTime <= 0) return;
        _currentLifeTime -= Time.deltaTime;

        if (_currentLifeTime < 0)
        {
            _projectileSelf.DestroyProjectile();
        }
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();

        if (RandomLifeTime)
        {
            LifeTime = Random.Range(MinRandomLifeTime, MaxRandomLifeTime);
        }

        _currentLifeTime = LifeTime;
    }
}
