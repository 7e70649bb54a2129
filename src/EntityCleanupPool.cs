/*
 * Removes entities that stay far from every tagged player. Each frame it measures 2D distance to
 * team-one players tagged Player. Once the entity has been out of DistanceToCleanup range for
 * longer than MaxLifetime seconds, CleanUpObject takes it off the shared list and kills it through
 * its health component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Object Pools
public class EntityCleanupPool : AbstractObjectPool
{
    protected const int ENTITY_POOL_SIZE = 20;
    public bool Verbose;

    public float DistanceToCleanup = 100;
    public float FadeOutTime = 1f;

    protected CoreEntity _entity;
    protected bool _outOfSafeArea;
    protected float _leftSafeAreaTimeStamp;

    protected float _currentSqrDist; // instead of recreating it
    protected float _sqrDistToCleanup;

    protected static List<AbstractObjectPool> entityCleanupPool = new List<AbstractObjectPool>();

    private void Awake()
    {
        _entity = GetComponent<CoreEntity>();
        // Squared once here so Update compares squared magnitudes without a square root; later
        // edits to DistanceToCleanup are not picked up.
        _sqrDistToCleanup = DistanceToCleanup * DistanceToCleanup;
    }

    protected override int GetPoolSize()
    {
        return ENTITY_POOL_SIZE;
    }

    public override void RegisterObject()
    {
        // Replaces the base registration entirely: no size cap and no lifetime coroutine, so
        // MaxLifetime only serves below as the out-of-range grace period.
        isRegistered = true;
        GetObjectPool().Add(this);
    }

    protected void Update()
    {
        if (!isRegistered) return;
        // With no players at all the entity is left alone rather than counted as out of range.
        if (CoreEntity.All[EntityTeam.ET_TEAM_1_Players].Count == 0) return;

        foreach (var player in CoreEntity.All[EntityTeam.ET_TEAM_1_Players])
        {
            // Only use this logic if player tag exists
            if (player.HasTag("Player"))
            {
                var thisTransform = transform;

                // The Vector2 cast drops z, so only x and y separation counts.
                _currentSqrDist = ((Vector2)(thisTransform.position - player.transform.position)).sqrMagnitude;
                if (_currentSqrDist < _sqrDistToCleanup)
                {
                    _outOfSafeArea = false;
                    return;
                }
            }
        }

        // Update to only remove entities when they leave in the player's bounds
        if (!_outOfSafeArea)
        {
            // Example: leaving range at time 10 with MaxLifetime 3 triggers cleanup on the first
            // frame after 13, unless a player comes back in range and clears the flag first.
            _outOfSafeArea = true;
            _leftSafeAreaTimeStamp = Time.time;
        }
        else if (_leftSafeAreaTimeStamp + MaxLifetime < Time.time)
        {
            CleanUpObject(false);
        }
    }

    public override void CleanUpObject(bool isOnDestroy)
    {
        base.CleanUpObject(isOnDestroy);

        // Destroying through unity automatically, no extra handling needed from us
        if (isOnDestroy) return;

        _entity.HealthComponent.Kill(EDamageType.EDT_Physical);
    }

    protected IEnumerator DestroyWhenFullyFadedOut()
    {
        var skeletonColorController = GetComponent<SkeletonColorController>();

        // allow it to not to be fully faded out
        while (skeletonColorController.Alpha > 0.01)
            yield return null;

        _entity.HealthComponent.Kill(EDamageType.EDT_Physical);
    }

    protected override ref List<AbstractObjectPool> GetObjectPool()
    {
        return ref entityCleanupPool;
    }

    protected void LogVerbose(string message)
    {
        if (Verbose) Debug.Log(message);
    }
}
