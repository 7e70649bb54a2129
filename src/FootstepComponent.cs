/*
 * Drives an entity's client-side footstep and movement feedback. StartClient subscribes Footstep
 * to the animation's footstep event and creates the idle, motion and foley FMOD instances,
 * starting only the idle loop. It also clones the movement emitter into a forward and a backward
 * copy. Each footstep spawns surface-dependent FX, an optional explosion and the foley sound. Each
 * client update swaps the idle and motion loops on horizontal speed, plays the emitter for the
 * travel direction relative to facing, and starts or stops camera shake. OnDestroy stops and
 * releases the loops and unsubscribes.
 */
using FMODUnity;
using UnityEngine;

public class FootstepComponent : EntitySubComponent
{
    [Header("Custom override FX")]
    public FXDescription CustomFootstepFX;

    [Header("Footstep Explosion")]
    public bool ExplodeOnFootstep;

    [HideInInspectorIfNot("ExplodeOnFootstep")]
    public ExplosionDescription FootstepExplosion;

    /// <summary>
    /// Footsteps are dropped while the absolute horizontal input is below this, but only for
    /// entities that have a movement controller.
    /// </summary>
    public float MinimumDirectionalInput = 0.001f;

    public EntitySizeType SizeFallback = EntitySizeType.Medium;

    [Header("Movement loop")]
    public AudioSettings ContinuousAudioLoopSettings;

    [EventRef(MigrateTo = "IdleAudioLoopEventReference")]
    public string IdleAudioLoopEvent;

    public EventReference IdleAudioLoopEventReference;

    [EventRef(MigrateTo = "MotionAudioLoopEventReference")]
    public string MotionAudioLoopEvent;

    public EventReference MotionAudioLoopEventReference;

    public ParticleSystem MovementEmitter;

    /// <summary>
    /// One threshold shared by the loop swap, both emitters and the screenshake check.
    /// </summary>
    public float MinimumSpeedToPlayMotionLoop = 0.5f;

    [HideInInspector]
    [SerializeField]
    private Vector2 _forwardsEmitterPosition = new Vector2(1f, 0f);

    [HideInInspector]
    [SerializeField]
    private Vector2 _backwardsEmitterPosition = new Vector2(-1f, 0f);

    [Header("Foley with footstep")]
    public EventReference FoleyEventReference;

    public string FoleyParameterName;

    public float FoleyParameterValue;

    [Header("Screenshake")]
    public float ScreenshakeWhileMoving;

    public float ScreenshakeFadeInTime = 0.1f;

    public float ScreenshakeFadeOutTime = 0.1f;

    [Header("Parameter")]
    public string SurfaceParameter = "Label_GroundSurface";

    /// <summary>
    /// Last frame's shake decision, so StartShake and StopShake fire only on changes rather than
    /// every frame.
    /// </summary>
    protected bool wasShaking;

    protected ParticleSystem ForwardsEmitter;

    protected ParticleSystem BackwardsEmitter;

    protected FMOD.Studio.EventInstance _idleLoopEventInstance;

    protected FMOD.Studio.EventInstance _motionLoopEventInstance;

    protected FMOD.Studio.EventInstance _foleyEventInstance;

    /// <summary>
    /// True while the motion loop is the one playing; this keeps each loop from being restarted
    /// every frame.
    /// </summary>
    protected bool _inMotion;

    public Vector2 ForwardsEmitterPosition
    {
        get
        {
            // Mirrors the stored offset by the facing multiplier and adds it to the entity
            // position; for example, offset (1,0), multiplier (-1,1) and position (5,2) give
            // (4,2). Without an aiming component the offset is used unflipped.
            return (Vector2)base.transform.position + Vector2.Scale(_forwardsEmitterPosition, this.AimingComponent ? this.AimingComponent.FacingDirectionVectorMultiplier : Vector2.one);
        }
        set
        {
            // Turns a world position back into a facing-neutral offset; this undoes the getter
            // when the multiplier's components are 1 or -1.
            _forwardsEmitterPosition = Vector2.Scale(this.AimingComponent ? this.AimingComponent.FacingDirectionVectorMultiplier : Vector2.one, value - (Vector2)base.transform.position);
        }
    }

    public Vector2 BackwardsEmitterPosition
    {
        get
        {
            return (Vector2)base.transform.position + Vector2.Scale(_backwardsEmitterPosition, this.AimingComponent ? this.AimingComponent.FacingDirectionVectorMultiplier : Vector2.one);
        }
        set
        {
            _backwardsEmitterPosition = Vector2.Scale(this.AimingComponent ? this.AimingComponent.FacingDirectionVectorMultiplier : Vector2.one, value - (Vector2)base.transform.position);
        }
    }

