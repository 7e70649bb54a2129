/*
 * Sets a named parameter on the shared ambient event while the camera is inside a region, and
 * restores it when the camera leaves. A static list holds the regions the camera is currently in.
 * On entry, a region copies the saved value from the latest matching region in the list, or reads
 * the live value if there is none, so nested regions restore the value from before the first
 * entry. On leaving, the earliest remaining region with the same parameter reapplies its own
 * value.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public class AmbientParameterBounds : CameraTrigger
{
    [ParamRef]
    [SerializeField]
    string ParameterName;
    [SerializeField]
    float ParameterValue;

    float _cachedParameterValue;

    private static List<AmbientParameterBounds> _activeBounds = new();

    private void Start()
    {
        // The list is static and outlives scenes, so Start empties it of regions from earlier
        // scenes; every instance's Start clears it.
        _activeBounds.Clear();
    }

    protected override void TriggerEntered()
    {
        base.TriggerEntered();

        CacheParameter();

        ApplyParameter();

        // The region is added only after CacheParameter, so FindLast there never finds this region
        // itself.
        _activeBounds.Add(this);
    }

    protected override void TriggerLeft()
    {
        _activeBounds.Remove(this);

        var highestPriorityBounds = _activeBounds.Find((ambientParam) => ambientParam.ParameterName == ParameterName);
        if(highestPriorityBounds)
        {
            highestPriorityBounds.ApplyParameter();
        }
        else
        {
            RevertParameter();
        }
    }

    private void ApplyParameter()
    {
        AudioManager manager = AudioManager.Instance;
        if (manager == null) return;
        manager.GetAmbientInstance().setParameterByName(ParameterName, ParameterValue);
    }

    private void RevertParameter()
    {
        AudioManager manager = AudioManager.Instance;
        if (manager == null) return;
        manager.GetAmbientInstance().setParameterByName(ParameterName, _cachedParameterValue);
    }

    private void CacheParameter()
    {
        var highestPriorityBounds = _activeBounds.FindLast((ambientParam) => ambientParam.ParameterName == ParameterName);
        if(highestPriorityBounds)
        {
            // This inherits the first region's saved value, which is the value from before any
            // region applied.
            _cachedParameterValue = highestPriorityBounds._cachedParameterValue;
        }
        else
        {
            AudioManager manager = AudioManager.Instance;
            if (manager == null) return;
            manager.GetAmbientInstance().getParameterByName(ParameterName, out _cachedParameterValue);
        }
    }
}
