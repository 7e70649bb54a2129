/*
 * Physics prop that, once cleaned up, fades its sprite out over FadeOutTime seconds and destroys
 * itself, while detaching its child particle systems so they outlive it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Object Pools
[RequireComponent(typeof(SpriteRenderer))]
public class EnvironmentalPhysicsObjectPool : AbstractObjectPool
{
    public float FadeOutTime = 1.0f; // default is 1 second
    protected static List<AbstractObjectPool> physicsObjectPool = new List<AbstractObjectPool>();

    public override void CleanUpObject(bool isOnDestroy)
    {
        base.CleanUpObject(isOnDestroy);

        // Destroying through unity automatically, no extra handling needed from us
        if (isOnDestroy) return;

        StartCoroutine(FadeOutAndDestroy());

        foreach (var ps in GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
            // Unparenting keeps the stopped emitters from being destroyed with this object; a
            // ParticleAutoDestroy is attached to any that lack one.
            ps.transform.parent = null;
            if (!ps.GetComponent<ParticleAutoDestroy>())
            {
                ps.gameObject.AddComponent<ParticleAutoDestroy>();
            }
        }
    }

    private IEnumerator FadeOutAndDestroy()
    {
        var startTime = Time.time;

        while (Time.time < startTime + FadeOutTime)
        {
            // Alpha goes from 1 to 0 across the fade; the RGB comes from the Renderer's material
            // color while the result is written to the SpriteRenderer color.
            var alpha = 1f - Mathf.Clamp01((Time.time - startTime) / FadeOutTime);
            var color = GetComponent<Renderer>().material.color;
            color.a = alpha;
            GetComponent<SpriteRenderer>().color = color;
            yield return null;
        }

        Destroy(gameObject);
    }

    protected override ref List<AbstractObjectPool> GetObjectPool()
    {
        return ref physicsObjectPool;
    }
}
