using FMODUnity;
using System;
using UnityEngine;

[Serializable]
public class FXSurfaceDictionary : SerializableDictionary<FXSurfaceType, FXSurface_SO> {}

/// <summary>
/// Maps surface types to their impact and footstep FX, and holds the impact sound events. Loaded
/// through ManagerReferences once and cached, as LevelCollection is.
/// </summary>
[CreateAssetMenu(fileName = "FXSurfaceLibrary", menuName = "Custom/FX/FXSurfaceLibrary")]
public class FXSurfaceLibrary : ScriptableObject
{
    private static FXSurfaceLibrary _instance;

    public FXSurfaceDictionary Surfaces = new FXSurfaceDictionary();

    public EventReference BulletImpactEvent;
    public EventReference PlayerBulletImpactEvent;
    public EventReference ProjectileImpactEvent;
    public EventReference FallbackMeleeImpactEvent;

    private static FXSurfaceLibrary Initialize()
    {
        if (_instance == null)
        {
            _instance = AddressableUtility.InstantiateForceLoad<FXSurfaceLibrary>(ManagerReferences.FXSurfaceLibraryAssetReference);
        }

        return _instance;
    }

    /// <summary>
    /// A surface that is not in the library falls back to Default.
    /// </summary>
    private static FXSurface_SO GetSurface(FXSurfaceType type)
    {
        if (!Initialize())
            return null;
        if (_instance.Surfaces.TryGetValue(type, out FXSurface_SO surface) && surface)
            return surface;
        _instance.Surfaces.TryGetValue(FXSurfaceType.Default, out surface);
        return surface;
    }

    /// <summary>
    /// Bullets give the physical impact, energy projectiles (laser, electric, fire) the energy
    /// impact, and force the force impact.
    /// </summary>
    public static FXDescription GetImpactDescription(FXSurfaceType type, FXImpactProjectileType impactProjectileType)
    {
        FXSurface_SO surface = GetSurface(type);
        if (!surface)
            return null;
        switch (impactProjectileType)
        {
            case FXImpactProjectileType.Force:
                return surface.ForceImpactFX;
            case FXImpactProjectileType.Laser:
            case FXImpactProjectileType.Electric:
            case FXImpactProjectileType.Fire:
                return surface.EnergyImpactFX;
            default:
                return surface.PhysicalImpactFX;
        }
    }

    /// <summary>
    /// The footstep list is indexed by entity size; a size past its end gives no FX.
    /// </summary>
    public static FXDescription GetFootstepFX(FXSurfaceType type, EntitySizeType size)
    {
        FXSurface_SO surface = GetSurface(type);
        if (!surface || (int)size >= surface.FootstepFX.Count)
            return null;
        return surface.FootstepFX[(int)size];
    }

    public static EventReference GetBulletImpactEventReference(bool playerImpact)
    {
        if (!Initialize())
            return default;
        return playerImpact ? _instance.PlayerBulletImpactEvent : _instance.BulletImpactEvent;
    }

    public static EventReference GetProjectileImpactEventRef()
    {
        return Initialize() ? _instance.ProjectileImpactEvent : default;
    }

    public static EventReference GetFallbackMeleeImpactEventRef()
    {
        return Initialize() ? _instance.FallbackMeleeImpactEvent : default;
    }

    public static void PregenerateImpactFX()
    {
        if (!Initialize())
            return;
        foreach (FXSurface_SO surface in _instance.Surfaces.Values)
        {
            if (!surface)
                continue;
            surface.PhysicalImpactFX?.PregenerateVFX();
            surface.EnergyImpactFX?.PregenerateVFX();
            surface.ForceImpactFX?.PregenerateVFX();
        }
    }
}
