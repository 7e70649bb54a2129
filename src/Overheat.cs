/*
 * Keeps a heat value for the weapon on the authority side. Each fire tick adds heat; above
 * OverheatLimit it starts looping FX on every nozzle and damages the owner in proportion to the
 * excess heat. UpdateAuthority cools the weapon while it is not firing and stops the FX once heat
 * falls below the limit. Heat lost while unequipped is computed from the time since the last
 * disable and applied on the next activation. _loopInstances and _overheatVFXs are parallel
 * per-nozzle lists that are filled together and cleared together.
 */
using FMOD.Studio;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Overheat")]
public class Overheat : WeaponMod
{
    public int HeatGeneratedPerShot = 1;
    /// <summary>
    /// A value above 0 caps Heat at OverheatLimit + MaxTicksOverLimit; with limit 10 and 1 here,
    /// heat never passes 11.
    /// </summary>
    public int MaxTicksOverLimit = 1;
    [Tooltip("Heat threshhold to start taking damage per fire tick")]
    public int OverheatLimit = 10;
    [Tooltip("Heat loss per second when not firing the weapon")]
    public float CooldownSpeed = 2.0f;
    [Tooltip("Heat loss per second when not firing the weapon and not having it equiped")]
    public float CooldownSpeedUnequiped = 0.5f;
    [Tooltip("Damage taken on each tick per point of heat over the limit")]
    public DamageDescription DamagePerShotOverLimit;

    [Header("FX")]
    [Tooltip("Start FX also contains the looping SFX")]
    public FXDescription OverheatStartFX = new();
    public FXDescription OverheatStopFX = new();

    public float Heat { get; set; }

    /// <summary>
    /// Set when the mod is disabled; HeatCooldownUnequiped measures the time off from it.
    /// </summary>
    float _lastEquipTime = 0;

    protected float _heatCooldownTimer = 0;
    protected bool _isOverheated = false;
    /// <summary>
    /// Index i of both lists belongs to nozzle i, which the cleanup loops rely on.
    /// </summary>
    protected List<EventInstance> _loopInstances = new();
    protected List<GameObject> _overheatVFXs = new();

    #region override default methods
    public override void ActivateWeaponModAuthority()
    {
        base.ActivateWeaponModAuthority();

        _ownerWeapon.OnFire += TickHeat;

        // The whole unequipped stretch is cooled in one step when the weapon comes back.
        if (Heat > 0 && CooldownSpeedUnequiped > 0)
        {
            HeatCooldownUnequiped();
        }
    }

    private void HeatCooldownUnequiped()
    {
        // Example: 4 s unequipped at 0.5 per second removes 2, so heat 5 becomes 3. Heat never
        // drops below 0 here.
        float delta = (Time.time - _lastEquipTime) * CooldownSpeedUnequiped;
        Heat = Heat - delta > 0f ? Heat - delta : 0f;
    }


    private void TickHeat(int slot)
    {
        Heat += HeatGeneratedPerShot;

        if (MaxTicksOverLimit > 0)
        {
            Heat = Mathf.Min(Heat, MaxTicksOverLimit + OverheatLimit);
        }

        // The comparison is strict, so heat exactly at the limit deals no damage. Leaving the
        // overheated state needs heat below the limit.
        if (Heat > OverheatLimit)
        {
            if (!_isOverheated)
            {
                _isOverheated = true;
                for (int i = 0; i < _owner.AnimationComponent.GetNozzleCount(slot); i++)
                {
                    EventInstance instance;
                    GameObject vfx = null;
                    // The spawned instance and object are kept so the loop can be stopped and the
                    // VFX destroyed later.
                    OverheatStartFX.SpawnFX(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i), Quaternion.identity, out vfx, out instance, _owner.AnimationComponent.GetNozzleTransform(WeaponSlot, i));
                    _loopInstances.Add(instance);
                    _overheatVFXs.Add(vfx);
                }
            }

            float damage = DamagePerShotOverLimit.Damage;
            DamagePerShotOverLimit.Damage = damage * (Heat - OverheatLimit);
            DamagePerShotOverLimit.Hit(_owner, _owner, -_owner.AnimationComponent.GetAimDirection(slot, 0), default);
            DamagePerShotOverLimit.Damage = damage;
        }
    }

    public override void UpdateAuthority()
    {
        base.UpdateAuthority();
        // Cooling is per second through deltaTime and only happens while the weapon is not firing.
        if (!_ownerWeapon.IsFiring && Heat > 0f && CooldownSpeed > 0f)
        {
            Heat -= Time.deltaTime * CooldownSpeed;
        }

        // The stop FX is spawned once, at the sense position, when heat falls under the limit.
        if (_isOverheated && Heat < OverheatLimit)
        {
            _isOverheated = false;
            OverheatStopFX?.SpawnFX(_owner.AimingComponent.SensePosition, Quaternion.identity, _owner.transform);
            for (int i = 0; i < _owner.AnimationComponent.GetNozzleCount(WeaponSlot); i++)
            {
                // The count checks protect against lists that are shorter than the current nozzle
                // count.
                if (_loopInstances.Count > i)
                {
                    if (_loopInstances[i].isValid())
                    {
                        // Each loop is allowed to fade out before its instance is released.
                        _loopInstances[i].stop(STOP_MODE.ALLOWFADEOUT);
                        _loopInstances[i].release();
                    }
                }
                if (_overheatVFXs.Count > i && _overheatVFXs[i] != null)
                {
                    Destroy(_overheatVFXs[i]);
                }
            }
            _loopInstances.Clear();
            _overheatVFXs.Clear();
        }
    }

    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();
        _ownerWeapon.OnFire -= TickHeat;
        // This time is the starting point for the unequipped cooldown on the next activation.
        _lastEquipTime = Time.time;

        for (int i = 0; i < _owner.AnimationComponent.GetNozzleCount(WeaponSlot); i++)
        {
            if (_loopInstances.Count > i)
            {
                if (_loopInstances[i].isValid())
                {
                    _loopInstances[i].stop(STOP_MODE.ALLOWFADEOUT);
                    _loopInstances[i].release();
                }
            }
            if (_overheatVFXs.Count > i && _overheatVFXs[i] != null)
            {
                Destroy(_overheatVFXs[i]);
            }
        }
        _loopInstances.Clear();
        _overheatVFXs.Clear();
    }

    /// <summary>
    /// Only the audio instances are stopped and released here.
    /// </summary>
    public void OnDestroy()
    {
        foreach (EventInstance inst in _loopInstances)
        {
            if (inst.isValid())
            {
                inst.stop(STOP_MODE.ALLOWFADEOUT);
                inst.release();
            }
        }
        _loopInstances.Clear();
    }
    #endregion
}
