/*
 * Pulls the entity toward an origin point. StartPull sets Pulled and applies a first push, then
 * each UpdatePullForce applies the offset to the origin times force times frame time.
 */
using UnityEngine;

public class PullableComponent : EntitySubComponent {
    public bool Pulled = false;
    protected Vector2 _pullForce = Vector2.zero;

    public void UpdatePullForce(Vector2 origin, float force) {
        _pullForce = (origin - (Vector2)transform.position) * force;
        PhysicsComponent.ApplyForce(_pullForce * Time.deltaTime);
    }

    public void StartPull(Vector3 pullOrigin, float force) {
        Pulled = true;
        UpdatePullForce(pullOrigin, force);
    }

    public void StopPull() {
        Pulled = false;
    }
}
