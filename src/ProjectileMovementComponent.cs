/*
 * Moves the projectile along its facing at Speed each physics step, through the Rigidbody2D when
 * there is one. The speed can be randomised and scaled down on each impact.
 */
using UnityEngine;

public class ProjectileMovementComponent : ProjectileSubComponent
{
    public float Speed = 40f;

    public bool RandomMovementSpeed;

    public float MinRandomMovementSpeed = 40f;
    public float MaxRandomMovementSpeed = 40f;

    public float ImpactSpeedFalloff = 1f;

    protected float _baseSpeed = -1f;

    private Rigidbody2D rgbd2D;
    protected override void Awake()
    {
        base.Awake();
        
        // _baseSpeed starts at -1 so the inspector Speed is captured once and can be restored by
        // ResetForReuse.
        if (_baseSpeed < 0)
        {
            _baseSpeed = Speed;
        }

        if (rgbd2D == null)
        {
            rgbd2D = GetComponent<Rigidbody2D>();
        }

        if (RandomMovementSpeed)
        {
            Speed = Random.Range(MinRandomMovementSpeed, MaxRandomMovementSpeed);
        }

        // The falloff handler is added only when it changes something. A falloff of 0.5 turns 40
        // into 20, then 10, on successive impacts.
        if (ImpactSpeedFalloff != 1f)
        {
            _projectileSelf.OnImpact += delegate (HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer)
            {
                Speed *= ImpactSpeedFalloff;
            };
        }
    }

    void FixedUpdate()
    {
        if (Speed != 0)
        {
            if (rgbd2D)
            {
                rgbd2D.MovePosition(rgbd2D.position + (Vector2)transform.right * Speed * Time.fixedDeltaTime);
            }
            else
            {
                // Without a Rigidbody2D, the same step is applied straight to the transform.
                transform.position += GetVelocity() * Time.fixedDeltaTime;
            }
        }
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();

        // Restores a speed lowered by impacts, either to a new random value or to the captured
        // base.
        if (RandomMovementSpeed)
        {
            Speed = Random.Range(MinRandomMovementSpeed, MaxRandomMovementSpeed);
        }

        else
        {
            Speed = _baseSpeed;
        }
    }

    public Vector3 GetVelocity()
    {
        return transform.right * Speed;
    }
}
