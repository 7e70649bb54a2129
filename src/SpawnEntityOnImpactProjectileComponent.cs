/*
 * On the owner's local client, spawns a networked entity at each impact of the parent projectile.
 * The entity is placed at the impact point or at this transform, and rotated to the impact normal,
 * this transform's heading, or zero. The handler is subscribed inside SetOwner, so nothing spawns
 * before an owner is set.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using Photon.Pun;

public class SpawnEntityOnImpactProjectileComponent : ProjectileSubComponent
{
    [Header("Spawn position settings")] 
    public SpawnPositionMethodEnum SpawnPositionMethod;
    public SpawnPositionMethodEnum SpawnRotationMethod;

    public CoreEntity EntityToSpawn;

    public override void SetOwner(CoreEntity newOwner, Weapon weapon)
    {
        base.SetOwner(newOwner, weapon);

        if (!Owner.IsLocal)
        {
            return;
        }
        
        _projectileSelf.OnImpact += (impactedProxy, impactSource, impactPos, impactNormal, surfaceType, hitLayer) =>
        {
            Vector2 impactPosition = SpawnPositionMethod switch
            {
                SpawnPositionMethodEnum.Impact => impactPos,
                _ => transform.position,
            };

            float angle = 0.0f;
            angle = SpawnRotationMethod switch
            {
                SpawnPositionMethodEnum.Impact => Mathf.Acos(impactNormal.x) * Mathf.Rad2Deg * (impactNormal.y < 0.0f ? -1 : 1),
                SpawnPositionMethodEnum.Transform => Mathf.Acos(transform.right.x) * Mathf.Rad2Deg *
                                                     (transform.right.y < 0.0f ? -1 : 1),
                _ => angle
            };

            var data = EntitySubComponent.CreateInitData(Owner.EntityTeam, null, false, -1);

            GGWPUNUtility.PUNInstantiate(EntityToSpawn, impactPosition, Quaternion.Euler(0,0, angle), data: data);
        };
    }
}
