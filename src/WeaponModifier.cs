/*
 * Serializable pair of fire-rate and reload-time multipliers, where 1 means no change; the weapon
 * passes one to its owner's weapon manager on equip.
 */
using UnityEngine;

[System.Serializable]
public class WeaponModifier
{
    public float FireRateMultiplier = 1.0f;
    public float ReloadTimeMultiplier = 1.0f;

    public WeaponModifier() { }
    public WeaponModifier(float fireRateMultiplier, float reloadTimeMultiplier)
    {
        this.FireRateMultiplier = fireRateMultiplier;
        this.ReloadTimeMultiplier = reloadTimeMultiplier;
    }

    public void Reset()
    {
        FireRateMultiplier = 1.0f;
        ReloadTimeMultiplier = 1.0f;
    }
}
