/*
 * Each physics step pushes a rigidbody around Pivot along the tangent of the line from Pivot, in
 * the direction held by _forceRight. An impassable trigger or any solid collision reverses that
 * direction and tilts it by a random angle up to MaxAngleOffset. While contact lasts, the body is
 * stopped and kicked off again every step.
 */
using UnityEngine;

public class SplattaShellMotor : MonoBehaviour
{
    public GameObject Pivot;
    public float MotorForce = 200f;
    public float KickoffForce = 1;
    public float MaxAngleOffset = 20f;

    protected Rigidbody2D _rgbd2D;
    protected Quaternion _rotationOffset = Quaternion.identity;

    protected bool _forceRight = true;

    private void Awake()
    {
        _rgbd2D = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        _rgbd2D.AddForce(ForceDirection() * MotorForce, ForceMode2D.Force);
        DebugDrawer.DrawArrow(transform.position, (Vector2) transform.position + ForceDirection(), Color.blue, 0.1f, 0);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer != PhysicsDefines.ImpassableLayer)
        {
            return;
        }

        _forceRight = !_forceRight;
        // Tilt is negative degrees when pushing right, positive otherwise.
        _rotationOffset = Quaternion.Euler(0, 0, (_forceRight ? -1 : 1) * UnityEngine.Random.Range(0, MaxAngleOffset));

        _rgbd2D.velocity = Vector2.zero;
        _rgbd2D.AddForce(ForceDirection() * MotorForce, ForceMode2D.Force);
    }


    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.layer != PhysicsDefines.ImpassableLayer)
        {
            return;
        }

        _rgbd2D.velocity = Vector2.zero;
        _rgbd2D.AddForce(ForceDirection() * KickoffForce, ForceMode2D.Impulse);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        _forceRight = !_forceRight;
        _rotationOffset = Quaternion.Euler(0, 0, (_forceRight ? -1 : 1) * UnityEngine.Random.Range(0, MaxAngleOffset));

        _rgbd2D.velocity = Vector2.zero;
        _rgbd2D.AddForce(collision.GetContact(0).normal * MotorForce, ForceMode2D.Force);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        _rgbd2D.velocity = Vector2.zero;
        _rgbd2D.AddForce(collision.GetContact(0).normal * KickoffForce, ForceMode2D.Impulse);
    }

    /// <summary>
    /// Rotates the pivot-to-body direction by -90 degrees: dir (1,0) gives (0,-1), flipped to (0,1)
    /// when _forceRight is false, then turned by the tilt.
    /// </summary>
    private Vector2 ForceDirection()
    {
        Vector2 dir = (transform.position - Pivot.transform.position).normalized;

        Vector2 forceDirection = new Vector2(dir.y, -dir.x);

        if(_forceRight == false)
        {
            forceDirection *= -1;
        }

        return _rotationOffset * forceDirection;
    }
}
