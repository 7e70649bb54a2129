using System.Collections.Generic;

/// <summary>
/// A struct that holds information about body hit using raycast or other similar methods
/// </summary>
public struct BodyHitsStruct
{
    /// <summary>
    /// Maps each hit proxy to its hit distance; a proxy appears once per hit set, being a
    /// dictionary key.
    /// </summary>
    public Dictionary<HealthComponentProxy, float> HitDistancesToProxies;

    /// <summary>
    /// Are there any hits?
    /// </summary>
    public bool HasHit
    {
        // False for both an unset dictionary and an empty one.
        get => HitDistancesToProxies != null && HitDistancesToProxies.Count > 0;
    }

    /// <summary>
    /// Check if any of them are closer than the compared value
    /// </summary>
    /// <param name="compare">The compared value</param>
    public bool IsCloserThan(float compare)
    {
        //Invalid value
        if (compare < 0)
        {
            return true;
        }

        foreach (var hit in HitDistancesToProxies)
        {
            // Strictly closer: a hit exactly at the threshold does not count.
            if (compare > hit.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check if any of them are closer than the compared value
    /// </summary>
    /// <param name="sqrCompare">The compared value squared, use this overload to avoid square root calculations</param>
    public bool IsCloserThanSqr(float sqrCompare)
    {
        //Invalid value
        if (sqrCompare < 0)
        {
            return true;
        }

        foreach (var hit in HitDistancesToProxies)
        {
            // Distances are stored unsquared, so each one is squared here to compare against the
            // squared threshold.
            if (sqrCompare > hit.Value * hit.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check if any of them are further than the compared value
    /// </summary>
    /// <param name="compare">The compared value</param>
    public bool IsFurtherThan(float compare)
    {
        //Invalid value
        if (compare < 0)
        {
            return true;
        }

        foreach (var hit in HitDistancesToProxies)
        {
            // Strictly further: a hit exactly at the threshold does not count.
            if (compare < hit.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check if any of them are further than the compared value
    /// </summary>
    /// <param name="sqrCompare">The compared value squared, use this overload to avoid square root calculations</param>
    public bool IsFurtherThanSqr(float sqrCompare)
    {
        //Invalid value
        if (sqrCompare < 0)
        {
            return true;
        }

        foreach (var hit in HitDistancesToProxies)
        {
            if (sqrCompare < hit.Value * hit.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Get the closest distance in the body hits
    /// </summary>
    public float GetClosestDistance()
    {
        // Returns float.MaxValue when there are no hits.
        float smallestDistance = float.MaxValue;
        foreach (var hit in HitDistancesToProxies)
        {
            if (hit.Value < smallestDistance)
            {
                smallestDistance = hit.Value;
            }
        }

        return smallestDistance;
    }

    /// <summary>
    /// Get the closest proxy in the body hits
    /// </summary>
    public HealthComponentProxy GetClosestProxy()
    {
        float smallestDistance = float.MaxValue;
        // Returns null when there are no hits; on equal distances the first one met in iteration
        // order is kept.
        HealthComponentProxy closestProxy = null;

        foreach (var hit in HitDistancesToProxies)
        {
            if (hit.Value < smallestDistance)
            {
                smallestDistance = hit.Value;
                closestProxy = hit.Key;
            }
        }

        return closestProxy;
    }
}
