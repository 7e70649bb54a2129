/*
 * Marks a collider with a surface kind and plays hit feedback for it. The static PlayImpact
 * resolves the kind from the given surface; with no surface it uses Default, or does nothing when
 * fallbackOnDefault is false. A Custom surface spawns its own visual, chosen by the gore option.
 * Any other kind takes its visual from the shared library and plays a one-shot FMOD event labelled
 * with the surface kind.
 */
using FMODUnity;
using UnityEngine;

public class FXSurface : MonoBehaviour
{
    [HideInInspector]
    public AudioClip CustomClip;

    public FXDescription CustomVisual;

    public FXDescription CustomNonGoreVisual;

    public FXSurfaceType SurfaceType = FXSurfaceType.Default;

    [HideInInspector]
    public bool ContainsGore = true;

    /// <summary>
    /// Copies the clip, the gore flag and both custom visuals; SurfaceType keeps its field default.
    /// </summary>
    public FXSurface(FXSurface other)
    {
        CustomClip = other.CustomClip;
        ContainsGore = other.ContainsGore;
        CustomVisual = other.CustomVisual;
        CustomNonGoreVisual = other.CustomNonGoreVisual;
    }

    public FXSurface()
    {
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
    }

    public static void PlayImpact(FXSurface surface, Vector2 impactPosition, Vector2 impactNormal, FXImpactProjectileType impactProjectileType = FXImpactProjectileType.Force, FXImpactType impactType = FXImpactType.NormalImpact, bool playerImpact = false, bool fallbackOnDefault = true)
    {
        FXSurfaceType type = FXSurfaceType.Default;
        if (surface)
        {
            type = surface.SurfaceType;
        }
        else if (!fallbackOnDefault)
        {
            return;
        }
        // Custom can only come from a non-null surface, because a null surface leaves type at
        // Default, so the dereferences below are reached only with a surface.
        if (type == FXSurfaceType.Custom)
        {
            if (Options.GetToggleValue(ToggleOptions.Gore))
            {
                surface.CustomVisual?.SpawnFX(impactPosition, Quaternion.LookRotation(Vector3.forward, impactNormal));
            }
            else
            {
                surface.CustomNonGoreVisual?.SpawnFX(impactPosition, Quaternion.LookRotation(Vector3.forward, impactNormal));
            }
        }
        else
        {
            // The library lookup may return null, in which case only the sound plays.
            FXSurfaceLibrary.GetImpactDescription(type, impactProjectileType)?.SpawnVFX(impactPosition, Quaternion.LookRotation(Vector3.forward, impactNormal));
            if (AudioManager.CreateAudioInstanceAtPos(FXSurfaceLibrary.GetBulletImpactEventReference(playerImpact), impactPosition, out var instance))
            {
                // The enum value cast to float selects the surface label in the FMOD event.
                instance.setParameterByName("Label_Projectile_Surface", (float)type);
                if (playerImpact)
                {
                    // The hit-type label is only set for player impacts, matching the separate
                    // player event reference chosen above.
                    instance.setParameterByName("Label_HitType", (float)impactType);
                }
                instance.start();
                // Releasing right after start lets the one-shot finish playing and then be freed
                // by FMOD, so nothing here keeps the instance.
                instance.release();
            }
        }
    }
}
