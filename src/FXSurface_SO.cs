/*
 * Asset, created from the Custom/FX menu, holding one impact effect each for physical, energy and
 * force projectiles, plus a hidden list of footstep effects.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FXSurface_Object", menuName = "Custom/FX/FXSurface")]
public class FXSurface_SO : ScriptableObject
{
    [Header("Physical Bullet impact", order = 0)]
    public FXDescription PhysicalImpactFX;

    [Header("Energy Bullet impact")]
    public FXDescription EnergyImpactFX;

    [Header("Force impact")]
    public FXDescription ForceImpactFX;

    [Header("Footsteps")]
    [HideInInspector]
    public List<FXDescription> FootstepFX = new List<FXDescription>();
}
