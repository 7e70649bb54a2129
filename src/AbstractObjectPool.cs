/*
 * Base for scene objects kept in a capped shared list: each subclass supplies its own static list,
 * RegisterObject (run from Start when RegisterOnStart is set) appends the instance and starts a
 * MaxLifetime timer, and CleanUpObject takes it back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Object Pools
public abstract class AbstractObjectPool : MonoBehaviour
{
    public bool RegisterOnStart = true;
    public float MaxLifetime = 3;
    protected bool isRegistered;

    protected const int DEFAULT_POOL_SIZE = 50;

    protected abstract ref List<AbstractObjectPool> GetObjectPool();

    private void Start()
    {
        if (RegisterOnStart) RegisterObject();
    }

    protected virtual int GetPoolSize()
    {
        return DEFAULT_POOL_SIZE;
    }

    public virtual void RegisterObject()
    {
        if (isRegistered) return;

        isRegistered = true;
        GetObjectPool().Add(this);

        // With the default size of 50, registering a 51st entry cleans up the first (oldest) one,
        // which removes it from the list.
        if(GetObjectPool().Count > GetPoolSize())
            GetObjectPool().First().CleanUpObject(false);

        StartCoroutine(LifetimeTracker());
    }

    private IEnumerator LifetimeTracker()
    {
        yield return new WaitForSeconds(MaxLifetime);
        CleanUpObject(false);
    }

    public virtual void CleanUpObject(bool isOnDestroy)
    {
        // The flag stops a second removal when the timer, eviction and OnDestroy each reach here.
        if (!isRegistered) return;
        isRegistered = false;

        GetObjectPool().Remove(this);
    }

    private void OnDestroy()
    {
        if (isRegistered) CleanUpObject(true);
    }
}
