/*
 * Decal that joins the shared decal list and, once cleaned up by timer or eviction, fades its
 * SpriteRenderer alpha to zero over FadeOutTime seconds and then destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Object Pools
[RequireComponent(typeof(SpriteRenderer))]
public class DecalPool : AbstractObjectPool
{
    public float FadeOutTime = 1.0f; // default is 1 second

    protected float _initialAlpha;
    protected float _fadeOutStartTimestamp;

    protected static List<AbstractObjectPool> _decalPool = new List<AbstractObjectPool>();

    protected override ref List<AbstractObjectPool> GetObjectPool()
    {
        return ref _decalPool;
    }

    public override void CleanUpObject(bool isOnDestroy)
    {
        base.CleanUpObject(isOnDestroy);

        // Destroying through unity automatically, no extra handling needed from us
        if (isOnDestroy) return;

        StartCoroutine(DestroyWhenFullyFadedOut());
    }

    protected IEnumerator DestroyWhenFullyFadedOut()
    {
        var renderer = GetComponent<SpriteRenderer>();
        var color = renderer.color;

        _fadeOutStartTimestamp = Time.time;
        _initialAlpha = color.a;

        while (color.a > 0.00f)
        {
            // Alpha falls linearly from its starting value: with FadeOutTime 1 and a start alpha
            // of 0.8, half a second in gives 0.4, and past the end it turns negative, which ends
            // the loop.
            color.a = (1f - (Time.time - _fadeOutStartTimestamp) / FadeOutTime) * _initialAlpha;
            renderer.color = color;
            yield return null;
        }

        Destroy(gameObject);
    }
}
