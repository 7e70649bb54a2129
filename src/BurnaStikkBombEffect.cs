using UnityEngine;

public class BurnaStikkBombEffect : StikkBombEffect
{
    [SerializeField]
    protected GameObject _fireParticleEffect;
    protected override void OnExplodeEffect(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer)
    {
        if (photonView.IsMine)
        {
            // The fire is placed where a downward ray from the impact meets impassable ground.
            // With no such ground, the fire is placed at the impact itself.
            var hit = Physics2D.Raycast(impactPos, Vector2.down, float.PositiveInfinity, PhysicsDefines.ImpassableLayerOnlyMask);
            // Only the owning client spawns the networked fire, so it is not spawned once per
            // client.
            var newParticleEffect = GGWPUNUtility.PUNInstantiate(_fireParticleEffect, hit.collider != null ? hit.point : impactPos, _fireParticleEffect.transform.rotation);
            var particleEffectDamage = newParticleEffect.GetComponent<ParticleEffectDamage>();
            // Fire can damage every team, the thrower's included.
            particleEffectDamage.SetOwner(_stikkbombProjectile.Owner, PhysicsDefines.GetAllTeamsLayerMask());
        }
    }
}
