/*
 * Each client update, aims a target transform along the entity's physics velocity. It can mirror
 * the entity horizontally to face that way, and keeps the y scale positive while grounded. The
 * target's starting local rotation is kept as an offset for the aim.
 */
using UnityEngine;

[RequireComponent(typeof(PhysicsComponent))]
public class RotateTowardsVelocity : EntitySubComponent
{
    public Transform TargetTransformToRotate;

    public bool FlipOnNegativeVelocity = true;

    protected Quaternion _startRotation;

    protected override void PreStartClient()
    {
        base.PreStartClient();

        if (!TargetTransformToRotate)
        {
            // With no target set, the component turns itself off and never runs its update.
            enabled = false;
            return;
        }

        _startRotation = TargetTransformToRotate.localRotation;
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();

        Vector2 velocity = PhysicsComponent.GetVelocity(true);

        // When velocity is zero, the last facing and aim are kept.
        if (velocity == Vector2.zero)
            return;

        // Flip the character
        if (FlipOnNegativeVelocity)
        {
            Vector3 scale = transform.localScale;
            // Mathf.Sign returns 1 for zero, so purely vertical movement faces right.
            scale.x = Mathf.Sign(velocity.x) * Mathf.Abs(scale.x);
            transform.localScale = scale;
        }

        // While grounded make sure we're always the right way up
        if (PhysicsComponent.Grounded)
        {
            Vector3 scale = transform.localScale;
            scale.y = Mathf.Abs(scale.y);
            transform.localScale = scale;
        }

        // For example, with an identity start rotation, a velocity of (0,3) points the target's
        // right axis straight up.
        TargetTransformToRotate.right = _startRotation * (Vector3)velocity.normalized;
    }
}
