/*
 * Spawns a bundle of effects at one point: a prefab picked from VFX, an FMOD event started with
 * SFXSettings, and a camera shake. Every SpawnFX overload without a parameter name forwards to the
 * full one with unit scale and discards the outputs it does not return. The full overload and the
 * parameter overload each spawn the prefab, then the sound, then the shake. SpawnSFX creates the
 * instance through AudioManager, applies the settings and the optional parameter, starts it, and
 * releases it unless Loop is set.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using UnityEngine;

/// <summary>
/// An effect bundle: a weighted VFX prefab, an FMOD event with its settings, and a screen shake,
/// spawned together at one point.
/// </summary>
[Serializable]
public class FXDescription
{
    public WeightedGameObjectCollection VFX = new WeightedGameObjectCollection();
    public EventReference SFXReference;
    public AudioSettings SFXSettings = new AudioSettings();
    /// <summary>
    /// A looping sound is not released after start; the caller keeps the instance and stops it.
    /// </summary>
    public bool Loop;
    public float FXScreenShakePower = 0f;
    public float FXScreenShakeDuration = 0.5f;
    public float FXScreenShakeFadeIn = 0.1f;
    public float FXScreenShakeFadeOut = 0.1f;

    public bool HasContent()
    {
        // True when at least one of the three parts would do something; for example, an empty
        // prefab list, a null event and a power of 0 give false.
        return VFX.WeightedObjects.Count > 0 || !SFXReference.IsNull || FXScreenShakePower > 0f;
    }

    public void PregenerateVFX(int pregenPoolSize = 5)
    {
        VFX.PregenerateVFX(pregenPoolSize);
    }

    public void SpawnVFX(Vector2 originPoint, Quaternion originDirection)
    {
        VFX.SpawnWeightedObject(originPoint, originDirection, Vector2.one);
    }

    public void SpawnFX(Vector2 originPoint)
    {
        SpawnFX(originPoint, Quaternion.identity, Vector2.one, out _, out _, null);
    }

    public void SpawnFX(Vector2 originPoint, Quaternion originDirection, Transform ownerTransform = null)
    {
        SpawnFX(originPoint, originDirection, Vector2.one, out _, out _, ownerTransform);
    }

    public void SpawnFX(Vector2 originPoint, Quaternion originDirection, Vector2 scale, Transform parent = null)
    {
        SpawnFX(originPoint, originDirection, scale, out _, out _, parent);
    }

    public void SpawnFX(Vector2 originPoint, Quaternion originDirection, out GameObject vfxInstance, Transform parent = null)
    {
        SpawnFX(originPoint, originDirection, Vector2.one, out vfxInstance, out _, parent);
    }

    public void SpawnFX(Vector2 originPoint, Quaternion originDirection, out EventInstance sfxInstance, Transform parent = null)
    {
        SpawnFX(originPoint, originDirection, Vector2.one, out _, out sfxInstance, parent);
    }

    public void SpawnFX(Vector2 originPoint, Quaternion originDirection, out GameObject vfxInstance, out EventInstance sfxInstance, Transform parent = null)
    {
        SpawnFX(originPoint, originDirection, Vector2.one, out vfxInstance, out sfxInstance, parent);
    }

    /// <summary>
    /// Sets the named FMOD parameter on the sound before it starts.
    /// </summary>
    public void SpawnFX(Vector2 originPoint, Quaternion originDirection, string parameterName, float parameterValue, Transform parent = null)
    {
        // This overload calls SpawnSFX itself rather than forwarding, since only this path passes
        // the parameter on; neither instance is handed back.
        VFX.SpawnWeightedObject(originPoint, originDirection, Vector2.one, parent);
        SpawnSFX(originPoint, originDirection, Vector2.one, parent, parameterName, parameterValue);
        Shake();
    }

    public void SpawnFX(Vector2 originPoint, Quaternion originDirection, Vector2 scale, out GameObject vfxInstance, out EventInstance sfxInstance, Transform parent = null)
    {
        vfxInstance = VFX.SpawnWeightedObject(originPoint, originDirection, scale, parent);
        sfxInstance = SpawnSFX(originPoint, originDirection, scale, parent);
        Shake();
    }

    /// <summary>
    /// Returns a default instance when there is no sound or it could not be created.
    /// </summary>
    public EventInstance SpawnSFX(Vector2 originPoint, Quaternion originDirection, Vector2 scale, Transform parent, string parameterName = null, float parameterValue = 0f)
    {
        // IsNull is checked first so AudioManager is not called when no event is set; both
        // failures give the default instance, which the full SpawnFX passes out as sfxInstance.
        if (SFXReference.IsNull || !AudioManager.CreateAudioInstanceAtPos(SFXReference, originPoint, out EventInstance instance, parent, SFXSettings))
        {
            return default;
        }
        SFXSettings.Apply(instance);
        // The parameter is set before start, so the event begins with that value.
        if (parameterName != null)
        {
            instance.setParameterByName(parameterName, parameterValue);
        }
        instance.start();
        // A one-shot is released right after start, and FMOD frees it once it finishes, so the
        // returned handle needs no stop; with Loop the caller has to stop it.
        if (!Loop)
        {
            instance.release();
        }
        return instance;
    }

    protected void Shake()
    {
        // A power of 0 or below skips the shake, and the duration and fade values then have no
        // effect.
        if (FXScreenShakePower > 0f)
        {
            GameCamera.Shake(FXScreenShakeDuration, FXScreenShakePower, FXScreenShakeFadeIn, FXScreenShakeFadeOut);
        }
    }
}
