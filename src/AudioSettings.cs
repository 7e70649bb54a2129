/*
 * Serializable playback settings: Apply writes a pitch drawn uniformly from the min–max range,
 * plus the 0–1 volume, onto an FMOD event instance.
 */
using FMOD.Studio;
using System;
using UnityEngine;

[Serializable]
public class AudioSettings
{
    public float MinPitch = 1f;
    public float MaxPitch = 1f;

    [Range(0f, 1f)]
    public float Volume = 1;

    public float OffCameraRollOffDistance = 15;

    public AudioSettings()
    {
    }

    public AudioSettings(float minPitch, float maxPitch)
    {
        MinPitch = minPitch;
        MaxPitch = maxPitch;
    }

    public float GetPitch()
    {
        // When min equals max, as with the defaults of 1, this returns that value exactly.
        return UnityEngine.Random.Range(MinPitch, MaxPitch);
    }

    public void Apply(EventInstance instance)
    {
        instance.setPitch(GetPitch());
        instance.setVolume(Volume);
    }
}
