/*
 * Keeps a nozzle object pinned to a point attachment on its owner's Spine skeleton through
 * PointFollower. It plays muzzle, continuous-fire, cooldown and reload effects, plus FMOD loop
 * sounds, for the weapon in one weapon slot. InitNozzleFollower is the entry point: it unhooks the
 * previously tracked weapon, caches the owner's components, rebuilds the audio instances, then
 * subscribes to the new weapon's fire events and to the weapon manager's per-slot reload events.
 * Starting and stopping fire swaps a continuous particle object for a cooldown one, and each is
 * handed to ParticleAutoDestroy when it is no longer wanted. OnDestroy removes the subscriptions
 * and stops both sounds, and the owner's death stops them too.
 */
using FMOD.Studio;
using FMODUnity;
using Spine;
using Spine.Unity;
using System;
using UnityEngine;

[RequireComponent(typeof(PointFollower))]
public class NozzleFollower : MonoBehaviour
{
    public Vector2  OffsetPosition = Vector2.zero;

    /// <summary>
    /// Index into the weapon manager's per-slot reload event arrays and into GetActiveWeapon; set
    /// by InitNozzleFollower.
    /// </summary>
    public      int WeaponSlot;

    protected   PointFollower           _nozzlePointFollower;
    protected   CoreEntity              _owner;
    protected   AnimationComponent      _animationComponent;
    protected   WeaponManagerComponent  _weaponManagerComponent;
    protected   HealthComponent         _healthComponent;

    // Used to spawn fx whenever we fire the weapon held
    protected   FXDescription           _currentNozzleFireFx;
    protected   FXDescription           _currentNozzleReloadFx;
    protected   FXDescription           _currentNozzleReloadStoppedFx;

    // FX to spawn while the weapon is firing
    protected ParticleSystem            _continuousFXPrefab;

    // FX to spawn when the weapon stops firing
    protected ParticleSystem            _cooldownFXPrefab;

    // Object spawned when charging / firing continuously
    protected GameObject                _nozzleParticleObject;

    // Used to stop the charging effects and spawn a cooldown particle system
    protected ParticleSystem            _continuousNozzleParticleObject;

    protected ParticleSystem            _cooldownFXObject;

    /// <summary>
    /// Looping fire sound. It is created in InitNozzleFollower but only started when firing begins.
    /// When firing stops it is faded out but not released, so the same instance can be started
    /// again.
    /// </summary>
    protected EventInstance             _continuousFireEventInstance;

    /// <summary>
    /// Idle loop sound. It starts as soon as it is created and stays attached to this object until
    /// re-init, death or destroy.
    /// </summary>
    protected EventInstance             _continuousIdleEventInstance;

    /// <summary>
    /// Weapon whose events are currently subscribed; DelinkNozzleEffect reads it to remove the same
    /// handlers.
    /// </summary>
    protected Weapon                    _cachedWeaponReference;

    protected bool                      _linkedCoreEntity;

    /// <summary>
    /// Caches the owner's animation, weapon manager and health components. A call with the same
    /// owner returns at once, so the death handler is added only once per owner. A missing
    /// animation or weapon manager logs an error and returns before the later components are looked
    /// up.
    /// </summary>
    private void LinkCoreEntity(CoreEntity owner)
    {
        if (owner == _owner)
        {
            return;
        }
        _nozzlePointFollower = GetComponent<PointFollower>();
        _owner = owner;
        if (_owner)
        {
            _animationComponent = _owner.AnimationComponent;
            if (!_animationComponent)
            {
                Debug.LogError("Nozzle follower failed to find animation component to attach to");
                return;
            }

            _weaponManagerComponent = _owner.WeaponManagerComponent;
            if (!_weaponManagerComponent)
            {
                Debug.LogError("Nozzle follower failed to find weapon manager to attach to");
                return;
            }

            _healthComponent = _owner.HealthComponent;
            if (_healthComponent)
            {
                _healthComponent.OnDeathEvent           += StopNozzleEffects;
            }
        }
        else
        {
            Debug.LogError("Nozzle follower failed to find a core entity to track");
        }
    }