    protected override void StartClient()
    {
        base.StartClient();
        // This subscription is removed in OnDestroy.
        this.AnimationComponent.OnAnimationFootstep += Footstep;
        if (AudioManager.IsValidEvent(IdleAudioLoopEventReference))
        {
            _idleLoopEventInstance = RuntimeManager.CreateInstance(IdleAudioLoopEventReference);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(_idleLoopEventInstance, base.transform, GetComponent<Rigidbody2D>());
            ContinuousAudioLoopSettings.Apply(_idleLoopEventInstance);
            // Only the idle loop plays at start; the motion loop waits for UpdateClient to detect
            // enough speed.
            _idleLoopEventInstance.start();
        }
        if (AudioManager.IsValidEvent(MotionAudioLoopEventReference))
        {
            _motionLoopEventInstance = RuntimeManager.CreateInstance(MotionAudioLoopEventReference);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(_motionLoopEventInstance, base.transform, GetComponent<Rigidbody2D>());
            ContinuousAudioLoopSettings.Apply(_motionLoopEventInstance);
        }
        if (AudioManager.IsValidEvent(FoleyEventReference))
        {
            _foleyEventInstance = RuntimeManager.CreateInstance(FoleyEventReference);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(_foleyEventInstance, base.transform, GetComponent<Rigidbody2D>());
        }
        if (MovementEmitter)
        {
            // Both copies are children of this transform, placed at the world positions from the
            // still-unscaled offsets, and stopped until movement is detected.
            ForwardsEmitter = Object.Instantiate(MovementEmitter, ForwardsEmitterPosition, Quaternion.identity, base.transform);
            BackwardsEmitter = Object.Instantiate(MovementEmitter, BackwardsEmitterPosition, Quaternion.identity, base.transform);
            ForwardsEmitter.Stop();
            BackwardsEmitter.Stop();
            // Dividing by the lossy scale makes the offsets local, because UpdateClient assigns
            // them to localPosition, which the parent scale multiplies back; for example, offset 1
            // with scale 2 is stored as 0.5 and lands 1 world unit away.
            _forwardsEmitterPosition.x = _forwardsEmitterPosition.x * 1f / base.transform.lossyScale.x;
            _forwardsEmitterPosition.y = _forwardsEmitterPosition.y * 1f / base.transform.lossyScale.y;
            _backwardsEmitterPosition.x = _backwardsEmitterPosition.x * 1f / base.transform.lossyScale.x;
            _backwardsEmitterPosition.y = _backwardsEmitterPosition.y * 1f / base.transform.lossyScale.y;
        }
    }

