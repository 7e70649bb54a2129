/*
 * Keeps entities spawned at the attached spawn point on one sorting layer with their health
 * proxies off, until they enter this object's trigger. At that point they move to a second layer
 * and the proxies come back on. Spawning reaches MoveBehindWall through the spawn point's
 * EntitySpawned event, which Awake subscribes to. OnTriggerEnter2D does the reverse step. Entities
 * whose animation has no mesh renderer are left unchanged, apart from a warning on spawn.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpawnPointComponent))]
[RequireComponent(typeof(BoxCollider2D))]
public class BackWallSpawn : MonoBehaviour
{
    [SortingLayer]
    public int LayerOnSpawn;
    [SortingLayer]
    public int LayerAfterBounds;

    protected Collider2D    _trigger;
    protected HashSet<CoreEntity> SpawnedEntities = new HashSet<CoreEntity>();

    protected void Awake()
    {
        // Without a collider the component removes itself before subscribing, so spawned entities
        // keep their normal layer and proxies.
        if (!_trigger)
        {
            _trigger = GetComponent<Collider2D>();
        }
        if (!_trigger)
        {
            Destroy(this);
            return;
        }
        GetComponent<SpawnPointComponent>().EntitySpawned += MoveBehindWall;
    }

    /// <summary>
    /// Acts on any entity with an animation mesh that enters the trigger, whichever spawner
    /// produced it.
    /// </summary>
    protected void OnTriggerEnter2D(Collider2D collision)
    {
        CoreEntity entity = collision.GetComponent<CoreEntity>();
        MeshRenderer mesh = GetMeshRenderer(entity);
        if (mesh)
        {
            mesh.sortingLayerID = LayerAfterBounds;
            SetHealthProxiesOnEntity(entity, true);
        }
    }

    protected void MoveBehindWall(CoreEntity entity)
    {
        MeshRenderer mesh = GetMeshRenderer(entity);
        if (mesh)
        {
            mesh.sortingLayerID = LayerOnSpawn;
            SetHealthProxiesOnEntity(entity, false);
        }
        else
        {
            Debug.LogWarning(gameObject.name + " - Backwall spawning was turned on but no mesh renderer was found on spawned entity");
        }
    }

    protected MeshRenderer GetMeshRenderer(EntitySubComponent entity)
    {
        // The renderer is looked up on the skeleton object of the animation component; a null
        // entity or one without animation gives null, which callers treat as nothing to change.
        return entity && entity.HasAnimationComponent ? entity.AnimationComponent.SkeletonMecanim.GetComponent<MeshRenderer>() : null;
    }

    /// <summary>
    /// Also toggles whether the player tesla can target the entity; expects the entity to have a
    /// HealthComponent.
    /// </summary>
    protected void SetHealthProxiesOnEntity(CoreEntity entity, bool value)
    {
        foreach (HealthComponentProxy compProxy in entity.HealthComponent.HealthComponentProxies)
        {
            compProxy.gameObject.SetActive(value);
            compProxy.enabled = value;
            compProxy.HealthComponent.TargetableByPlayerTesla = value;
        }
    }
}
