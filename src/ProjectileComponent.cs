/*
 * Core projectile behaviour. SetOwner records the owner and passes it to every
 * ProjectileSubComponent. Impacts flow through DoOnImpact into the OnImpact event, hit FX and a
 * one-shot sound. DestroyProjectile either destroys the object or, when pooled, deactivates it and
 * blocks reuse until its trail has faded. ResetForReuse forwards resets to the other
 * IImplementResetting components on the object.
 */
using System.Collections.Generic;

using UnityEngine;

[DisallowMultipleComponent]
public class ProjectileComponent : MonoBehaviour, IImplementResetting
{
    /// <summary>
    /// Set at runtime; it decides whether DestroyProjectile deactivates the object instead of
    /// destroying it.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public bool Pooled;

    public delegate void OnImpactEvent(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer);
    /// <summary>
    /// Sub components subscribe here. DoOnImpact_internal fires it after water hits and hits on the
    /// owner have been filtered out.
    /// </summary>
    public OnImpactEvent OnImpact = null;

    public delegate void OnProjectileDestroyEvent(ProjectileComponent projectile);
    public OnProjectileDestroyEvent OnProjectileDestroy = null;
    
    [Header("FX")]
    [Tooltip("The effect to spawn when the projectile hits something")]
    [SerializeField] protected FXDescription _onHitEffect = null;
    [SerializeField] protected FXImpactProjectileType _projectileType = FXImpactProjectileType.NormalBullet;
    /// <summary>
    /// Children listed here are unparented on destroy, so their effects outlive the projectile.
    /// </summary>
    [SerializeField] protected List<GameObject> ChildrenToDetachOnDestroy;
    private IImplementResetting[] _attachedResetComponents = null;
    /// <summary>
    /// Cached wait of the trail's time, built on the first pooled destroy that finds a
    /// TrailRenderer.
    /// </summary>
    protected WaitForSeconds _trailWaitCoroutine = null;
    public bool CanBeReused { get; protected set; } = true;
    [SerializeField] protected bool ForceSortingLayer = true;


    public Vector2 Direction => transform.right;
    public CoreEntity Owner { get; protected set; }
    public Weapon Source { get; protected set; }
    
