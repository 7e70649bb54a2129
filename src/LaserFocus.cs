/*
 * Runs a laser beam for a ParticleWeapon on the client, from the moment firing starts until it
 * stops. StartBeam builds one list of beam objects per nozzle, with one beam for each
 * LaserBeamDescriptions entry, and records the start time. Each UpdateClient recasts every beam
 * from its nozzle, narrows the beams over time and gathers whatever they hit into
 * _hitHealthcomponentProxies. PulseDamage runs on each fire tick: it raises damage, knockback and
 * screen shake by the same progress value, then hits the gathered set. EndBeam destroys all beam
 * objects, either when firing stops or when the owner dies.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

[CreateAssetMenu(menuName = "Custom/WeaponMods/LaserFocus")]
public class LaserFocus : WeaponMod
{

    /// <summary>
    /// Each entry yields one beam per nozzle, so a two-nozzle weapon with three entries spawns six
    /// beam objects.
    /// </summary>
    public List<LaserBeamDescription> LaserBeamDescriptions = new();

    [Header("Beam size")]
    public float Length = 5.0f;
    public float StartWidth = 1.0f;
    public float MinWidth = 0.3f;
    public float TimeToReachMax = 2.0f;

    [Header("Damage growth")]
    public float StartDamage = 3f;
    public float MaxDamage = 7f;
    public float StartKnockback = 1.0f;
    public float EndKnockback = 3.0f;
    [Tooltip("should only be enabled when particle effect is not a material attached to the line renderer")]
    public bool UseLineRendererLength = false;
    /// <summary>
    /// Shake strength grows from StartScreenshake to EndScreenshake; the two durations go straight
    /// to GameCamera.Shake on each tick.
    /// </summary>
    public float StartScreenshake = 0.0f;
    public float EndScreenshake = 0.2f;
    public float ScreenshakeTickDuration = 0.5f;
    public float ScreenshakeTickFadeoutDuration = 0.3f;

    [Header("Base Damage Description")]
    public DamageDescription Damage = new();

    public bool BlockedByImpassable = true;
    public bool BlockedByEntities = true;

    [Header("VFX & SFX")]
    public ParticleSystem ImpactVFX;
    public EventReference ImpactLoopEvent;
    public AudioSettings ImpactAudioSettings = new();

    /// <summary>
    /// The outer index is the nozzle ID and the inner list holds one beam per description.
    /// UpdateClient indexes this by nozzle count, so it is filled only by StartBeam and emptied
    /// only by EndBeam.
    /// </summary>
    protected List<List<InstantiatedLaserBeam>> _instantiatedLasers = new();
    /// <summary>
    /// CastBeam fills this during UpdateClient and PulseDamage reads it. Being a set, a proxy added
    /// by several beams is held once and is hit once per tick.
    /// </summary>
    protected HashSet<HealthComponentProxy> _hitHealthcomponentProxies = new();

    /// <summary>
    /// Stays -1 until the first StartBeam.
    /// </summary>
    protected float _startTime = -1.0f;
    /// <summary>
    /// Example: TimeToReachMax 2 and 1 s since the start gives 0.5, so width is 0.65 and damage is
    /// 5 with the defaults. A TimeToReachMax of 0 or less jumps straight to 1.
    /// </summary>
    private float _progress => Mathf.Clamp01(TimeToReachMax > 0 ? (Time.time - _startTime) / TimeToReachMax : 1.0f);

    #region override default methods

    public override void ActivateWeaponModClient()
    {
        base.ActivateWeaponModClient();

        // Hooks are added only for a ParticleWeapon; DisableWeaponModClient applies the same test
        // so subscribe and unsubscribe stay paired.
        if (_ownerWeapon is ParticleWeapon)
        {
            _ownerWeapon.OnStartFiring += StartBeam;
            _ownerWeapon.OnFire += PulseDamage;
            _ownerWeapon.OnStopFiring += EndBeam;
            // If the owner is destroyed mid-fire, the beam objects are removed instead of
            // outliving it.
            _ownerWeapon.Owner.OnEntityDestroy += EndBeamOnDeath;
        }
    }

    private void StartBeam(int slot)
    {
        // Depends on _instantiatedLasers being empty on entry, as EndBeam leaves it, so that index
        // nozzle refers to the list appended just below.
        for (int nozzle = 0; nozzle < _owner.AnimationComponent.GetNozzleCount(WeaponSlot); nozzle++)
        {
            _instantiatedLasers.Add(new List<InstantiatedLaserBeam>());
            foreach (LaserBeamDescription config in LaserBeamDescriptions)
            {
                InstantiatedLaserBeam beam = new()
                {
                    Offset = config.LaserBeamOffset,
                    InstantiatedObject = Instantiate(config.LaserBeamPrefab),
                    UseLineRendererLengthForFirstParticle = UseLineRendererLength
                };
                _instantiatedLasers[nozzle].Add(beam);
                // Every LineRenderer under the prefab is cached, so SetLaserWidth can resize all
                // of them.
                foreach (LineRenderer lineRenderer in beam.InstantiatedObject.GetComponentsInChildren<LineRenderer>())
                {
                    beam.CacheLineRenderer(lineRenderer);
                }
                beam.SetLaserWidth(StartWidth);
                beam.CacheImpactFX(ImpactVFX, ImpactLoopEvent, ImpactAudioSettings);

                List<ParticleSystem> childParticleSystems = new();
                // Particle systems on the children are cached alongside the line renderers.
                ZENMERENUtility.GetComponentsOnlyInChildren(beam.InstantiatedObject.transform, ref childParticleSystems);
                beam.CacheChildParticleSystems(childParticleSystems);
                beam.SetLaserWidth(StartWidth);
                beam.CacheImpactFX(ImpactVFX, ImpactLoopEvent, ImpactAudioSettings);
            }
        }

        // Resetting the start time sets _progress back to 0 for this burst, and damage restarts at
        // StartDamage.
        _startTime = Time.time;
        Damage.Damage = StartDamage;

        // Casting at once places the beams and fills the hit set before the next frame's update.
        UpdateClient();
    }

    public override void UpdateClient()
    {
        base.UpdateClient();
        // Outside a firing burst there are no beams to cast.
        if (_instantiatedLasers.Count <= 0)
        {
            return;
        }

        float width = Mathf.Lerp(StartWidth, MinWidth, _progress);
        float length = Length;
        // The set is cleared once per cast, so PulseDamage sees the targets of every nozzle's
        // beams.
        _hitHealthcomponentProxies.Clear();
        // The hit set was just cleared, so it ends up holding the targets of every nozzle's beams
        // from this cast only.
        for (int nozzleID = 0; nozzleID < _owner.AnimationComponent.GetNozzleCount(WeaponSlot); nozzleID++)
        {

            Quaternion nozzleRotation = _owner.AnimationComponent.GetNozzleTransform(WeaponSlot, nozzleID).rotation;
            Vector2 nozzleVector = _owner.AnimationComponent.GetAimDirection(WeaponSlot, nozzleID);
            float lengthRotation = Vector2.Angle(Vector2.zero, nozzleVector) + 45;
            Vector2 nozzlePosition = _owner.AnimationComponent.GetNozzlePosition(WeaponSlot, nozzleID);

            foreach (InstantiatedLaserBeam beam in _instantiatedLasers[nozzleID])
            {
                // The team's projectile mask and the two blocking flags decide what stops the
                // beam; hits are added to the shared set by reference.
                beam.CastBeam(
                    nozzlePosition,
                    length, width, lengthRotation, _owner.AnimationComponent.GetAimDirection(WeaponSlot, nozzleID),
                    PhysicsDefines.GetTeamProjectileLayerCollisionMask(_owner.EntityTeam),
                    BlockedByImpassable, BlockedByEntities,
                    ref _hitHealthcomponentProxies,
                    nozzleRotation);
            }
        }
    }

    private void PulseDamage(int slot)
    {

        // Damage and knockback are recomputed on every tick, so later ticks of a long burst hit
        // harder.
        Damage.Damage = Mathf.Lerp(StartDamage, MaxDamage, _progress);
        Damage.KnockbackPower = Mathf.Lerp(StartKnockback, EndKnockback, _progress);

        // Shake is requested once per nozzle whose position passes the camera-bounds test, so two
        // visible nozzles shake twice per tick.
        for (int i = 0; i < _owner.AnimationComponent.GetNozzleCount(WeaponSlot); i++)
        {
            Vector3 pos = _owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i);

            if (GameCamera.IsWithinCameraBounds(pos, -10f))
            {
                GameCamera.Shake(ScreenshakeTickDuration, Mathf.Lerp(StartScreenshake, EndScreenshake, _progress), 0.0f, ScreenshakeTickFadeoutDuration);
            }
        }

        // The direction comes from nozzle 0's aim and the targets are those from the latest
        // UpdateClient.
        Damage.Hit(_hitHealthcomponentProxies, _owner, _owner.AnimationComponent.GetAimDirection(WeaponSlot, 0));
    }

    /// <summary>
    /// The slot argument is ignored; every nozzle's beams are cleaned up and destroyed, leaving the
    /// list empty for the next StartBeam.
    /// </summary>
    private void EndBeam(int slot)
    {
        foreach (List<InstantiatedLaserBeam> nozzle in _instantiatedLasers)
        {
            foreach (InstantiatedLaserBeam beam in nozzle)
            {
                beam.DestroyAndCleanUp();
                Destroy(beam.InstantiatedObject);
            }
            nozzle.Clear();
        }

        _instantiatedLasers.Clear();
    }

    /// <summary>
    /// EndBeam ignores its argument, so any value works here.
    /// </summary>
    private void EndBeamOnDeath(CoreEntity owner)
    {
        EndBeam(0);
    }

    public override void DisableWeaponModClient()
    {
        base.DisableWeaponModClient();

        if (_ownerWeapon is ParticleWeapon)
        {
            _ownerWeapon.OnStartFiring -= StartBeam;
            _ownerWeapon.OnFire -= PulseDamage;
            _ownerWeapon.OnStopFiring -= EndBeam;
            _ownerWeapon.Owner.OnEntityDestroy -= EndBeamOnDeath;
        }
    }

    /// <summary>
    /// Beam objects are also removed when this mod instance is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        EndBeam(0);
    }
    #endregion
}