    public void InitNozzleFollower(CoreEntity owner, int weaponslot, WeaponAnimationClipCollection visuals, Bone nozzleBone, PointAttachment attachment, Slot slot) 
    {
        // Must run before WeaponSlot is overwritten below, because the reload handlers are removed
        // from the old slot's event entries.
        DelinkNozzleEffect();
        LinkCoreEntity(owner);

        WeaponSlot = weaponslot;

        // pretend to fire an effect when the weapon actually fires;

        _currentNozzleFireFx            = visuals.FireFX;
        _currentNozzleReloadFx          = visuals.ReloadFX;
        _currentNozzleReloadStoppedFx   = visuals.ReloadStoppedFX;

        // fire continuous nozzle effect
        _continuousFXPrefab = visuals.ContinuousNozzleFX;

        // Nozzle effect when stopping
        _cooldownFXPrefab = visuals.CooldownFX;

        // Re-initialising replaces both audio instances, so the old ones are faded out and
        // released first; otherwise a loop from the previous weapon would keep playing.
        if (_continuousFireEventInstance.isValid())
        {
            _continuousFireEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _continuousFireEventInstance.release();
        }
        if (_continuousIdleEventInstance.isValid())
        {
            // Stop Idle events so the sound stops
            _continuousIdleEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
            // Release the instance so that it gets cleaned up again
            _continuousIdleEventInstance.release();
        }

        if (AudioManager.IsValidEvent(visuals.ContinuousAudioLoopEventReference))
        {
            // Positioned once here; it is attached to this object only when firing starts.
            _continuousFireEventInstance = RuntimeManager.CreateInstance(visuals.ContinuousAudioLoopEventReference);
            _continuousFireEventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
            visuals.ContinuousAudioSettings.Apply(_continuousFireEventInstance);
        }

        if (AudioManager.IsValidEvent(visuals.ContinuousIdleEventReference))
        {
            _continuousIdleEventInstance = RuntimeManager.CreateInstance(visuals.ContinuousIdleEventReference);
            RuntimeManager.AttachInstanceToGameObject(_continuousIdleEventInstance, transform, GetComponent<Rigidbody2D>());
            visuals.ContinuousAudioSettings.Apply(_continuousIdleEventInstance);
            _continuousIdleEventInstance.start();
        }

        // If the slot holds no weapon, LinkNozzleEffect caches null and subscribes nothing.
        LinkNozzleEffect(_weaponManagerComponent.GetActiveWeapon(WeaponSlot));

        // With a slot, the PointFollower tracks that slot's point attachment on the owner's
        // SkeletonMecanim. Without one it is disabled and the nozzle stays where it is; the error
        // is not logged for melee weapons.
        if (slot != null)
        {
            _nozzlePointFollower.enabled = true;
            _nozzlePointFollower.pointAttachmentName = slot.Data.AttachmentName;
            _nozzlePointFollower.slotName = slot.Data.Name;
            _nozzlePointFollower.skeletonRenderer = _animationComponent.SkeletonMecanim;
            _nozzlePointFollower.Initialize();
        }
        else
        {
            if (_weaponManagerComponent.GetActiveWeapon(weaponslot) is not MeleeWeapon)
            {
                Debug.LogError("No Nozzle Slot found! Potentially no Point Attachment called Nozzle_0");
            }
            _nozzlePointFollower.enabled = false;
        }
    }