    public void Footstep(Vector2 footstepPosition)
    {
        // Animation footsteps that fire while the input is essentially idle produce no FX,
        // explosion or foley.
        if (HasMovementController && Mathf.Abs(this.MovementController.DirectionalInput.x) < MinimumDirectionalInput)
        {
            return;
        }
        FXSurface surface = null;
        // The surface comes from the current floor collider; no floor, or a floor without an
        // FXSurface, yields Default.
        if (this.PhysicsComponent && this.PhysicsComponent.GetFloorCollider())
        {
            surface = this.PhysicsComponent.GetFloorCollider().GetComponent<FXSurface>();
        }
        FXSurfaceType type = (surface ? surface.SurfaceType : FXSurfaceType.Default);
        if (CustomFootstepFX != null && CustomFootstepFX.HasContent())
        {
            // The custom FX gets the surface kind as the value of SurfaceParameter, at the
            // footstep position.
            CustomFootstepFX.SpawnFX(footstepPosition, base.transform.rotation, SurfaceParameter, (float)type, null);
        }
        else
        {
            // The library FX is chosen by surface and entity size, falling back to SizeFallback
            // without a pathfinder, and is spawned at the entity position rather than at
            // footstepPosition.
            FXSurfaceLibrary.GetFootstepFX(type, HasPathfinder ? this.PathfinderComponent.Size : SizeFallback)?.SpawnFX(base.transform.position, base.transform.rotation);
        }
        if (ExplodeOnFootstep)
        {
            // The explosion points along the entity's up vector and is credited to its CoreEntity.
            FootstepExplosion.Explode(footstepPosition, base.transform.up, this.CoreEntity);
        }
        // Foley exists only if StartClient found a valid event; the same instance is restarted on
        // every footstep.
        if (_foleyEventInstance.isValid())
        {
            // The parameter is skipped only when the name is null.
            if (FoleyParameterName != null)
            {
                _foleyEventInstance.setParameterByName(FoleyParameterName, FoleyParameterValue);
            }
            _foleyEventInstance.start();
        }
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();
        // Without a physics component nothing below runs, so there are no loop swaps, emitters or
        // shake.
        if (!HasPhysicsComponent)
        {
            return;
        }
        // Switching is tied to _inMotion, so each branch runs once per transition: above the
        // threshold starts the motion loop, while at or below it returns to idle.
        if (Mathf.Abs(this.PhysicsComponent.GetVelocity(true).x) > MinimumSpeedToPlayMotionLoop && !_inMotion)
        {
            _idleLoopEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _motionLoopEventInstance.setParameterByName("IsMoving", 1f);
            // The instance is re-attached before each start so it keeps following this transform
            // and rigidbody.
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(_motionLoopEventInstance, base.transform, GetComponent<Rigidbody2D>());
            _motionLoopEventInstance.start();
            _inMotion = true;
        }
        else if (Mathf.Abs(this.PhysicsComponent.GetVelocity(true).x) <= MinimumSpeedToPlayMotionLoop && _inMotion)
        {
            _motionLoopEventInstance.setParameterByName("IsMoving", 0f);
            _motionLoopEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(_idleLoopEventInstance, base.transform, GetComponent<Rigidbody2D>());
            _idleLoopEventInstance.start();
            _inMotion = false;
        }
        // Positive when moving toward the facing direction; for example, velocity x = -3 with
        // FacingDirection -1 gives 3, which exceeds 0.5 and plays the forward emitter.
        float facingSpeed = this.PhysicsComponent.GetVelocity(true).x * (HasAimingComponent ? this.AimingComponent.FacingDirection : 1f);
        if (ForwardsEmitter)
        {
            // Repositioning every frame mirrors the emitter to the correct side when the facing
            // flips.
            ForwardsEmitter.transform.localPosition = Vector2.Scale(_forwardsEmitterPosition, HasAimingComponent ? this.AimingComponent.FacingDirectionVectorMultiplier : Vector2.one);
            if (facingSpeed > MinimumSpeedToPlayMotionLoop)
            {
                if (!ForwardsEmitter.isPlaying)
                {
                    ForwardsEmitter.Play();
                }
            }
            else if (ForwardsEmitter.isPlaying)
            {
                ForwardsEmitter.Stop();
            }
        }
        if (BackwardsEmitter)
        {
            BackwardsEmitter.transform.localPosition = Vector2.Scale(_backwardsEmitterPosition, HasAimingComponent ? this.AimingComponent.FacingDirectionVectorMultiplier : Vector2.one);
            // The backward emitter plays for motion away from the facing direction past the same
            // threshold.
            if (facingSpeed < -MinimumSpeedToPlayMotionLoop)
            {
                if (!BackwardsEmitter.isPlaying)
                {
                    BackwardsEmitter.Play();
                }
            }
            else if (BackwardsEmitter.isPlaying)
            {
                BackwardsEmitter.Stop();
            }
        }
        // Shake needs a positive amount, the entity inside the camera-bounds test with the -10
        // argument, and speed at or above the threshold; note that this uses >= while the emitters
        // use >.
        bool shouldShake = ScreenshakeWhileMoving > 0f && GameCamera.IsWithinCameraBounds(base.transform.position, -10f) && Mathf.Abs(facingSpeed) >= MinimumSpeedToPlayMotionLoop;
        if (shouldShake && !wasShaking)
        {
            GameCamera.StartShake(this, ScreenshakeWhileMoving, ScreenshakeFadeInTime);
        }
        else if (wasShaking && !shouldShake)
        {
            GameCamera.StopShake(this, ScreenshakeFadeOutTime);
        }
        wasShaking = shouldShake;
    }

    /// <summary>
    /// Stops both loops immediately, releases them, and unsubscribes from the animation event added
    /// in StartClient.
    /// </summary>
    private void OnDestroy()
    {
        _motionLoopEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        _motionLoopEventInstance.release();
        _idleLoopEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        _idleLoopEventInstance.release();
        if (_foleyEventInstance.isValid())
        {
            _foleyEventInstance.release();
            _foleyEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        this.AnimationComponent.OnAnimationFootstep -= Footstep;
    }
}
