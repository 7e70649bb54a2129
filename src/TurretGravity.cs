using UnityEngine;

public class TurretGravity : MonoBehaviour
{
    private RaycastHit2D _hit;

    public Vector2 _offset = new Vector2(0f, 0.75f);

    private Vector2 _friction = new Vector2(0.3f, 0.3f);
    private Vector2 _velocity; // direction * speed
    private Vector2 _deltaPos;
    private Vector2 _totalDeltaPos;
    private const float _raycastDistance = 20f;

    private void Start()
    {
        // The floor is sampled once, so floors that move or vanish later are ignored. No floor
        // within 20 units means it never moves.
        _hit = Physics2D.Raycast(transform.position, transform.up * -1, _raycastDistance, PhysicsDefines.GetFloorLayerMask());

    }

    void FixedUpdate()
    {

        // stop when _hit is the floor and the object is at the floor
        if (!_hit || _hit.collider == null || (_totalDeltaPos.sqrMagnitude > (_hit.distance - _offset.y) * (_hit.distance - _offset.y)))
        {
            return;
        }

        Vector2 dragForce;


        // Apply gravity
        // F = m * g * Ts; F = Force = weight*gravity, m = mass, g = gravity, Ts = deltatime

        dragForce = Physics2D.gravity * Time.fixedDeltaTime * _friction;
        ApplyForce(in dragForce);

        // Apply drag
        // F = -cv * Ts;
        dragForce = -_velocity * _friction;
        ApplyForce(in dragForce);

        // _deltaPos accumulates velocity and is then added to the total again, so the total grows
        // faster than the real position changes.
        _deltaPos += _velocity * Time.fixedDeltaTime;


        // Off floor
        _totalDeltaPos += _deltaPos;

        if (_totalDeltaPos.sqrMagnitude < (_hit.distance - _offset.y) * (_hit.distance - _offset.y))  // normal case
        {
            transform.position = new Vector2(transform.position.x + _deltaPos.x, transform.position.y + _deltaPos.y);
        }
        else
        {
            // On the last step the object snaps exactly onto the floor instead of overshooting.
            transform.position = _hit.point + _offset;       // Place object on the floor
        }

    }

    public void ApplyForce(in Vector2 force)
    {
        _velocity += force;
    }
}