    /// <summary>
    /// Destroying the game object runs OnDestroy, which removes all subscriptions and stops the
    /// sounds.
    /// </summary>
    public void CleanupNozzleFollower()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Mirror of LinkNozzleEffect. It must remove exactly the handlers that were added, so it
    /// repeats the same ParticleWeapon and LoopingReloadAnimation checks. It also winds down any
    /// continuous or cooldown particles still playing.
    /// </summary>
    private void DelinkNozzleEffect()
    {
        if (_cachedWeaponReference)
        {
            _cachedWeaponReference.OnStartFiring    -= PlayContinuousNozzleEffect;
            _cachedWeaponReference.OnStopFiring     -= StopContinuousNozzleEffect;
            _owner.OnEntityDestroy                  -= StopContinuousNozzleEffect;
            CleanupContinuousFX();
            CleanupCooldownFX();
            if (_cachedWeaponReference is not ParticleWeapon)
            {
                _cachedWeaponReference.OnFire       -= PlayNozzleEffect;
            }
        }

        if (_weaponManagerComponent && _cachedWeaponReference)
        {
            if (_cachedWeaponReference.WeaponAnimations.LoopingReloadAnimation)
            {
                _weaponManagerComponent.OnReloadLooped[WeaponSlot]  -= PlayReloadFX;
            }
            else
            {
                _weaponManagerComponent.OnReloadStarted[WeaponSlot] -= PlayReloadFX;
            }
            _weaponManagerComponent.OnReloadStopped[WeaponSlot] -= PlayReloadStoppedFX;
        }
    }

    /// <summary>
    /// Caches the weapon, then hooks firing start/stop and the owner's destroy event to the
    /// continuous effect, and single shots to the muzzle FX except for a ParticleWeapon. Reload FX
    /// go on OnReloadLooped when the weapon loops its reload animation, otherwise on
    /// OnReloadStarted.
    /// </summary>
    private void LinkNozzleEffect(Weapon weapon)
    {
        _cachedWeaponReference = weapon;
        if (weapon)
        {
            _owner.OnEntityDestroy          += StopContinuousNozzleEffect;
            weapon.OnStartFiring            += PlayContinuousNozzleEffect;
            weapon.OnStopFiring             += StopContinuousNozzleEffect;
            if (weapon is not ParticleWeapon)
            {
                weapon.OnFire               += PlayNozzleEffect;
            }
        }

        if (_weaponManagerComponent && weapon)
        {
            if (weapon.WeaponAnimations.LoopingReloadAnimation)
            {
                _weaponManagerComponent.OnReloadLooped[WeaponSlot]  += PlayReloadFX;
            }
            else
            {
                _weaponManagerComponent.OnReloadStarted[WeaponSlot] += PlayReloadFX;
            }
            _weaponManagerComponent.OnReloadStopped[WeaponSlot]     += PlayReloadStoppedFX;
        }
    }

    /// <summary>
    /// Adapts the OnFire signature; direction and position are ignored and the FX spawns at this
    /// transform.
    /// </summary>
    private void PlayNozzleEffect(Vector2 dir, Vector2 pos, int slot)
    {
        PlayNozzleEffect(slot);
    }

    private void PlayNozzleEffect(int slot)
    {
        // Exclude damaging weapons from OnFire
        if (_currentNozzleFireFx != null)
        {
            _currentNozzleFireFx.SpawnFX(transform.position, transform.rotation, out _nozzleParticleObject, transform);
        }
    }

    /// <summary>
    /// Starts a new continuous particle object parented to the nozzle and winds down any cooldown
    /// effect left from the last stop. It then attaches the fire loop sound to this object and
    /// starts it.
    /// </summary>
    private void PlayContinuousNozzleEffect(int slot)
    {
        if (_continuousFXPrefab != null)
        {
            _continuousNozzleParticleObject = Instantiate(_continuousFXPrefab, transform.position, transform.rotation, transform);
        }

        CleanupCooldownFX();

        if (_continuousFireEventInstance.isValid())
        {
            RuntimeManager.AttachInstanceToGameObject(_continuousFireEventInstance, GetComponent<Transform>(), GetComponent<Rigidbody2D>());
            _continuousFireEventInstance.start();
        }
    }

    /// <summary>
    /// Adapts the OnEntityDestroy signature; the int overload never reads its slot argument, so 0
    /// has no effect.
    /// </summary>
    private void StopContinuousNozzleEffect(CoreEntity entity)
    {
        StopContinuousNozzleEffect(0);
    }

