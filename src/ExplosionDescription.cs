/*
 * Resolves a 2D explosion. A fan of evenly spaced circle casts from a point just off the impacted
 * surface gathers every health proxy and rigidbody it touches, tracking per-target hit counts,
 * summed ray directions and nearest distance. Explode then damages each health component through
 * its strongest proxy, scaling damage and knockback down with distance. After that it pushes and
 * tries to destroy the touched rigidbodies, shakes the camera and spawns the effect. The result
 * collections are static and shared by every instance, and each explosion clears and refills them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Aggregates all rays that reached one target: how many hit it, the sum of their unit directions
/// and the closest hit distance.
/// </summary>
public class CombinedHitDescription
{
    public Vector2 TotalDirectionalHit;
    public int TotalHits;
    public float ShortestDistance = float.MaxValue;
}

[System.Serializable]
public class ExplosionDescription
{
    public const float EXPLOSION_SKINWIDTH = 0.01f;

    [Tooltip("The radius of the explosion")]
    public float Radius = 0f;
    [Tooltip("The damage information of the explosion")]
    public DamageDescription Damage = new() { IsForceDamage = true };
    [Tooltip("The explosion multiplies the damage & knockback done by up to this amount at the outer range of the explosion")]
    public float MaxRangeEfficiencyMultiplier = 0.5f;

    [HideInInspectorIfAttribute(new string[] { "OnlyAffectOtherTeams" })]
    [BitMask(typeof(EntityTeam))]
    public EntityTeam TeamFilter = (EntityTeam)31;
    [Header("Affected entity filter")]
    public bool SourceIsImmune = false;
    [Tooltip("This will still damage the source if SourceIsImmune is false")]
    public bool OnlyAffectOtherTeams;

    [Header("Collision check settings")]
    [Tooltip("The number of rays to send out to collect collisions, more rays is more precise but heavier on the system")]
    public int Raycount = 16;
    [Tooltip("The width of the rays sent out to determine all hit colliders")]
    public float RayWidth = 0.2f;

    [Header("Screenshake")]
    [Tooltip("Multipliers the knockback power to scale the camera intensity")]
    public float ExplosionScreenshakeIntensityMultiplier = 0.07f;
    [Tooltip("Multipliers the knockback power to scale the screenshake duration")]
    public float ExplosionScreenshakeDurationMultiplier = 0.015f;

    [Header("Visuals")]
    public FXDescription ExplosionFX;

    [Header("Position")]
    [Tooltip("Will ensure that the normal of the impact will always use Positive Y")]
    public bool UseAbsoluteImpactNormalY = false;

    [Header("Debug")]
    public bool DrawDebug = false;

    protected static Dictionary<Rigidbody2D, CombinedHitDescription> cached_EnvironmentRGBDs = new();
    protected static Dictionary<HealthComponentProxy, CombinedHitDescription> cached_HitProxies = new();
    /// <summary>
    /// This is the buffer for the non-allocating cast. Each ray reports at most 32 hits.
    /// </summary>
    private static RaycastHit2D[] _explosionHits = new RaycastHit2D[32];
    private static HashSet<CoreEntity> _penetrationBlockedHitEntities = new();

    /// <summary>
    /// These hold the configured damage and knockback while Damage is rescaled per target, so the
    /// values can be restored after each one.
    /// </summary>
    private float CachedDamage;
    private float CachedKnockback;

    /// <summary>
    /// With no immunity set, nothing is recorded across explosions. Only the grouping below keeps
    /// an entity from being hit twice in this one.
    /// </summary>
    public void Explode(Vector2 position, Vector2 impactNormal, CoreEntity source)
    {
        HashSet<CoreEntity> immuneEntities = null;
        Explode(position, impactNormal, source, ref immuneEntities);
    }

    /// <summary>
    /// Passing a set lets several explosions share it. Every entity given a hit is added, and later
    /// explosions using the same set skip it.
    /// </summary>
    public void Explode(Vector2 position, Vector2 impactNormal, CoreEntity source, ref HashSet<CoreEntity> immuneEntities)
    {
        if (UseAbsoluteImpactNormalY)
        {
            impactNormal.y = Mathf.Abs(impactNormal.y);
        }
        // The centre is pushed off the surface by the ray radius plus the skin width. With
        // RayWidth 0.2, that is 0.21 along the normal.
        Vector2 explosionCenter = position + impactNormal * (RayWidth + EXPLOSION_SKINWIDTH);
        GetHitObjects(explosionCenter, source, ref cached_HitProxies, ref cached_EnvironmentRGBDs);

        CachedDamage = Damage.Damage;
        CachedKnockback = Damage.KnockbackPower;

        // Grouping by health component merges several proxies of one entity, so each entity is
        // damaged at most once per explosion.
        var dict = cached_HitProxies.GroupBy(hitproxy => hitproxy.Key.HealthComponent);
        foreach (var group in dict)
        {
            // we'll allow skip of the source from being damaged if they are immune
            if (!SourceIsImmune || source != group.Key.CoreEntity)
            {
                // skip entities already damaged
                if (immuneEntities == null || !immuneEntities.Contains(group.Key.CoreEntity))
                {
                    // Without OnlyAffectOtherTeams, the target's team must match the TeamFilter
                    // bitmask. With it, targets on the source's team are skipped, except the
                    // source itself, which SourceIsImmune governs.
                    if (!OnlyAffectOtherTeams && !group.Key.CoreEntity.EntityTeam.CompareBitmask(TeamFilter))
                        continue;
                    if (OnlyAffectOtherTeams && source && source != group.Key.CoreEntity && source.EntityTeam == group.Key.CoreEntity.EntityTeam)
                        continue;

                    // pick highest weakpoint value to ensure that weakpoints are hit
                    HealthComponentProxy maxDamageMultiplierProxy = null;
                    // If no proxy scores above zero, none is chosen, and the entity is neither
                    // damaged nor added to the immunity set.
                    float maxDamageMultiplier = 0f;
                    Vector2 totalDirectionalHit = Vector2.zero;
                    int totalHits = 0;
                    float shortestDistance = float.MaxValue;
                    foreach (var cached_hitproxy in group)
                    {
                        var totalMultiplier = cached_hitproxy.Key.DamageTakenMultipliers[Damage.DamageType] * (cached_hitproxy.Key.WeakPoint ? Damage.WeakPointDamageMultiplier : 1f);
                        if (totalMultiplier > maxDamageMultiplier)
                        {
                            maxDamageMultiplier = totalMultiplier;
                            maxDamageMultiplierProxy = cached_hitproxy.Key;
                        }
                        totalDirectionalHit += cached_hitproxy.Value.TotalDirectionalHit;
                        totalHits += cached_hitproxy.Value.TotalHits;
                        if (cached_hitproxy.Value.ShortestDistance < shortestDistance)
                        {
                            shortestDistance = cached_hitproxy.Value.ShortestDistance;
                        }
                    }

                    if (maxDamageMultiplierProxy != null)
                    {
                        // Falloff uses the nearest ray hit. With Radius 4 and distance 2, t is
                        // 0.5, so damage 10 with a multiplier of 0.5 becomes Lerp(10, 5, 0.5) =
                        // 7.5. A target at or past the radius gets the full reduction.
                        float t = Mathf.Clamp01(shortestDistance / Radius);
                        Damage.Damage = Mathf.Lerp(CachedDamage, CachedDamage * MaxRangeEfficiencyMultiplier, t);
                        Damage.KnockbackPower = Mathf.Lerp(CachedKnockback, CachedKnockback * MaxRangeEfficiencyMultiplier, t);

                        // This averages the directions of the rays that hit and normalises the
                        // result. Rays at 0 and 90 degrees give about (0.71, 0.71).
                        Vector2 directionalForce = (totalDirectionalHit / totalHits).normalized;

                        if (DrawDebug)
                        {
                            if (maxDamageMultiplierProxy.GetComponent<Rigidbody2D>())
                            {
                                Debug.DrawLine(position, maxDamageMultiplierProxy.GetComponent<Rigidbody2D>().centerOfMass, Color.blue, 2f);
                            }
                            else
                            {
                                Debug.DrawLine(position, maxDamageMultiplierProxy.transform.position, Color.blue, 2f);
                            }
                        }

                        // The hit goes through the ownership check in DamageDescription. The
                        // entity is added to the immunity set below whether or not this client
                        // applied it.
                        Damage.Hit(maxDamageMultiplierProxy, source, directionalForce);

                        // add the entity to already attacked entities
                        if (immuneEntities != null)
                        {
                            immuneEntities.Add(maxDamageMultiplierProxy.HealthComponent.CoreEntity);
                        }
                    }

                    // Restoring the values here means the next target and the rigidbody pass both
                    // start from the configured numbers.
                    Damage.Damage = CachedDamage;
                    Damage.KnockbackPower = CachedKnockback;
                }
            }
        }

        // This loop covers every rigidbody any ray touched, including those of entities damaged
        // above, and it uses the unscaled knockback.
        foreach (var pair in cached_EnvironmentRGBDs)
        {
            float t = Mathf.Clamp01(pair.Value.ShortestDistance / Radius);
            Vector2 totalForce = pair.Value.TotalDirectionalHit / pair.Value.TotalHits;
            // Strength fades linearly to zero at the radius. With t 0.25, the unit direction is
            // scaled by 0.75.
            totalForce = totalForce.normalized * (1 - t);
            if (!pair.Key.isKinematic)
            {
                pair.Key.AddForce(totalForce * Damage.KnockbackPower, ForceMode2D.Impulse);
            }
            if (pair.Key.GetComponent<EnvironmentDestructable>())
            {
                if (!(totalForce.Equals(Vector2.zero)))
                {
                    pair.Key.GetComponent<EnvironmentDestructable>().TryDestroy(totalForce * Damage.KnockbackPower);
                }
                else
                {
                    // When the directions cancel or the body lies at the radius, destruction is
                    // still tried, using a rightward vector at full knockback.
                    pair.Key.GetComponent<EnvironmentDestructable>().TryDestroy(new Vector2(1, 0) * Damage.KnockbackPower);
                }
            }

            if (DrawDebug)
            {
                Debug.DrawLine(position, pair.Key.centerOfMass, Color.white, 2f);
            }
        }

        if (GameCamera.IsWithinCameraBounds(position, -Radius * 2f))
        {
            // Without knockback, the shake uses a base power of 1. With knockback 10 and the
            // default multipliers, the duration is 0.15 and the intensity is 0.7.
            float knockbackPow = (Damage.HasKnockBack) ? Damage.KnockbackPower : 1f;
            GameCamera.Shake(knockbackPow * ExplosionScreenshakeDurationMultiplier, knockbackPow * ExplosionScreenshakeIntensityMultiplier, 0f, knockbackPow * ExplosionScreenshakeDurationMultiplier);
        }

        ExplosionFX.SpawnFX((Vector3)position, Quaternion.LookRotation(Vector3.forward, impactNormal), null);
    }

    public void GetHitObjects(Vector2 position, CoreEntity source, ref Dictionary<HealthComponentProxy, CombinedHitDescription> hitProxies, ref Dictionary<Rigidbody2D, CombinedHitDescription> environmentRGBDs)
    {
        // Both dictionaries are cleared first because Explode passes the shared static caches,
        // which still hold the previous explosion's results.
        hitProxies.Clear();
        environmentRGBDs.Clear();

        ExplodeRaycast(position, Radius, RayWidth, Raycount, ref hitProxies, ref environmentRGBDs);
    }

    private void ExplodeRaycast(Vector2 center, float radius, float rayWidth, int rayCount, ref Dictionary<HealthComponentProxy, CombinedHitDescription> hitProxies, ref Dictionary<Rigidbody2D, CombinedHitDescription> environmentRGBDs)
    {
        // The rays are evenly spaced around the circle. With 16 rays they sit 22.5 degrees apart.
        float radiansPerStep = Mathf.PI * 2f / rayCount;

        for (int s = 0; s < rayCount; s++)
        {
            ExplodeRay(center, new Vector2(Mathf.Cos(radiansPerStep * s), Mathf.Sin(radiansPerStep * s)), radius, rayWidth, ref hitProxies, ref environmentRGBDs);
        }

        if (DrawDebug)
        {
            DebugDrawer.DrawEllipse(center, radius, radius, 32, Color.red, 1.0f);
        }
    }

    private void ExplodeRay(Vector2 center, Vector2 direction, float distance, float rayWidth, ref Dictionary<HealthComponentProxy, CombinedHitDescription> hitProxies, ref Dictionary<Rigidbody2D, CombinedHitDescription> environmentRGBDs)
    {
        // apply small offset forwards as to still catch raycast even if the radius is 0
        // as well as ignore entities directly on the edge
        center += (EXPLOSION_SKINWIDTH + rayWidth) * direction;
        distance -= EXPLOSION_SKINWIDTH + rayWidth;

        // Cast results are ordered by distance. The penetration and impassable checks below
        // therefore act on what lies beyond a blocker along this ray.
        int count = Physics2D.CircleCastNonAlloc(center, rayWidth, direction, _explosionHits, distance, PhysicsDefines.GetTeamMeleeLayerCollisionMask(EntityTeam.ET_TEAM_0_Environment));

        // The set is cleared per ray, so a blocker stops only the ray that reached it.
        _penetrationBlockedHitEntities.Clear();

        for (var i = 0; i < count; i++)
        {
            var hit = _explosionHits[i];
            HealthComponentProxy hitProxy = hit.collider.GetComponent<HealthComponentProxy>();
            if (hitProxy)
            {
                // skip if CoreEntity blocks penetration
                if (_penetrationBlockedHitEntities.Contains(hitProxy.HealthComponent.CoreEntity))
                    continue;

                // The blocking proxy itself is still recorded. Proxies of the same entity farther
                // along this ray are skipped, and so are their rigidbodies.
                if (!hitProxy.CanBePenetrated)
                {
                    _penetrationBlockedHitEntities.Add(hitProxy.HealthComponent.CoreEntity);
                }

                // Each ray reaching a proxy adds one hit and its direction. A proxy struck by 4 of
                // 16 rays ends with TotalHits 4.
                if (hitProxies.ContainsKey(hitProxy))
                {
                    hitProxies[hitProxy].TotalHits++;
                    hitProxies[hitProxy].TotalDirectionalHit += direction;
                    if (hit.distance < hitProxies[hitProxy].ShortestDistance)
                    {
                        hitProxies[hitProxy].ShortestDistance = hit.distance;
                    }
                }
                else
                {
                    hitProxies[hitProxy] = new CombinedHitDescription()
                    {
                        TotalHits = 1,
                        TotalDirectionalHit = direction,
                        ShortestDistance = hit.distance
                    };
                }
            }
            if (hit.rigidbody)
            {
                if (environmentRGBDs.ContainsKey(hit.rigidbody))
                {
                    environmentRGBDs[hit.rigidbody].TotalHits++;
                    environmentRGBDs[hit.rigidbody].TotalDirectionalHit += direction;
                    if (hit.distance < environmentRGBDs[hit.rigidbody].ShortestDistance)
                    {
                        environmentRGBDs[hit.rigidbody].ShortestDistance = hit.distance;
                    }
                }
                else
                {
                    environmentRGBDs[hit.rigidbody] = new CombinedHitDescription()
                    {
                        TotalHits = 1,
                        TotalDirectionalHit = direction,
                        ShortestDistance = hit.distance
                    };
                }
            }

            // An impassable collider ends the ray after its own hit is recorded, so this ray
            // reaches nothing behind it.
            if (hit.collider.gameObject.layer == PhysicsDefines.ImpassableLayer)
            {
                if (DrawDebug)
                {
                    DebugDrawer.DrawCircleCast(center, direction, hit.distance, rayWidth, Color.red, 1.0f);
                }
                return;
            }
        }
        if (DrawDebug)
        {
            DebugDrawer.DrawCircleCast(center, direction, distance, rayWidth, Color.red, 1.0f);
        }
    }
}
