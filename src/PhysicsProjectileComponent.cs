/*
 * Networked projectile moved by a PhysicsComponent: Launch places it and applies the given
 * velocity as a force.
 */
using UnityEngine;

public class PhysicsProjectileComponent : NetworkedProjectileComponent
{
    protected PhysicsComponent _physics;

    protected override void Awake()
    {
        base.Awake();
        _physics = GetComponent<PhysicsComponent>();
    }

    public virtual void Launch(Vector2 pos, Vector2 velocity)
    {
        transform.position = pos;
        _physics?.ApplyForce(velocity);
    }
}