    /// <summary>
    /// Ends continuous fire: hands the running particles to ParticleAutoDestroy and fades out the
    /// fire loop. It then spawns the cooldown particles and plays the stop one-shot configured on
    /// the weapon currently active in WeaponSlot.
    /// </summary>
    private void StopContinuousNozzleEffect(int slot)
    {
        // Cleanup continuous/charging nozzle effects
        CleanupContinuousFX();

        // Create cooldown effect
        if(_cooldownFXPrefab)
        {
            _cooldownFXObject = Instantiate(_cooldownFXPrefab, transform.position, transform.rotation, transform);
        }

        if (_weaponManagerComponent)
        {
            // Reads the weapon in the slot this follower tracks.
            WeaponAnimationClipCollection weaponVisuals = _weaponManagerComponent.GetActiveWeapon(WeaponSlot).WeaponAnimations;
            if (AudioManager.IsValidEvent(weaponVisuals.ContinuousAudioStopEventReference))
            {
                AudioManager.PlayOneShot(weaponVisuals.ContinuousAudioStopEventReference, weaponVisuals.ContinuousAudioSettings, transform.position);
            }
        }
    }

    /// <summary>
    /// Stops emission rather than destroying the object, so live particles can finish;
    /// ParticleAutoDestroy then removes the object once none remain. Clearing the field keeps a
    /// later call from handling the same object again.
    /// </summary>
    protected void CleanupCooldownFX()
    {
        if (_cooldownFXObject)
        {
            // destroy charging effects
            _cooldownFXObject.Stop();

            // Assign auto destroy to dissapear
            if (!_cooldownFXObject.GetComponent<ParticleAutoDestroy>())
            {
                _cooldownFXObject.gameObject.AddComponent<ParticleAutoDestroy>();
            }
            _cooldownFXObject = null;
        }
    }

    /// <summary>
    /// Same wind-down as CleanupCooldownFX, applied to the continuous particles. The fire sound is
    /// only stopped, not released, because the same instance starts again on the next
    /// OnStartFiring.
    /// </summary>
    protected void CleanupContinuousFX()
    {
        if (_continuousNozzleParticleObject)
        {
            // destroy charging effects
            _continuousNozzleParticleObject.Stop();

            // Assign auto destroy to dissapear
            if (!_continuousNozzleParticleObject.GetComponent<ParticleAutoDestroy>())
            {
                _continuousNozzleParticleObject.gameObject.AddComponent<ParticleAutoDestroy>();
            }
            _nozzleParticleObject = null;
        }
        if (_continuousFireEventInstance.isValid())
        {
            _continuousFireEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }

    private void PlayReloadFX()
    {
        _currentNozzleReloadFx?.SpawnFX(transform.position, transform.rotation, transform);
    }

    private void PlayReloadStoppedFX()
    {
        _currentNozzleReloadStoppedFx?.SpawnFX(transform.position, transform.rotation, transform);
    }

    /// <summary>
    /// Parameters match the OnDeathEvent signature and have defaults, so OnDestroy can call it
    /// without arguments. Both sounds stop immediately and are released; only another
    /// InitNozzleFollower call creates new instances.
    /// </summary>
    protected void StopNozzleEffects(HealthComponent context = null, CoreEntity source = null, EDamageType killingDamageType = EDamageType.EDT_Physical)
    {
        _continuousFireEventInstance.stop(STOP_MODE.IMMEDIATE);
        _continuousFireEventInstance.release();
        _continuousIdleEventInstance.stop(STOP_MODE.IMMEDIATE);
        _continuousIdleEventInstance.release();
    }

    // fires whenever the owner runs ondestroy on networked entities
    protected void OnDestroy()
    {
        // Unsubscribes the weapon and reload handlers first, then stops the audio, then removes
        // the death handler.
        DelinkNozzleEffect();
        StopNozzleEffects();
        if (_healthComponent)
        {
            _healthComponent.OnDeathEvent -= StopNozzleEffects;
        }
    }
}