    protected virtual void Awake()
    {
        _attachedResetComponents = GetComponents<IImplementResetting>();

        // A projectile aimed leftwards is mirrored on its Y axis, so a sprite rotated past 90
        // degrees stays upright.
        if (transform.right.x < 0)
        {
            transform.localScale = Vector3.Scale(
                new Vector3(1, -1, 1), 
                transform.localScale);
        }

        if (ForceSortingLayer)
        {
            var id = SortingLayer.NameToID("Projectiles");
            var renderers = GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                renderer.sortingLayerID = id;
            }
        }
    }

    public virtual void SetOwner(CoreEntity owningEntity, Weapon source)
    {
        Owner = owningEntity;
        Source = source;

        // Update the "Owner" variable for the turret 
        if(Owner && Owner.IsTurret)
            // Turret wants the be notified if the projectile kills something
            Owner = Owner.TurretWeaponComponent.CurrentClaim;
        
        // Sub components receive the original owningEntity, even when Owner was just replaced by a
        // turret's CurrentClaim.
        foreach (var subComponent in GetComponentsInChildren<ProjectileSubComponent>())
        {
            subComponent.SetOwner(owningEntity, source);
        }
    }

    public virtual void DoOnImpact(HealthComponentProxy hitProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, int hitLayer, FXSurface hitFXSurface)
    {
        // Water hits produce no impact at all, including no OnImpact event.
        if (hitLayer == PhysicsDefines.WaterLayer) return;

        DoOnImpact_internal(hitProxy, impactSource, impactPos, impactNormal, hitLayer, hitFXSurface); 
    }

    /// <summary>
    /// the implementation of DoOnImpact. To be able to handle Collisions in NetworkedProjectile
    /// </summary>
    protected virtual void DoOnImpact_internal(HealthComponentProxy hitProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, int hitLayer, FXSurface hitFXSurface)
    {
        // Hits on the owner's own entity are ignored. The trailing Owner check keeps an ownerless
        // projectile from matching a proxy whose entity is also null.
        if (hitProxy && hitProxy.HealthComponent.CoreEntity == Owner && Owner)
        {
            return;
        }

        // Sheeted shield will report null
        FXSurfaceType surfaceType = hitFXSurface ? hitFXSurface.SurfaceType : FXSurfaceType.Default;
        OnImpact?.Invoke(hitProxy, impactSource, impactPos, impactNormal, surfaceType, hitLayer);
        
        // A proxy flagged WeakPoint makes this a critical impact. A source without an owner passes
        // true as the last argument.
        FXSurface.PlayImpact(hitFXSurface, impactPos, impactNormal, impactSource._projectileType, hitProxy
                && hitProxy.WeakPoint
                ? FXImpactType.CriticalImpact
                : FXImpactType.NormalImpact, 
                impactSource.Owner ? impactSource.Owner.HasOwner : true);

        var projectileImpactEventRef = FXSurfaceLibrary.GetProjectileImpactEventRef();
        if (AudioManager.IsValidEvent(projectileImpactEventRef))
        {
            var instance = FMODUnity.RuntimeManager.CreateInstance(projectileImpactEventRef);
            if (instance.isValid())
            {
                instance.setParameterByName("Label_Projectile_Type", (float) impactSource._projectileType);
                instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(impactPos));
                instance.start();
                // Releasing right after start lets FMOD free the one-shot instance once it
                // finishes playing.
                instance.release();
            }
        }

        // LookRotation around the forward axis turns the effect so its up axis lies along the
        // impact normal.
        _onHitEffect?.SpawnFX(impactPos, Quaternion.LookRotation(Vector3.forward, impactNormal));
    }

    public virtual void DestroyProjectile()
    {
        // detach children
        foreach (var child in ChildrenToDetachOnDestroy)
        {
            DetachChild(child);
        }
        OnProjectileDestroy?.Invoke(this);

        // OnProjectileDestroy has already fired, so listeners run for pooled and destroyed
        // projectiles alike.
        if (!Pooled)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
            // Set "CanBeReused" to false until trails are fading - the trail time is waited before it is true again
            if (_trailWaitCoroutine == null)
            {
                var trail = gameObject.GetComponentInChildren<TrailRenderer>(true);
                // only wait if there is a trail
                if (trail)
                {
                    _trailWaitCoroutine = new WaitForSeconds(trail.time);    
                }
                else
                {
                    // Without a trail, CanBeReused stays true, and the trail lookup repeats on the
                    // next destroy.
                    return;
                }
            }

            CanBeReused = false;
            // Started through CoroutineAssistant because this object was just deactivated, and
            // Unity cannot run coroutines on an inactive object.
            CoroutineAssistant.AssistCoroutine(DelayAllowReusing());
        }
    }

    /// <summary>
    /// Makes the child of a projectile standalone so it survives the projectile
    /// Methods makes sure particle children are cleaned up when they are finished
    /// </summary>
    /// <param name="child">The child object to be detached</param>
    protected void DetachChild(GameObject child)
    {
        if (!child)
            return;

        // Activating before unparenting lets children kept inactive on the projectile show once
        // they are detached.
        child.SetActive(true);
        child.transform.SetParent(null);

        // cleanup detached particle system
        
        if (child.GetComponent<ParticleSystem>())
        {
            // Emission stops but live particles play out. A ParticleAutoDestroy is added only if
            // one is not already present.
            child.GetComponent<ParticleSystem>().Stop();
            
            if (!child.GetComponent<ParticleAutoDestroy>())
                child.AddComponent<ParticleAutoDestroy>();
        }

        // create valid pooled object
        if (child.GetComponent<AbstractObjectPool>())
        {
            child.GetComponent<AbstractObjectPool>().RegisterObject();
        }
    }

    public void ResetForReuse()
    {
        // Fetched lazily in case a reset runs before Awake.
        if (_attachedResetComponents == null)
        {
            _attachedResetComponents = GetComponents<IImplementResetting>();
        }
        foreach (IImplementResetting resettableComponent in _attachedResetComponents)
        {
            // GetComponents also returns this component, so it is skipped to avoid recursing into
            // itself.
            if (resettableComponent == null || ReferenceEquals(resettableComponent, this)) continue;

            resettableComponent.ResetForReuse();
        }
    }

    /// <summary>
    /// CanBeReused becomes true again only after the trail's time has passed.
    /// </summary>
    protected System.Collections.IEnumerator DelayAllowReusing()
    {
        // Wait for the initialized trail to fade
        yield return _trailWaitCoroutine;
        CanBeReused = true;
    }

    public void ForceAwake()
    {
        
    }
    public void ForceStart()
    {
        
    }
}
