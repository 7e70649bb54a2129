/*
 * Projectile driven by a ParticleSystem, with an optional FMOD sound. Awake prepares one sound
 * instance. SetOwner hands the owner and its team's collision mask to ParticleEffectDamage. Play
 * and Stop drive the particles and the sound together.
 */
using UnityEngine;

using FMODUnity;
using FMOD.Studio;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleProjectileComponent : ProjectileComponent
{
    /// <summary>
    /// The attribute lets FMOD migrate this string path into AudioEventReference.
    /// </summary>
    [EventRef(MigrateTo = nameof(AudioEventReference))]
    public string AudioEvent;
    public EventReference AudioEventReference;

    protected ParticleSystem _particleSystem;
    protected ParticleEffectDamage _effectDamage;

    protected EventInstance _eventInstance;

    protected override void Awake()
    {
        base.Awake();

        _particleSystem = GetComponent<ParticleSystem>();
        _effectDamage = GetComponent<ParticleEffectDamage>();

        if (AudioManager.IsValidEvent(AudioEventReference))
        {
            // The instance is created once and reused by every Play and Stop. Attaching it with
            // the Rigidbody2D lets FMOD follow this transform's position and velocity.
            _eventInstance = RuntimeManager.CreateInstance(AudioEventReference);

            if (_eventInstance.isValid())
            {
                RuntimeManager.AttachInstanceToGameObject(_eventInstance, transform, GetComponent<Rigidbody2D>());
            }
        }
    }

    public override void SetOwner(CoreEntity owningEntity, Weapon source)
    {
        base.SetOwner(owningEntity, source);
        
        _effectDamage.SetOwner(owningEntity, PhysicsDefines.GetTeamProjectileLayerCollisionMask(owningEntity.EntityTeam));
    }

    public void Play()
    {
        if (_particleSystem != null)
        {
            _particleSystem.Play();
        }
        if (_eventInstance.isValid())
        {
            _eventInstance.start();
        }
    }

    public void Stop()
    {
        if (_particleSystem != null)
        {
            _particleSystem.Stop();
        }
        if (_eventInstance.isValid())
        {
            // ALLOWFADEOUT lets the sound fade out instead of cutting off.
            _eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }

    public bool IsPlaying()
    {
        // Only the particles count here, so a sound still fading out does not make this true.
        return _particleSystem != null && _particleSystem.isPlaying;
    }
}
