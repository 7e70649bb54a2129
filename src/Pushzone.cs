/*
 * Pushes or pulls entities with a physics component on each frame they stay inside. In point mode
 * the force points along the line from the force centre to the entity. Otherwise it uses a fixed
 * angle, and the distance to the centre only affects falloff. The strength fades linearly to zero
 * at FallOffDistance when that is positive.
 */
using UnityEngine;

public class Pushzone : EntityTrigger
{
    [Header("Push settings")]
    [Tooltip("If true, the Force Point will be used to indicate where the force is coming from")]
    public bool PointDirection;
    [Tooltip("If true, the distance between the player and the point will be used to calculate the strength")]
    public float FallOffDistance = 5;
    [Tooltip("With this we can flip the force direction (Pulls towards the Force Point if point direction is selected)")]
    public bool PushInward = false;
    [Tooltip("If it is a non point direction push zone, this is the strength everywhere")]
    public float PushForce;
    [Range(-180f, 180f)]
    public float ForceDirection;

    [Tooltip("You can use this to enable or disable the zone")]
    public bool Active = true;
    
    [Tooltip("This is the center used by Point direction push zones (local)")]
    public Vector2 ForceCenter = Vector2.one;

    protected override void TriggerStayed(CoreEntity entity)
    {
        if (Active && entity.HasPhysicsComponent)
        {
            PhysicsComponent phys = entity.PhysicsComponent;
            // The entity's position is passed in as the point the force is worked out for.
            Vector2 force = CalculateForce(entity.transform.position) * Time.deltaTime;
            phys.ApplyForce(force);
        }
    }

    private void OnDrawGizmos()
    {
        if (PointDirection)
        {
            // In point mode the sphere's radius shows PushForce, not a distance.
            Gizmos.DrawWireSphere(GetWorldSpaceForceCenter(), PushForce);
        }
        else
        {
            Gizmos.DrawRay(GetWorldSpaceForceCenter(), GetForceDirection() * PushForce);
        }

        if (FallOffDistance > 0)
        {
            Gizmos.DrawWireSphere(GetWorldSpaceForceCenter(), FallOffDistance);
        }
    }

    //Used to calculate the applied force vector to cause pushing or pulling
    private Vector2 CalculateForce(Vector2 centerPoint)
    {
        Vector2 dir = centerPoint - GetWorldSpaceForceCenter();

        if (!PointDirection)
        {
            // In directional mode the direction is replaced, but the distance is kept so falloff
            // still applies.
            dir = GetForceDirection() * dir.magnitude;
        }

        if (FallOffDistance > 0)
        {
            if (dir.magnitude > FallOffDistance)
            {
                return Vector2.zero;
            }
            // With FallOffDistance 5, a distance of 2 and PushForce 10, the strength is 0.6 and
            // the force is 6.
            float strength = Mathf.Max(1.0f - dir.magnitude / FallOffDistance, 0.0f);
            dir = dir.normalized * strength;
        }
        else
        {
            // With no falloff the force is the full PushForce. At the exact centre the vector is
            // zero and stays zero.
            dir.Normalize();
        }

        if (PushInward)
        {
            dir = -dir;
        }

        return dir * PushForce;
    }

    private Vector2 GetWorldSpaceForceCenter()
    {
        return ((Vector2)transform.position + ForceCenter);
    }

    private Vector2 GetForceDirection()
    {
        // The angle rotates up anticlockwise: 0 gives (0,1) and 90 gives (-1,0).
        return Quaternion.Euler(0.0f, 0.0f, ForceDirection) * Vector2.up;
    }
}
