/*
 * Tracks how long a ProjectileWeapon keeps firing and overheats it once TimeUntilOverheat is
 * passed. An overheat disables the weapon, damages the owner, spawns an effect at each nozzle and
 * re-enables the weapon after ResetTime. Firing start and stop set the timers; a short pause keeps
 * part of the earlier burst's time, and time spent reloading is added back to StartFireTime.
 * _damage rises from MinDamage to MaxDamage with the elapsed firing time.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Plasma")]
public class Plasma : WeaponMod
{
    public float MaxDamage = 15;
    public float MinDamage = 5;
    [HideInInspector]
    public float StartFireTime = -1;
    public float TimeUntilOverheat = 5;
    public float ResetTime = 2;

    [Tooltip("The damage dealt to the user if the weapon overheats")]
    public DamageDescription OverheatDamage = new();

    public GameObject OverheatEffect;

    /// <summary>
    /// Fields set to -1 have not been set yet; _endFireTime stays -1 until the first stop after
    /// activation.
    /// </summary>
    float _startResetTime = -1;
    float _shootingDuration = -1;
    float _startReloadTime = -1;
    float _endFireTime = -1;
    bool _wasOverheated = false;
    float _damage = 5;

    HitBoxComponent _projectileHitBox;

    Coroutine _activeCoroutine;

    public override void ActivateWeaponModAuthority()
    {
        base.ActivateWeaponModAuthority();
        _endFireTime = -1;

        if (_ownerWeapon is not ProjectileWeapon)
        {
            return;
        }

        // The hitbox is fetched from the projectile prefab once and kept for later activations.
        if (_projectileHitBox == null)
        {
            _projectileHitBox = (_ownerWeapon as ProjectileWeapon).Projectile.GetComponent<HitBoxComponent>();
        }

        // If the weapon is still disabled on activation, OverheatReset runs again to re-enable it.
        // That run also applies OverheatDamage and spawns the effects again.
        if (_ownerWeapon.Disabled)
        {
            _activeCoroutine = _owner.StartCoroutine(OverheatReset());
        }

        _ownerWeapon.OnStartFiring += ResetTimers;
        _ownerWeapon.OnStopFiring += SetTimers;
        _ownerWeapon.OnChangeAmmoInClip += EndReload;
        _owner.WeaponManagerComponent.OnReloadStarted[WeaponSlot] += StartReload;
        _ownerWeapon.OnFire += UpdateOverheat;
    }

    private void UpdateOverheat(int slot)
    {
        // A TimeUntilOverheat of 0 or less turns overheating off. Otherwise every fire tick past
        // the threshold starts an OverheatReset.
        if (TimeUntilOverheat > 0 && StartFireTime + TimeUntilOverheat < Time.time)
        {
            _activeCoroutine = _owner.StartCoroutine(OverheatReset());
        }

        // Example: 2.5 s into a burst with MaxDamage 15 and TimeUntilOverheat 5 gives 7.5, then it
        // is clamped into MinDamage..MaxDamage.
        _damage = MaxDamage * ((Time.time - StartFireTime) / TimeUntilOverheat);

        _damage = Mathf.Clamp(_damage, MinDamage, MaxDamage);
    }

    private void StartReload()
    {
        _startReloadTime = Time.time;
    }


    private void EndReload(int ammoChange, int slot)
    {
        // Only a positive ammo change marks the end of a reload; shots are ignored.
        if (ammoChange <= 0)
        {
            return;
        }
        // Example: a 1.5 s reload moves StartFireTime 1.5 s later, so the reload does not count
        // toward overheating.
        float timeInReload = Time.time - _startReloadTime;

        StartFireTime += timeInReload;
    }

    public IEnumerator OverheatReset()
    {
        // The weapon is disabled before damage and effects are applied, and it stays disabled
        // until the wait ends.
        _owner.WeaponManagerComponent.DisableWeapon(true, _ownerWeapon.WeaponSlot);
        OverheatDamage.Hit(_owner, null, default);

        if (OverheatEffect)
        {
            for (int i = 0; i < _owner.AnimationComponent.GetNozzleCount(WeaponSlot); i++)
            {
                Instantiate(OverheatEffect, _owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i), OverheatEffect.transform.rotation);
            }
        }

        _startResetTime = Time.time;
        _wasOverheated = true;
        // With a ResetTime of 0 or less, the weapon comes back after a single frame.
        if (ResetTime > 0)
        {
            yield return new WaitForSeconds(ResetTime);
        }
        else
        {
            yield return null;
        }
        _owner.WeaponManagerComponent.DisableWeapon(false, _ownerWeapon.WeaponSlot);
    }

    private void ResetTimers(int slot)
    {
        StartFireTime = Time.time;
        _damage = MinDamage;
        if (_endFireTime > 0)
        {
            // Example: after firing 3 s and pausing 1 s, StartFireTime is set 2 s in the past, so
            // with 5 s to overheat and MaxDamage 15 the burst resumes at damage 6. A pause as long
            // as the burst, or an overheat, starts fresh.
            float fireTime = StartFireTime - _endFireTime;
            if (_shootingDuration > fireTime && !_wasOverheated)
            {
                StartFireTime -= _shootingDuration - fireTime;
                _damage = MaxDamage * ((_shootingDuration - fireTime) / TimeUntilOverheat);
                _damage = Mathf.Clamp(_damage, MinDamage, MaxDamage);
            }
        }
        _wasOverheated = false;

        // Re-enables a weapon that is still disabled after ResetTime has passed, such as when
        // DisableWeaponModAuthority stopped the reset routine early.
        if (_ownerWeapon.Disabled && _startResetTime + ResetTime < Time.time)
        {
            _owner.WeaponManagerComponent.DisableWeapon(false, _ownerWeapon.WeaponSlot);
        }
    }

    private void SetTimers(int slot)
    {
        _endFireTime = Time.time;
        // The burst length is stored for ResetTimers to carry over.
        _shootingDuration = _endFireTime - StartFireTime;
    }

    #region override default methods
    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();
        if (_activeCoroutine != null)
        {
            _owner.StopCoroutine(_activeCoroutine);
        }
        _ownerWeapon.OnStartFiring -= ResetTimers;
        _ownerWeapon.OnFire -= UpdateOverheat;
        _ownerWeapon.OnStopFiring -= SetTimers;
        _ownerWeapon.OnChangeAmmoInClip -= EndReload;
        _owner.WeaponManagerComponent.OnReloadStarted[WeaponSlot] -= StartReload;
    }
    #endregion

}
