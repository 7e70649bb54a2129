using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Destroys the projectile after a set number of penetrating hits or wall hits, whichever runs out
/// first.
/// </summary>
[RequireComponent(typeof(ProjectileComponent))]
public class ProjectileDestroyComponent : ProjectileSubComponent
{
    [FormerlySerializedAs("DestroyAfterHits")] 
    public int DestroyAfterPenetratingHits = 1; // destroyAfterHits is decreased when penetrating something
    public int DestroyAfterWallHits = 1;
    private int _currentPenetratingHits = 0;
    private int _currentWallHits = 0;
    
    [SerializeField] private List<FXSurfaceType> _surfacesToIgnore = new List<FXSurfaceType>();

    protected virtual void Start()
    {
        ResetForReuse();
        _projectileSelf.OnImpact += OnImpact;
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        // Counters count down from the configured limits, and each reuse restores them.
        _currentPenetratingHits = DestroyAfterPenetratingHits;
        _currentWallHits = DestroyAfterWallHits;
    }

    /// <summary>
    /// Handles the destruction of the projectile when it hits something. If the layer is not a wall, it will decrease the number of penetrating hits.
    /// If the layer is a wall, it will decrease the number of wall hits. If the number of penetrating hits or wall hits reaches 0, the projectile will be destroyed.
    /// </summary>
    /// <param name="impactedProxy">The proxy of the impacted object.</param>
    /// <param name="impactSource">The source projectile component.</param>
    /// <param name="impactPos">The position of the impact.</param>
    /// <param name="impactNormal">The normal vector of the impact.</param>
    /// <param name="surfaceType">The type of surface that was impacted. This can be the shield of some npc possible, therefore the projectile still can hit it.</param>
    /// <param name="hitLayer">The layer that was hit.</param>
    protected virtual void OnImpact(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer)
    {
        // Water hits and ignored surface types consume no hits.
        if (hitLayer == PhysicsDefines.WaterLayer || _surfacesToIgnore.Contains(surfaceType)) return;

        if (hitLayer != PhysicsDefines.ImpassableLayer)
        {
            _currentPenetratingHits--;
        }
        else
        {
            _currentWallHits--;
        }

        // The check is for exactly zero, so a limit of 0 or less never reaches it and the
        // projectile is never destroyed by hits.
        if (_currentPenetratingHits == 0 || _currentWallHits == 0)
        {
            _projectileSelf.DestroyProjectile();
        }
    }
}
