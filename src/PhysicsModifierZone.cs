/*
 * Changes the physics of entities inside the zone: it can override friction, multiply gravity and
 * add a fixed velocity. It registers these with the entity's PhysicsComponent on entry and removes
 * them on leaving. When the friction override is zero and the velocity is not, the velocity is
 * registered as frictionless speed instead. On leaving, that speed is taken away again and applied
 * as a force. Apart from this, the Unity trigger callbacks move every non-kinematic rigidbody
 * inside by the velocity, and give it an impulse on exit.
 */
using UnityEngine;

/// <summary>
/// This causes the player to change how they can move
/// </summary>
[DisallowMultipleComponent]
public class PhysicsModifierZone : EntityTrigger
{
    [Header("Object Physics modifiers")]
    [Tooltip("overrides the friction of the character with the environment.")]
    public Vector2 FrictionOverride = new Vector2(0, 0);

    public bool OverrideFriction = false;

    [Tooltip("Multiply the applied gravity by this value. This is cumulative with other gravity modifiers. 1.2 and 1.5 form a total multiplier of 1.7")]
    public Vector2 GravityModifier = new Vector2(1, 1);

    [Tooltip("Applies a fixed velocity to any physics objects that enters this zone, mainly useful for conveyor belt mechanics. If this is non-zero and friction is set to 0, this will be registered directly as frictionless speed")]
    public Vector2 AdditionalFixedVelocity = new Vector2(0, 0);

    protected override void TriggerEntered(CoreEntity entity)
    {
        if (entity.HasPhysicsComponent)
        {
            // With a friction override of (0,0) and a velocity of (2,0), this is true, and the
            // modifier gets a zero velocity so the speed is not counted twice.
            bool isFrictionless = FrictionOverride == Vector2.zero && AdditionalFixedVelocity != Vector2.zero;
            if (isFrictionless)
            {
                entity.PhysicsComponent.AddFrictionlessSpeed(AdditionalFixedVelocity);
            }
            entity.PhysicsComponent.AddPhysicsModifier(this, FrictionOverride, GravityModifier, isFrictionless ? Vector2.zero : AdditionalFixedVelocity, OverrideFriction);
        }
    }

    protected override void TriggerLeft(CoreEntity entity)
    {
        if (entity.HasPhysicsComponent)
        {
            if (FrictionOverride == Vector2.zero && AdditionalFixedVelocity != Vector2.zero)
            {
                entity.PhysicsComponent.ReduceFrictionlessSpeed(AdditionalFixedVelocity);
                // Applying the velocity as a force lets the entity keep its conveyor speed after
                // leaving.
                entity.PhysicsComponent.ApplyForce(AdditionalFixedVelocity);
            }

            entity.PhysicsComponent.RemovePhysicsModifier(this);
        }
    }

    protected void OnTriggerStay2D(Collider2D collision)
    {
        Rigidbody2D body = collision.attachedRigidbody;

        if (collision.attachedRigidbody && !body.isKinematic)
        {
            // The position is moved directly. Inside a physics callback Time.deltaTime gives the
            // fixed step, so (2,0) at 0.02 moves the body (0.04,0).
            collision.attachedRigidbody.position += AdditionalFixedVelocity * Time.deltaTime;
        }
    }

    protected override void OnTriggerExit2D(Collider2D collision)
    {
        base.OnTriggerExit2D(collision);

        Rigidbody2D body = collision.attachedRigidbody;

        if (collision.attachedRigidbody && !body.isKinematic)
        {
            // An impulse of the velocity vector changes the body's velocity by that vector divided
            // by its mass.
            collision.attachedRigidbody.AddForce(AdditionalFixedVelocity, ForceMode2D.Impulse);
        }
    }

    private void OnValidate()
    {
        if (gameObject.layer != PhysicsDefines.TriggerAllLayer)
        {
            gameObject.layer = PhysicsDefines.TriggerAllLayer;
        }

        if (!LocalOnly)
        {
            LocalOnly = true;
        }

        if (RequireAll)
        {
            RequireAll = false;
        }
    }
}
