/*
 * Ragdoll kept in a list capped at ten. It is cleaned up when its lifetime ends, when it is
 * evicted, or when its root body fails the camera-bounds check with the negated
 * OffScreenDistanceToCleanUp as margin. Cleanup blends the skeleton to transparent white over
 * RagdollFadeOut seconds and passes that color to OnRagdollCleanup. The object is destroyed once
 * alpha reaches 0.01 or below, or at once without a color controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Object Pools
public class RagdollPool : AbstractObjectPool
{
    public delegate void RagdollCleanupEvent(Color fadeColor);

    public RagdollCleanupEvent OnRagdollCleanup;

    public float RagdollFadeOut = 1f;
    public float OffScreenDistanceToCleanUp = 10f;

    protected const int RAGDOLL_POOL_SIZE = 10;
    protected CustomSkeletonRagdoll _skeletonRagdoll;

    protected static List<AbstractObjectPool> ragdollPool = new List<AbstractObjectPool>();

    private void Awake()
    {
        _skeletonRagdoll = GetComponent<CustomSkeletonRagdoll>();
    }

    protected override int GetPoolSize()
    {
        return RAGDOLL_POOL_SIZE;
    }

    private void Update()
    {
        if (!isRegistered) return;

        // A missing ragdoll or root rigidbody also triggers cleanup, so it is removed rather than
        // checked forever.
        if (!_skeletonRagdoll || !_skeletonRagdoll.RootRigidBody ||
            !GameCamera.IsWithinCameraBounds(_skeletonRagdoll.RootRigidBody.position, -OffScreenDistanceToCleanUp))
            CleanUpObject(false);
    }

    public override void CleanUpObject(bool isOnDestroy)
    {
        base.CleanUpObject(isOnDestroy);

        // Destroying through unity automatically, no extra handling needed from us
        if (isOnDestroy) return;

        var skeletonColorController = GetComponent<SkeletonColorController>();

        if (skeletonColorController)
        {
            var newCol = new Color(1, 1, 1, 0);
            skeletonColorController.BlendToColor(newCol, RagdollFadeOut);
            // The coroutine polls the alpha that BlendToColor drives, so destruction follows the
            // blend rather than a fixed timer.
            StartCoroutine(DestroyWhenFullyFadedOut());
            OnRagdollCleanup?.Invoke(newCol);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    protected override ref List<AbstractObjectPool> GetObjectPool()
    {
        return ref ragdollPool;
    }

    protected IEnumerator DestroyWhenFullyFadedOut()
    {
        var skeletonColorController = GetComponent<SkeletonColorController>();

        // allow it to not to be fully faded out
        while (skeletonColorController.Alpha > 0.01f)
            yield return null;

        Destroy(gameObject);
    }
}
