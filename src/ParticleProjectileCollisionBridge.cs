/*
 * Forwards particle collisions to ParticleCollisionEvent only when the hit object itself has a
 * HealthComponentProxy; other hits are dropped.
 */
using FMODUnity;
using UnityEngine;

public class ParticleProjectileCollisionBridge : MonoBehaviour
{
    public delegate void ParticleCollision(HealthComponentProxy hitHealthProxy);
    public ParticleCollision ParticleCollisionEvent;
    protected void OnParticleCollision(GameObject other)
    {
        HealthComponentProxy proxy = other.GetComponent<HealthComponentProxy>();

        if(proxy)
        {
            ParticleCollisionEvent?.Invoke(proxy);
        }
    }
}
