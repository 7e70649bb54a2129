/*
 * Scatters physics projectiles from each impact point. The handler added in Awake instantiates the
 * configured number of cluster bombs over the network and launches each with a random velocity.
 */
using UnityEngine;

public class SpawnPhysicsProjectilesOnImpactProjectileComponent : ProjectileSubComponent
{
    [SerializeField]
    protected GameObject _clusterBomb;
    [SerializeField]
    protected int _amtNewExplosions = 5;
    [SerializeField]
    protected float _minVelocity;
    [SerializeField]
    protected float _maxVelocity;
    [SerializeField]
    protected Vector2 _dirMinClamp = -Vector2.one;
    [SerializeField]
    protected Vector2 _dirMaxClamp = Vector2.one;

    protected override void Awake()
    {
        base.Awake();

        _projectileSelf.OnImpact += (impactedProxy, impactSource, impactPos, impactNormal, surfaceType, hitLayer) =>
        {
            for (int i = 0; i < _amtNewExplosions; i++)
            {
                SpawnClusterBomb(impactPos);
            }
        };
    }

    protected void SpawnClusterBomb(Vector2 startPos)
    {
        var proj = GGWPUNUtility.PUNInstantiate(_clusterBomb, startPos, Quaternion.identity);

        var velMagnitude = Random.Range(_minVelocity, _maxVelocity);
        // Each axis is sampled separately between the clamps and then scaled by one random speed;
        // a direction (0.5,-1) with speed 8 launches at (4,-8).
        var randVec = new Vector2(Random.Range(_dirMinClamp.x, _dirMaxClamp.x), Random.Range(_dirMinClamp.y, _dirMaxClamp.y));

        var physicsProj = proj.GetComponent<PhysicsProjectileComponent>();

        physicsProj.Launch(startPos, randVec * velMagnitude);
    }
}
