/*
 * Makes a projectile bounce by mirroring its heading about the surface normal on each impact,
 * subscribed to the parent projectile's impact event in Start. Water hits and surfaces outside the
 * optional filter are ignored. A flag cleared one frame later means a second impact in the same
 * frame destroys the projectile instead of reflecting it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ProjectileComponent))]
public class ProjectileReflectComponent : ProjectileSubComponent
{
    [SerializeField]
    [Tooltip("if value is -1 then it doesn't limit the reflects")]
    private int _maxReflects = -1;
    [SerializeField]
    [Tooltip("If empty, it will reflect with all surfaces")]
    private List<FXSurfaceType> _reflectSurfaces = new List<FXSurfaceType>();
    
    private int _currentReflects;
    private bool _reflectedLastTick;

    protected virtual void Start()
    {
        _projectileSelf.OnImpact += DoOnImpact;
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        _currentReflects = 0;
        _reflectedLastTick = false;
    }

    protected virtual void DoOnImpact(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos,
        Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer)
    {
        if (hitLayer == PhysicsDefines.WaterLayer)
        {
            return;
        }
        
        if (_reflectSurfaces.Count > 0 && !_reflectSurfaces.Contains(surfaceType))
        {
            return;
        }

        // A negative limit means unlimited reflects; with a limit of 2, the third qualifying
        // impact reaches the destroy call.
        if (_maxReflects >= 0)
        {
            HandleLimitedReflects();
        }
        
        if (_reflectedLastTick)
        {
            _projectileSelf.DestroyProjectile();
            return;
        }

        _reflectedLastTick = true;
        CoroutineAssistant.AssistCoroutine(ReflectAfterTick());
        
        // Example: heading (1,0) into a wall with normal (-1,0) becomes (-1,0).
        transform.right = Vector2.Reflect(transform.right, impactNormal);
    }

    private IEnumerator ReflectAfterTick()
    {
        yield return 0;
        _reflectedLastTick = false;
    }

    private void HandleLimitedReflects()
    {
        if (_currentReflects >= _maxReflects)
        {
            _projectileSelf.DestroyProjectile();
        }

        _currentReflects++;
    }

}
