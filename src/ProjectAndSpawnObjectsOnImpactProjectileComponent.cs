/*
 * On impact, the local owner's client fans NumberOfObjectsToSpawn rays from just behind the hit
 * point. It places a pre-instantiated object wherever a ray meets impassable geometry.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectAndSpawnObjectsOnImpactProjectileComponent : ProjectileSubComponent
{
    public int NumberOfObjectsToSpawn = 0;
    public GameObject ObjectToSpawn = null;
    public float ProjectionStepBackDistance = 1f;
    public float ProjectionDistance = 4f;
    public float ProjectionSpread = 90f;

    private List<GameObject> spawnedSubObjects = new List<GameObject>();


    public override void ResetForReuse()
    {
        base.ResetForReuse();

        // Fills the pool of inactive instances, so the impact handler only moves and activates
        // them instead of instantiating at impact time.
        if (spawnedSubObjects.Count < NumberOfObjectsToSpawn)
        {
            for (int i = 0; i < NumberOfObjectsToSpawn; ++i)
            {
                GameObject instance = Instantiate(ObjectToSpawn);
                instance.SetActive(false);

                spawnedSubObjects.Add(instance);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // add listener to oncollision
        _projectileSelf.OnImpact += delegate (HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer)
        {
            // only the owner client should spawn the objects, else we'll get multiple objects spawned for different clients
            if (!Owner.IsLocal) return;
            
            // Falls back to the projectile's facing when no PhysicsComponent supplies a velocity.
            Vector2 direction = transform.right;
            if (GetComponent<PhysicsComponent>())
                direction = GetComponent<PhysicsComponent>().GetVelocity(true).normalized;
            // Stepping back along the travel direction keeps the rays from starting inside the
            // surface that was hit.
            Vector2 stepBackPos = impactPos - direction * ProjectionStepBackDistance;
            direction = Quaternion.Euler(0, 0, -ProjectionSpread / 2f) * direction;

            
            RaycastHit2D[] hits = new RaycastHit2D[8];
            for (int i = 0; i < NumberOfObjectsToSpawn; i++)
            {
                // Only the first hit is used. An object whose ray misses stays inactive.
                if (Physics2D.RaycastNonAlloc(stepBackPos, direction, hits, ProjectionDistance, PhysicsDefines.ImpassableLayerOnlyMask) > 0)
                {
                    spawnedSubObjects[i].transform.position = hits[0].point;
                    spawnedSubObjects[i].SetActive(true);
                }
                
                
                // The rays span ProjectionSpread evenly: with 3 objects and 90 degrees they point
                // at -45, 0 and +45 degrees from the travel direction.
                direction = Quaternion.Euler(0, 0, ProjectionSpread / (NumberOfObjectsToSpawn - 1)) * direction;
            }
        };
    }
}
