/*
 * Drives a networked 2D character's locomotion: horizontal acceleration, grounded and mid-air
 * jumps, crouching and hiding with collider resizing, a charge-limited shoulder bash that damages
 * entities it sweeps through, and knockback with stumbling. Each authority fixed step runs bash
 * handling, then crouch handling, then acceleration, and the late update resets mid-air counters
 * once grounded. Input methods set flags or call the action methods, and state flips and effects
 * are sent through the RPC helper while knockback goes through Command. Movement modifiers from
 * several sources are multiplied into shared factors, and the base movement forces are recomputed
 * whenever they change. PreStartClient must run before use, since it caches the collider's
 * standing dimensions, the jump velocity and the movement forces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PhysicsComponent))]
[DisallowMultipleComponent]
public class MovementController : EntitySubComponent
{
    /// <summary>
    /// Defines the character's Movement properties.
    /// Speed, Jump 
    /// </summary>
    [Header("Movement")]
    [Tooltip("Speed at which the character moves normally")]
    public float MoveSpeed = 6.0f;
    public float MaxHorizontalForce = 10f;
    /// <summary>
    /// When true, a grounded character with no horizontal input gets a force against its current
    /// velocity instead of none, giving the dull stop in CalculateAcceleration.
    /// </summary>
    public bool CounterSteerForStandStill = true;

    [Header("Jumping")]
    [Tooltip("Max height you can jump")]
    public float MaxJumpHeight = 4.0f;
    [Tooltip("While jumping, if you release the jump button, by how much do we dampen the jump")]
    public float JumpReleaseDampen = 0.5f;
    [Tooltip("The amount we reduce the jump value with if you jump a second time")]
    public float DoubleJumpDeduction = 0.66f;
    /// <summary>
    /// When false, a single mid-air bash since the last landing blocks any further mid-air jump.
    /// </summary>
    public bool CanJumpAfterMidAirShoulderBash = false;
    [Tooltip("How many mid-air jumps can we perform")]
    public int MaxMidAirJumps = 1;

    public bool CanJump = true;
    
    [Header("Crouching")]
    [Tooltip("Used to check if we can crouch")]
    public bool CanCrouch = false;
    [Tooltip("Speed at which the character crouch moves")]
    public float CrouchMoveSpeed = 3f;
    [Tooltip("The multiplied size of the collider while crouching")]
    public Vector2 CrouchSizeMultiplier = new Vector2(1f, 0.5f);

    [Header("ShoulderBashing")]
    [Tooltip("Used to check if we can roll")]
    public bool CanShoulderBash = false;
    public bool CanJumpWhileShoulderBashing = false;
    public bool CanShoulderBashAfterMidAirJump = false;
    public bool CanShoulderBashWhileInAir = true;
    [Tooltip("Speed at which the character rolls")]
    public float ShoulderBashSpeed = 500f;
    [Tooltip("Time it takes for the character to stop bashing")]
    public float ShoulderBashTime = 1.5f;
    /// <summary>
    /// Seconds after a bash ends during which ConsumeShoulderBashCharge refuses to hand out a
    /// charge.
    /// </summary>
    public float CooldownBetweenShoulderBashes = 0.5f;
    /// <summary>
    /// This only gates the per-step entity check in HandleShoulderBashing; the graze at bash start
    /// and the forward cast at bash end run whenever ShoulderBashCollider is set.
    /// </summary>
    public bool ShoulderBashCollidesWithEntities = false;                        //Our shoulderbash will collide with entities, knocking them back and possibly stopping on a collision

    [HideInInspectorIfNot(nameof(ShoulderBashCollidesWithEntities))]    //If the darn roll is set to collide with entities
    public float OnBashCastForwardDistance = 0.5f; //This helps ensure that we don't barely miss any entities

    [HideInInspectorIfNot(nameof(ShoulderBashCollidesWithEntities), nameof(ShoulderBashCollidesWithEntities))]    //If the darn roll is set to collide with entities
    public bool ShoulderBashCollidesStopsOnEntityCollision = false;              //Our shoulderbash will stop as soon as it bumps into an entity

    [HideInInspectorIfNot(nameof(ShoulderBashCollidesStopsOnEntityCollision), nameof(ShoulderBashCollidesWithEntities))]    //If the darn roll is set to stop on collision
    public EntitySizeType MinsizeToStopBash = EntitySizeType.Medium;            //a threshhold on what size the entity has to be for us to stop our roll

    [HideInInspectorIfNot(nameof(ShoulderBashCollidesWithEntities))]   //Damage for dashing into someone, doesn't count when we actually stop on them, unless they weren't big enough to count for the above property
    public DamageDescription ShoulderBashGrazeDamage = new DamageDescription();

    [HideInInspectorIfNot(nameof(ShoulderBashCollidesStopsOnEntityCollision), nameof(ShoulderBashCollidesWithEntities))]
    public Collider2D ShoulderBashCollider;

    /// <summary>
    /// Magnitude of the knockback applied by BounceBackOnShoulderBashCollision.
    /// </summary>
    public float ShoulderBashCollisionBumpbackForce = 10f;
    /// <summary>
    /// While bashing, RPCKnockback drops any scaled force at or below this, and
    /// KnockBackWhileDashing ends the bash for any force above it.
    /// </summary>
    public float MinKnockbackForceToInteruptBash = 18f;

    [HideInInspectorIfNot(nameof(ShoulderBashCollidesWithEntities))]
    public float AdditionalUpwardsForceAdjustment = 10f;

    [HideInInspectorIfNot(nameof(ShoulderBashCollidesWithEntities))]
    public DamageDescription ShoulderBashFinalDamage = new DamageDescription();

    [Tooltip("Starting from this amount, the character starts to stumble")]
    public float MinForceToStumble;
    [Tooltip("Starting from this amount, the character is actually knocked back")]
    public float MinForceToKnockback;
    [Header("Knockback & Stumbling")]
    public float KnockbackAngleAdjustment = 30f;
    [Tooltip("Used to see if we can be knocked back")]
    public float KnockbackMultiplier = 1f;

    [Tooltip("")]
    public float AdditionalKnockbackMultiplierWhileCrouching = 0.5f;

    /// <summary>
    /// Seconds after a stumble during which another stumble is skipped; the knockback itself still
    /// applies.
    /// </summary>
    public float StumbleImmunityInterval = 1.5f;

    /// <summary>
    /// Picks which of two velocity blends RPCKnockback uses for impacts.
    /// </summary>
    public bool KnockbackOverridesCurrentVelocity;

    public PlayMakerFSM StumbleEventTarget;

    [FSMGlobalTransitionAttribute(nameof(StumbleEventTarget))]
    public string StumbleFSMEvent;

    [Header("FX")]
    public FXDescription JumpFX;
    public FXDescription AirJumpFX;

    public FXDescription ShoulderBashFX;
    public FXDescription ShoulderBashCollisionFX;

    public FXDescription CrouchFX;
    public FXDescription StandupFX;

    [Header("Events")]
    public OnJumpEvent OnJump;
    public OnShoulderBashEvent OnShoulderBash;
    public OnShoulderBashEndEvent OnShoulderBashEnd;
    public OnCrouchEvent OnCrouch;
    public OnCrouchEndEvent OnCrouchEnd;
    public OnHideEvent OnHide;
    public OnHideEndEvent OnHideEnd;
    public OnKnockbackEvent OnKnockback;
    public OnStumbleEvent OnStumble;
    public OnStunEvent OnStun;

    private CharacterClassStormboy _characterClassStormboy;
    /// <summary>
    /// Resolves the class component's character class once and caches it; while it stays null,
    /// every access retries, and the Actual* properties fall back to this component's own
    /// serialized values.
    /// </summary>
    protected CharacterClassStormboy Stormboy
    {
        get
        {
            if (!_characterClassStormboy && CoreEntity.HasClassComponent)
            {
                _characterClassStormboy = CoreEntity.ClassComponent.CharacterClass as CharacterClassStormboy;
            }

            return _characterClassStormboy;
        }
    }

    protected FXDescription ActualShoulderBashFX
    {
        get { return Stormboy ? Stormboy.StormboyShoulderBashFX : ShoulderBashFX; }
    }

    protected DamageDescription ActualShoulderBashGrazeDamage
    {
        get { return Stormboy ? Stormboy.StormboyShoulderBashGrazeDamage : ShoulderBashGrazeDamage; }
    }

    protected DamageDescription ActualShoulderBashFinalDamage
    {
        get { return Stormboy ? Stormboy.StormboyShoulderBashFinalDamage : ShoulderBashFinalDamage; }
    }

    protected float ActualShoulderDashSpeed
    {
        get { return Stormboy ? Stormboy.StormboyShoulderBashSpeed : ShoulderBashSpeed; }
    }

    protected Vector2 ActualShoulderBashFXPosition
    {
        // For Stormboy the bash effect starts at the jetpack exhaust attachment point; otherwise
        // at the aiming sense position.
        get { return Stormboy ? AnimationComponent.GetPointAttachmentWorldPosition(Stormboy.JetpackExhaustSlot) : AimingComponent.SensePosition; }
    }

    protected Quaternion ActualShoulderBashFXRotation
    {
        get { return Stormboy ? Quaternion.Euler(0f, 0f, AnimationComponent.GetPointAttachmentWorldRotation(Stormboy.JetpackExhaustSlot)) : Quaternion.identity; }
    }

    protected Vector2 ActualShoulderBashFXScale
    {
        get { return Stormboy ? ZENMERENUtility.CounterParentScale(transform) : Vector2.one; }
    }

    protected Transform ActualShoulderBashFXParent
    {
        // Stormboy bash effects are parented to this transform, others get a null parent.
        get { return Stormboy ? transform : null; }
    }

    /// <summary>
    /// Starts at MaxShoulderBashCharges in PreStartClient, drops by one per bash in
    /// ConsumeShoulderBashCharge and refills one per ShoulderBashChargeCooldown in
    /// HandleShoulderBashing.
    /// </summary>
    public int CurrentNumberOfShoulderBashCharges { get; protected set; }
    /// <summary>
    /// Accumulates only while charges are below the maximum, keeping any excess beyond a full
    /// cooldown.
    /// </summary>
    public float ShoulderBashCooldownElapsed { get; protected set; }

    public bool IsCrouching { get; protected set; }
    public bool IsHiding { get; protected set; }

    /// <summary>
    /// At most one entry per Source object; the three fields below hold the product of all entries.
    /// </summary>
    protected List<MovementModifier> _movementModifiers = new List<MovementModifier>();
    /// <summary>
    /// Only the x component feeds RecalculateBaseMovementForces.
    /// </summary>
    protected Vector2 _movementModifier = Vector2.one;
    protected float _jumpModifier = 1f;
    protected float _KnockbackModifier = 1f;

    /// <summary>
    /// -1 while idle; IsShoulderBashing is true whenever this is above zero.
    /// </summary>
    protected float _shoulderBashingEndTime = -1f;
    /// <summary>
    /// Always 1 or -1; BounceBackOnShoulderBashCollision flips it temporarily and restores it.
    /// </summary>
    protected int _shoulderBashDirection = 1;

    /// <summary>
    /// Its y component is passed as the vertical force in every CalculateAcceleration call.
    /// </summary>
    public Vector2 Acceleration { get; protected set; }
    public Vector2 DirectionalInput { get; protected set; }

    /// <summary>
    /// Velocity for a MaxJumpHeight jump, computed in PreStartClient and used as the base for
    /// mid-air jumps and the getters.
    /// </summary>
    protected float _maxJumpVelocity = 0f;

    /// <summary>
    /// Set when standing up was blocked by geometry; HandleCrouching keeps calling TryStopCrouching
    /// each fixed step while it is set.
    /// </summary>
    protected bool _attemptingToStand = false;
    /// <summary>
    /// Held true while crouch input is down, so HandleCrouching starts the crouch as soon as the
    /// character is grounded.
    /// </summary>
    protected bool _attemptingToCrouch = false;

    /// <summary>
    /// Trimmed standing dimensions captured in PreStartClient, restored by IncreaseColliderSize and
    /// used by CanStand.
    /// </summary>
    protected Vector2 _originalStandingOffset = Vector2.zero;
    protected Vector2 _originalStandingSize = Vector2.zero;

    /// <summary>
    /// Shared by every cast in this class; each cast reports at most 16 hits.
    /// </summary>
    protected RaycastHit2D[] _hitBuffer = new RaycastHit2D[16];
    /// <summary>
    /// Entities already damaged during the current bash, so each one takes graze or final damage
    /// once; cleared in EndShoulderBash.
    /// </summary>
    protected HashSet<CoreEntity> _shoulderBashGrazedEntities = new HashSet<CoreEntity>();

    protected CapsuleCollider2D _capsuleCollider2D;
    protected bool _unlimitedJumps = false;
    protected int _currentNumberOfMidAirJumps = 0;
    protected int _currentNumberOfMidAirBashes = 0;

    /// <summary>
    /// Starts at 0, so a bash within CooldownBetweenShoulderBashes seconds of startup is refused.
    /// </summary>
    protected float _lastShoulderBashEndTime = 0f;


    public int MaxShoulderBashCharges = 2;
    public float ShoulderBashChargeCooldown = 5f;





    public float BaseGroundMovementForce { get; protected set; }
    public float BaseAirMovementForce { get; protected set; }
    public float BaseCrouchMovementForce { get; protected set; }

    protected float _laststumbleTimeStamp = 0f;
    /// <summary>
    /// Last input read from the network stream; UpdateClient copies it into DirectionalInput on
    /// non-owned copies.
    /// </summary>
    protected Vector2 _networkedDirectionalInput = Vector2.zero;

    #region Utility and Helpers

    /// <summary>
    /// The owner writes DirectionalInput and other copies read it back, after the base
    /// serialization on both sides so the stream items line up in the same order.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        //You kind of need both these lines at the top of the script!
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            // This is our player. Send updates to the server.
            stream.SendNext(DirectionalInput);
        }
        else
        {
            // This is someone else's player. Receive updates from the server
            _networkedDirectionalInput = (Vector2)stream.ReceiveNext();
        }
    }
    protected override void UpdateClient()
    {
        base.UpdateClient();

        // Non-owned copies take the owner's input so their acceleration follows it.
        if (!photonView.IsMine && _networkedDirectionalInput != DirectionalInput)
        {
            DirectionalInput = _networkedDirectionalInput;
        }
    }

    protected override void PreStartClient()
    {
        base.PreStartClient();

        // The capsule is optional; every collider method returns early without it.
        _capsuleCollider2D = GetComponent<CapsuleCollider2D>();
        if (_capsuleCollider2D)
        {
            _originalStandingOffset = _capsuleCollider2D.offset;
            _originalStandingSize = _capsuleCollider2D.size;

            //Trim down the size of the CapsuleCollider2D so it doesnt clip through corners
            Vector2 lossyScale = transform.lossyScale;
            lossyScale.x = 1/lossyScale.x;
            lossyScale.y = 1/lossyScale.y;
            _originalStandingSize -= (lossyScale * 0.05f) * 2;
            _capsuleCollider2D.offset = _originalStandingOffset;
            _capsuleCollider2D.size = _originalStandingSize;
        }

        // v = sqrt(2 * |g| * h); with g = -9.81 and h = 4 this is about 8.86.
        _maxJumpVelocity = Mathf.Sqrt(Mathf.Abs(2 * Physics2D.gravity.y * MaxJumpHeight));

        _KnockbackModifier = KnockbackMultiplier;

        // Needs PhysicsComponent's friction values, which feed the force calculation.
        RecalculateBaseMovementForces();

        if (ShoulderBashCollider)
        {
            //Set the layer to match Hitboxes for moving entities
            ShoulderBashCollider.gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(EntityTeam);
            ShoulderBashCollider.gameObject.SetActive(false);
        }

        CurrentNumberOfShoulderBashCharges = MaxShoulderBashCharges;
        // Only the local copy with a health component turns incoming damage force into knockback.
        if (HasHealthComponent && IsLocal)
        {
            HealthComponent.OnTakeDamageEvent += KnockbackOnTakeDamage;
        }
    }

    protected void KnockbackOnTakeDamage(TakeDamageDescription description)
    {
        // Sends the damage force as an impact knockback, since isImpact defaults to true.
        Knockback(description.Force);
    }

    /// <summary>
    /// Bash handling runs first so IsShoulderBashing is current when CalculateAcceleration checks
    /// it, and crouch handling runs before acceleration so IsCrouching picks the crouch force.
    /// </summary>
    protected override void FixedUpdateAuthority()
    {
        base.FixedUpdateAuthority();
        HandleShoulderBashing();
        HandleCrouching();
        CalculateAcceleration();
    }

    protected override void LateUpdateAuthority()
    {
        base.LateUpdateAuthority();

        // Landing restores the mid-air jump and mid-air bash allowance.
        if (PhysicsComponent.Grounded)
        {
            _currentNumberOfMidAirJumps = 0;
            _currentNumberOfMidAirBashes = 0;
        }
    }

    /// <summary>
    /// Skips all horizontal force while frozen, under root motion, stumbling or bashing. In the air
    /// it uses the air force, but switches to the ground force when there is no input or when
    /// adding it would not push past MoveSpeed in the input's direction: with MoveSpeed 6 and
    /// ground force 2, velocity 3 gives 3 + 2 = 5 &lt; 6, so the ground force is used, while
    /// velocity 5 gives 7 and keeps the air force.
    /// </summary>
    protected void CalculateAcceleration()
    {
        if (PhysicsComponent.Frozen || AnimationComponent.HasCollectedRootmotion() || AnimationComponent.Stumbling || IsShoulderBashing)
        {
            return;
        }

        float maxSpeed = 0f;
        if (PhysicsComponent.Grounded)
        {
            maxSpeed = IsCrouching ? BaseCrouchMovementForce : BaseGroundMovementForce;
        }
        else
        {
            maxSpeed = BaseAirMovementForce;
            if (DirectionalInput.x > 0f)
            {
                //if we are not at our move speed, we need to revert back to our ground friction
                if (PhysicsComponent.GetVelocity().x + BaseGroundMovementForce < MoveSpeed)
                {
                    maxSpeed = BaseGroundMovementForce;
                }

            }
            else if (DirectionalInput.x < 0f)
            {
                //if we dont too 
                if (PhysicsComponent.GetVelocity().x - BaseGroundMovementForce > -MoveSpeed)
                {
                    maxSpeed = BaseGroundMovementForce;
                }
            }
            else
            {
                maxSpeed = BaseGroundMovementForce;
            }
        }


        //Counter-act the input to create a dull stop
        if (DirectionalInput.x == 0f && PhysicsComponent.Grounded && CounterSteerForStandStill)
        {
            float velocity = PhysicsComponent.GetVelocity().x;
            if (velocity < 0f)
            {
                PhysicsComponent.ApplyForce(new Vector2(Mathf.Min(maxSpeed, -velocity), Acceleration.y));
            }
            else if (velocity > 0f)
            {
                PhysicsComponent.ApplyForce(new Vector2(Mathf.Max(-maxSpeed, -velocity), Acceleration.y));

            }
        }
        else
        {
            // Input scales the chosen force directly, so half input gives half force.
            PhysicsComponent.ApplyForce(new Vector2(DirectionalInput.x * maxSpeed, Acceleration.y));

        }
    }

    private void RecalculateBaseMovementForces()
    {
        // Each force is the one PhysicsHelper gives for the modified speed against the matching
        // friction; only the modifier's x scales speed.
        BaseAirMovementForce = PhysicsHelper.CalculateForceNeededToReachSpeed(MoveSpeed * _movementModifier.x, PhysicsComponent.AirFriction.x);
        BaseGroundMovementForce = PhysicsHelper.CalculateForceNeededToReachSpeed(MoveSpeed * _movementModifier.x, PhysicsComponent.GroundFriction.x);
        BaseCrouchMovementForce = PhysicsHelper.CalculateForceNeededToReachSpeed(CrouchMoveSpeed * _movementModifier.x, PhysicsComponent.GroundFriction.x);
    }

    #endregion

    #region Jumping

    /// <summary>
    /// A grounded jump applies the velocity needed for the height minus the current vertical
    /// velocity (height 4 and vy -1 give 8.86 + 1 = 9.86), scaled by _jumpModifier. A mid-air jump
    /// ignores height and sets vy from _maxJumpVelocity; its counter rises before the _jumpModifier
    /// check, so a zero modifier still uses up the jump.
    /// </summary>
    public void Jump(float height)
    {
        if (!CanJump ||
            PhysicsComponent.Frozen ||
            (IsShoulderBashing && !CanJumpWhileShoulderBashing))
        {
            return;
        }

        //Grounded jump
        float jumpVelocity = Mathf.Sqrt(Mathf.Abs(2 * Physics2D.gravity.y * height));

        //jump normally
        if (PhysicsComponent.Grounded)
        {
            jumpVelocity -= PhysicsComponent.GetVelocity().y;
            PhysicsComponent.ApplyForce(new Vector2(0, jumpVelocity * _jumpModifier));
            // False marks a grounded jump so RPCJump spawns JumpFX.
            RPC(nameof(RPCJump), false);
        }
        else
        {
            //if midAir jump; cache the horizontal velocity and add our velocity back
            if (CanJumpAfterMidAirShoulderBash || _currentNumberOfMidAirBashes <= 0)
            {
                if (_unlimitedJumps || _currentNumberOfMidAirJumps < MaxMidAirJumps)
                {
                    if (!_unlimitedJumps)
                    {
                        _currentNumberOfMidAirJumps++;
                    }

                    if (_jumpModifier <= 0f)
                    {
                        return;
                    }

                    Vector2 velocity = PhysicsComponent.GetVelocity();
                    velocity.y = _maxJumpVelocity * _jumpModifier * DoubleJumpDeduction;
                    PhysicsComponent.SetVelocity(velocity);
                    RPC(nameof(RPCJump), true);
                }
            }
        }
    }

    [PunRPC]
    private void RPCJump(bool isInAir)
    {
        // Picks the air or ground jump effect, then raises OnJump either way.
        if (isInAir)
        {
            //Mid-air jump, not the first jump
            AirJumpFX?.SpawnFX(transform.position);
        }
        else
        {
            //First jump
            JumpFX?.SpawnFX(transform.position);
        }

        OnJump?.Invoke();
    }

    /// <summary>
    /// Only dampens while rising, then turns two-way collision back on, which also ends a
    /// fall-through started by OnFallThroughFloorTrigger.
    /// </summary>
    protected void CancelJump()
    {
        //if falling, we no longer need to dampen the velocity
        Vector2 velocity = PhysicsComponent.GetVelocity();
        if (velocity.y > 0f)
        {
            velocity.y = velocity.y * JumpReleaseDampen;
            PhysicsComponent.SetVelocity(velocity);
        }
        PhysicsComponent.SetTwoWayCollision(true, true);
    }

    #endregion

    #region Hiding and Standing Up

    /// <summary>
    /// Allows the character to re-orient the game entity
    /// </summary>
    public void StartHiding()
    {
        // Clears any pending stand-up and flips the aim before the RPC sets IsHiding and shrinks
        // the collider.
        _attemptingToStand = false;
        AimingComponent.FlipAimDirection();
        RPC(RPCStartHiding);
    }

    [PunRPC]
    private void RPCStartHiding()
    {
        IsHiding = true;
        ReduceColliderSize();
        OnHide?.Invoke();
    }

    /// <summary>
    /// Returns true when not hiding. If there is no room to stand it sets _attemptingToStand and
    /// returns false; that flag is shared with crouching, and the retry in HandleCrouching calls
    /// TryStopCrouching.
    /// </summary>
    public bool TryStopHiding()
    {
        if (!IsHiding)
        {
            return true;
        }

        if (!CanStand())
        {
            _attemptingToStand = true;
            return false;
        }

        AimingComponent.FlipAimDirection();

        _attemptingToStand = false;

        RPC(RPCStopHiding);

        return true;
    }

    [PunRPC]
    private void RPCStopHiding()
    {
        IsHiding = false;
        IncreaseColliderSize();
        OnHideEnd?.Invoke();
    }

    /// <summary>
    /// Starts a crouch once grounded while the input is held, and stands up while a stand is
    /// pending or when crouching in the air; if standing stays blocked the flag remains set and it
    /// retries next step.
    /// </summary>
    protected void HandleCrouching()
    {
        if (_attemptingToCrouch && !IsCrouching && PhysicsComponent.Grounded)
        {
            RPC(RPCStartCrouching);
        }

        if (_attemptingToStand || (IsCrouching && !PhysicsComponent.Grounded))
        {
            TryStopCrouching();
        }
    }

    /// <summary>
    /// Only starts when grounded; otherwise _attemptingToCrouch lets HandleCrouching start it after
    /// landing.
    /// </summary>
    protected void StartCrouching()
    {
        _attemptingToStand = false;

        if (PhysicsComponent.Grounded)
        {
            RPC(RPCStartCrouching);
        }
    }

    [PunRPC]
    private void RPCStartCrouching()
    {
        IsCrouching = true;
        ReduceColliderSize();
        OnCrouch?.Invoke();
        CrouchFX?.SpawnFX(AimingComponent.SensePosition);
    }

    /// <summary>
    /// Returns true when not crouching; blocked stand-ups set _attemptingToStand and return false
    /// so HandleCrouching retries.
    /// </summary>
    protected bool TryStopCrouching()
    {
        if (!IsCrouching)
        {
            return true;
        }

        if (!CanStand())
        {
            _attemptingToStand = true;
            return false;
        }

        _attemptingToStand = false;

        RPC(RPCStopCrouching);

        return true;
    }



    [PunRPC]
    private void RPCStopCrouching()
    {
        IsCrouching = false;
        IncreaseColliderSize();
        OnCrouchEnd?.Invoke();
        StandupFX?.SpawnFX(AimingComponent.SensePosition);
    }

    #endregion

    #region Collider Size

    /// <summary>
    /// Squares the scaled size to its smaller axis so the capsule becomes a circle: standing (0.8,
    /// 2) with multiplier (1, 0.5) gives (0.8, 1), then (0.8, 0.8). The offset is only scaled by
    /// the multiplier.
    /// </summary>
    public void ReduceColliderSize()
    {
        if (!_capsuleCollider2D)
        {
            return;
        }

        Vector2 newSize = _originalStandingSize * CrouchSizeMultiplier;
        if (newSize.y < newSize.x)
        {
            newSize.x = newSize.y;
        }
        else if (newSize.x < newSize.y)
        {
            newSize.y = newSize.x;
        }

        _capsuleCollider2D.size = newSize;
        _capsuleCollider2D.offset = _originalStandingOffset * CrouchSizeMultiplier;
    }

    /// <summary>
    /// Restores the trimmed standing dimensions cached in PreStartClient.
    /// </summary>
    protected void IncreaseColliderSize()
    {
        if (!_capsuleCollider2D)
        {
            return;
        }

        _capsuleCollider2D.size = _originalStandingSize;
        _capsuleCollider2D.offset = _originalStandingOffset;
    }

    #endregion

    #region Shoulder Bash

    /// <summary>
    /// Refused while frozen, stumbling, already bashing or stunned, in the air when air bashes are
    /// off, or in the air after a mid-air jump when that is disallowed.
    /// </summary>
    protected void ShoulderBash()
    {
        if (PhysicsComponent.Frozen || (HasAnimationComponent && AnimationComponent.Stumbling) || IsShoulderBashing || IsStunned || ((!CanShoulderBashWhileInAir && !PhysicsComponent.Grounded) || (!PhysicsComponent.Grounded && !CanShoulderBashAfterMidAirJump && _currentNumberOfMidAirJumps > 0)))
        {
            return;
        }

        // One bash per airtime; the counter rises before the charge check, so an airborne attempt
        // that fails for lack of a charge still uses it.
        if (!PhysicsComponent.Grounded)
        {
            if (_currentNumberOfMidAirBashes > 0)
            {
                return;
            }

            _currentNumberOfMidAirBashes++;
        }

        if (!ConsumeShoulderBashCharge())
        {
            return;
        }

        if (CanShoulderBash && _shoulderBashingEndTime <= 0f)
        {
            // A crouching character needs standing room, since the crouch is ended after the bash
            // starts.
            if (!IsCrouching || CanStand())
            {
                // The tag is removed in EndShoulderBash.
                CoreEntity.EntityTag.AddTag("Dashing");
                // With no horizontal input, the bash follows the first aim direction's sign; zero
                // aim x counts as left.
                if (DirectionalInput.x == 0f)
                {
                    _shoulderBashDirection = (AimingComponent.CurrentAimDirection[0].x > 0f) ? 1 : -1;
                }
                else
                {
                    _shoulderBashDirection = (DirectionalInput.x > 0f) ? 1 : -1;
                }

                // Keyed by this GameObject so EndShoulderBash can remove it; holds a constant
                // horizontal velocity and cancels gravity for the whole bash.
                PhysicsComponent.AddPhysicsModifier(new PhysicsModifier(gameObject)
                {
                    FixedAdditionalVelocity = new Vector2(_shoulderBashDirection * ActualShoulderDashSpeed, 0f),
                    GravityModifier = Vector2.zero,
                });
                // Both subscriptions are undone in EndShoulderBash.
                PhysicsComponent.OnHitWall += ShoulderBashCollidedWithWall;
                OnKnockback += KnockBackWhileDashing;
                PhysicsComponent.SetVelocity(new Vector2(_shoulderBashDirection * ActualShoulderDashSpeed, 0f));

                _attemptingToStand = false;

                _shoulderBashingEndTime = Time.time + ShoulderBashTime;
                RPC(nameof(RPCShoulderBash), _shoulderBashDirection);


                if (ShoulderBashCollider)
                {
                    ShoulderBashCollider.gameObject.SetActive(true);
                }
                // Immediately grazes whatever the bash collider's rigidbody hits when cast with a
                // zero direction, skipping entities already in the grazed set.
                int projectileCount = ShoulderBashCollider ? ShoulderBashCollider.attachedRigidbody.Cast(Vector2.zero, _hitBuffer) : 0;
                for (int i = 0; i < projectileCount; i++)
                {
                    RaycastHit2D hit = _hitBuffer[i];

                    HealthComponentProxy healthComponentProxy = hit.collider.GetComponent<HealthComponentProxy>();
                    if (healthComponentProxy && !_shoulderBashGrazedEntities.Contains(healthComponentProxy.HealthComponent.CoreEntity))
                    {
                        CoreEntity coreEntity = healthComponentProxy.HealthComponent.CoreEntity;
                        _shoulderBashGrazedEntities.Add(coreEntity);

                        FXSurface.PlayImpact(healthComponentProxy.GetComponent<FXSurface>(), hit.point, hit.normal, FXImpactProjectileType.Force, healthComponentProxy.WeakPoint ? FXImpactType.CriticalImpact : FXImpactType.NormalImpact);
                        ActualShoulderBashGrazeDamage.Hit(healthComponentProxy, CoreEntity, GetBashImpactDirection(coreEntity));
                    }

                }

                TryStopCrouching();
            }
        }
    }

[PunRPC]
    private void RPCShoulderBash(int ShoulderBashDirection)
    {
        // Mirrors the effect horizontally by multiplying the x scale by the bash direction.
        ActualShoulderBashFX?.SpawnFX(ActualShoulderBashFXPosition, ActualShoulderBashFXRotation, new Vector2(ActualShoulderBashFXScale.x * ShoulderBashDirection, ActualShoulderBashFXScale.y), ActualShoulderBashFXParent);
        OnShoulderBash?.Invoke();
    }
    /// <summary>
    /// Refills one charge each time elapsed time passes ShoulderBashChargeCooldown: with 5 s and
    /// 0.02 s steps, the 251st step reaches 5.02, adds a charge and keeps 0.02. It then checks
    /// collisions and ends the bash on timeout.
    /// </summary>
    protected void HandleShoulderBashing()
    {
        if (CurrentNumberOfShoulderBashCharges < MaxShoulderBashCharges)
        {
            ShoulderBashCooldownElapsed += Time.deltaTime;
            if (ShoulderBashCooldownElapsed > ShoulderBashChargeCooldown)
            {
                ShoulderBashCooldownElapsed -= ShoulderBashChargeCooldown;
                CurrentNumberOfShoulderBashCharges++;
            }
        }

        if (!IsShoulderBashing)
        {
            return;
        }

        //We don't need to see whether we bump into anyone if we can't stop our ShoulderBash
        if (ShoulderBashCollider && ShoulderBashCollidesWithEntities)
        {
            int projectileCount = ShoulderBashCollider.attachedRigidbody.Cast(Vector2.zero, _hitBuffer);
            for (int i = 0; i < projectileCount; i++)
            {
                RaycastHit2D hit = _hitBuffer[i];

                HealthComponentProxy healthComponentProxy = hit.collider.GetComponent<HealthComponentProxy>();
                if (healthComponentProxy && !_shoulderBashGrazedEntities.Contains(healthComponentProxy.HealthComponent.CoreEntity))
                {
                    CoreEntity coreEntity = healthComponentProxy.HealthComponent.CoreEntity;
                    // Small or pathfinder-less entities are grazed once; large ones end the bash
                    // with a collision only when stopping is enabled, otherwise they are checked
                    // again next step.
                    if (!coreEntity.HasPathfinder || (int)coreEntity.PathfinderComponent.Size < (int)MinsizeToStopBash)
                    {
                        _shoulderBashGrazedEntities.Add(coreEntity);

                        FXSurface.PlayImpact(healthComponentProxy.GetComponent<FXSurface>(), hit.point, hit.normal, FXImpactProjectileType.Force, healthComponentProxy.WeakPoint ? FXImpactType.CriticalImpact : FXImpactType.NormalImpact);
                        ActualShoulderBashGrazeDamage.Hit(healthComponentProxy, CoreEntity, GetBashImpactDirection(coreEntity));
                    }
                    else if (ShoulderBashCollidesStopsOnEntityCollision)
                    {
                        EndShoulderBash(true);
                        return;
                    }

                }

            }
        }

        // Strictly after the end time, so the bash lasts at least ShoulderBashTime.
        if (Time.time > _shoulderBashingEndTime)
        {
            EndShoulderBash(false);
        }

    }

    protected void ShoulderBashCollidedWithWall(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos)
    {
        EndShoulderBash(true);
    }

    /// <summary>
    /// Subscribed to OnKnockback only for the bash's duration.
    /// </summary>
    protected void KnockBackWhileDashing(Vector2 force)
    {
        if (force.magnitude > MinKnockbackForceToInteruptBash)
        {
            EndShoulderBash(false);
        }
    }

    /// <summary>
    /// Makes a last cast along the current velocity, up to OnBashCastForwardDistance, and deals
    /// final damage to entities not yet grazed. It then clears the grazed set, removes the dash
    /// physics modifier and subscriptions, and marks the bash idle before any bounce, so the bounce
    /// knockback is applied after the modifier is gone. A bash that ended without collision while
    /// airborne keeps watching walls until landing.
    /// </summary>
    protected void EndShoulderBash(bool collided)
    {
        _lastShoulderBashEndTime = Time.time;

        CoreEntity.EntityTag.RemoveTag("Dashing");
        LogVerbose("Ending shoulderbash");

        //we only do this on the bonus frame we are still dashing, but we'll do a quick cast forward to see if we are close to any entities
        if (ShoulderBashCollider)
        {
            int projectileCount = ShoulderBashCollider.attachedRigidbody.Cast(PhysicsComponent.GetVelocity(), _hitBuffer, OnBashCastForwardDistance);

            for (int i = 0; i < projectileCount; i++)
            {
                RaycastHit2D hit = _hitBuffer[i];

                HealthComponentProxy healthComponentProxy = hit.collider.GetComponent<HealthComponentProxy>();
                if (healthComponentProxy && !_shoulderBashGrazedEntities.Contains(healthComponentProxy.HealthComponent.CoreEntity))
                {
                    CoreEntity coreEntity = healthComponentProxy.HealthComponent.CoreEntity;
                    _shoulderBashGrazedEntities.Add(coreEntity);

                    FXSurface.PlayImpact(healthComponentProxy.GetComponent<FXSurface>(), hit.point, hit.normal, FXImpactProjectileType.Force, healthComponentProxy.WeakPoint ? FXImpactType.CriticalImpact : FXImpactType.NormalImpact);
                    ActualShoulderBashFinalDamage.Hit(healthComponentProxy, CoreEntity, GetBashImpactDirection(coreEntity));
                }
            }
        }

        _shoulderBashGrazedEntities.Clear();
        PhysicsComponent.RemovePhysicsModifier(gameObject);
        PhysicsComponent.OnHitWall -= ShoulderBashCollidedWithWall;
        // Also drops any after-speed wall handler still attached from a previous bash before a new
        // one is added below.
        PhysicsComponent.OnHitWall -= ShoulderBashAfterSpeedCollidedWithWall;
        OnKnockback -= KnockBackWhileDashing;

        _shoulderBashingEndTime = -1f;

        if (collided)
        {
            BounceBackOnShoulderBashCollision();
        }
        else if (!PhysicsComponent.Grounded)
        {
            PhysicsComponent.OnHitWall += ShoulderBashAfterSpeedCollidedWithWall;
            PhysicsComponent  .OnLanded += ShoulderAfterSpeedLanded;
        }

        RPC(nameof(RPCShoulderBashEnd), collided);
    }

    /// <summary>
    /// One-shot: unsubscribes both handlers, then bounces only if still airborne and moving faster
    /// than MoveSpeed horizontally.
    /// </summary>
    protected void ShoulderBashAfterSpeedCollidedWithWall(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos)
    {
        PhysicsComponent.OnHitWall -= ShoulderBashAfterSpeedCollidedWithWall;
        PhysicsComponent.OnLanded -= ShoulderAfterSpeedLanded;

        if (PhysicsComponent.Grounded || Mathf.Abs(PhysicsComponent.GetVelocity().x) <= MoveSpeed)
        {
            return;
        }

        BounceBackOnShoulderBashCollision();
    }


    /// <summary>
    /// Landing ends the after-bash window without a bounce.
    /// </summary>
    protected void ShoulderAfterSpeedLanded(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos)
    {
        PhysicsComponent.OnHitWall -= ShoulderBashAfterSpeedCollidedWithWall;
        PhysicsComponent.OnLanded -= ShoulderAfterSpeedLanded;
    }

    /// <summary>
    /// Flips the direction to point away from the obstacle. On the ground it bounces along the
    /// ground tangent (n.y * d, -n.x * d), so flat ground and d = -1 give (-1, 0). In the air it
    /// rotates by AdditionalUpwardsForceAdjustment * d degrees, e.g. (-1, 0) by -10 degrees gives
    /// about (-0.98, 0.17), tilting upward. It zeroes velocity, knocks back, then restores the
    /// direction.
    /// </summary>
    protected void BounceBackOnShoulderBashCollision()
    {
        _shoulderBashDirection *= -1;
        Vector2 bounceDirection = new Vector2(_shoulderBashDirection, 0f);
        if (PhysicsComponent.Grounded)
        {
            bounceDirection = new Vector2(PhysicsComponent.GroundNormal.y * _shoulderBashDirection, -PhysicsComponent.GroundNormal.x * _shoulderBashDirection);
        }
        else
        {
            bounceDirection = Quaternion.Euler(0, 0, AdditionalUpwardsForceAdjustment * _shoulderBashDirection) * bounceDirection;
        }

        PhysicsComponent.SetVelocity(Vector2.zero);
        Knockback(bounceDirection * ShoulderBashCollisionBumpbackForce);

        _shoulderBashDirection *= -1;
    }

    /// <summary>
    /// Pushes hit entities along their own ground tangent if they are grounded, else along this
    /// character's ground tangent, else straight in the bash direction.
    /// </summary>
    private Vector2 GetBashImpactDirection(CoreEntity hitEntity)
    {
        Vector2 bounceDirection = new Vector2(_shoulderBashDirection, 0f);
        if (hitEntity.HasPhysicsComponent && hitEntity.PhysicsComponent.Grounded)
        {
            bounceDirection = new Vector2(hitEntity.PhysicsComponent.GroundNormal.y * _shoulderBashDirection, -hitEntity.PhysicsComponent.GroundNormal.x * _shoulderBashDirection);
        }
        else if (PhysicsComponent.Grounded)
        {
            bounceDirection = new Vector2(PhysicsComponent.GroundNormal.y * _shoulderBashDirection, -PhysicsComponent.GroundNormal.x * _shoulderBashDirection);
        }

        return bounceDirection;
    }

    /// <summary>
    /// Hides the bash hitbox and plays the collision effect mirrored by the current direction when
    /// the bash ended on a collision.
    /// </summary>
    [PunRPC]
    private void RPCShoulderBashEnd(bool collided)
    {
        if (ShoulderBashCollider)
        {
            ShoulderBashCollider.gameObject.SetActive(false);
        }

        if (collided)
        {
            ShoulderBashCollisionFX?.SpawnFX(AimingComponent.SensePosition, Quaternion.identity, new Vector2(_shoulderBashDirection, 1));
        }

        OnShoulderBashEnd?.Invoke();
    }

    /// <summary>
    /// Tries to consume a shoulder bash charge, returns true if one was consumed
    /// </summary>
    public bool ConsumeShoulderBashCharge()
    {
        // With a bash ending at 10.0 and cooldown 0.5, charges are refused until Time.time reaches
        // 10.5, even when charges remain.
        if (_lastShoulderBashEndTime + CooldownBetweenShoulderBashes > Time.time)
        {
            return false;
        }

        if (CurrentNumberOfShoulderBashCharges > 0)
        {
            CurrentNumberOfShoulderBashCharges--;
            return true;
        }

        return false;
    }
    #endregion

    #region Knockback and Stumble

    /// <summary>
    /// isImpact true makes RPCKnockback blend the force with current velocity; false applies the
    /// scaled force as is.
    /// </summary>
    public void Knockback(Vector2 knockBackForce, bool isImpact = true)
    {
        Command(nameof(RPCKnockback), knockBackForce, isImpact);
    }

    [PunRPC]
    private void RPCKnockback(Vector2 knockbackForce, bool isImpact)
    {
        // Scales the force, drops small forces, may stumble, raises OnKnockback, clamps ground
        // angles, reduces it when crouching, blends impacts with current velocity and applies it.
        knockbackForce *= KnockbackMultiplier;
        knockbackForce *= _KnockbackModifier;

        //Tiny knockback
        if (knockbackForce.magnitude < MinForceToStumble || (IsShoulderBashing && knockbackForce.magnitude <= MinKnockbackForceToInteruptBash))
        {
            return;
        }

        //Stumble
        if (MinForceToStumble < MinForceToKnockback && 
            isImpact &&
            PhysicsComponent.Grounded &&
            !IsCrouching &&
            (!HasAnimationComponent || !AnimationComponent.Stumbling) && 
            (!HasHealthComponent || HealthComponent.CurrentHealth > 0) &&
            _laststumbleTimeStamp + StumbleImmunityInterval < Time.time)
        {
            _laststumbleTimeStamp = Time.time;
            if (StumbleEventTarget != null)
            {
                StumbleEventTarget.SendEvent(StumbleFSMEvent);
            }
            OnStumble?.Invoke(knockbackForce.x / MinForceToKnockback);

            // A stumble-only force stops the character instead of pushing it.
            if (knockbackForce.magnitude < MinForceToKnockback)
            {
                PhysicsComponent.SetVelocity(Vector2.zero);
                return;
            }
        }

        //Knockback
        if (knockbackForce.magnitude > MinForceToKnockback)
        {
            OnKnockback?.Invoke(knockbackForce);
        }

        //if on the ground, make sure we don't apply knockback downwards
        if (PhysicsComponent.Grounded)
        {
            //Calculate our angle by intersecting our normal and our knockack force
            float angle = Vector2.SignedAngle(PhysicsComponent.GroundNormal, knockbackForce);

            //Between 180 and 90 degrees, that means, we are above the player
            float maxAngle = 90f + KnockbackAngleAdjustment;

            //Between 0 and 90 degrees, meaning we are below the player. We knock the player at 90 degrees away from the ground normal
            float minAngle = 90f - KnockbackAngleAdjustment;

            //We are between 0 and 180, therefore we're hitting from ablove
            if (Mathf.Abs(angle) > maxAngle)
            {
                float knockbackAngle = Mathf.Lerp(minAngle, 180f, (Mathf.Abs(angle) - maxAngle) / (180f - maxAngle));
                knockbackForce = PhysicsComponent.GroundNormal.Rotate(Mathf.Sign(angle) * knockbackAngle) * knockbackForce.magnitude;
            }
            //We no longer want to react normally, we need to angle the bounce off
            else if (Mathf.Abs(angle) > minAngle)
            {
                knockbackForce = PhysicsComponent.GroundNormal.Rotate(Mathf.Sign(angle) * minAngle) * knockbackForce.magnitude;
            }
        }


        if (IsCrouching)
        {
            knockbackForce *= AdditionalKnockbackMultiplierWhileCrouching;
        }

        // Without override, each axis targets whichever of force and velocity goes further in the
        // force's direction: force x 5 with velocity 2 targets 5, velocity 8 targets 8. With
        // override, the target is velocity + force capped at that same value, so velocity -3 with
        // force 5 targets 2 instead of 5. Subtracting velocity turns the target into the force to
        // apply.
        if (isImpact)
        {
            if (!KnockbackOverridesCurrentVelocity)
            {
                //Knkcback or impact
                if (knockbackForce.x > 0f)
                {
                    knockbackForce.x = Mathf.Max(knockbackForce.x, PhysicsComponent.GetVelocity().x);
                }
                else
                {
                    knockbackForce.x = Mathf.Min(knockbackForce.x, PhysicsComponent.GetVelocity().x);
                }

                if (knockbackForce.y > 0f)
                {
                    knockbackForce.y = Mathf.Max(knockbackForce.y, PhysicsComponent.GetVelocity().y);
                }
                else
                {
                    knockbackForce.y = Mathf.Min(knockbackForce.y, PhysicsComponent.GetVelocity().y);
                }
            }
            else
            {
                //Knockback
                Vector2 totalForceResult = knockbackForce + PhysicsComponent.GetVelocity();

                if (knockbackForce.x > 0f)
                {
                    totalForceResult.x = Mathf.Min(totalForceResult.x, Mathf.Max(PhysicsComponent.GetVelocity().x, knockbackForce.x));
                }
                else
                {
                    totalForceResult.x = Mathf.Max(totalForceResult.x, Mathf.Min(PhysicsComponent.GetVelocity().x, knockbackForce.x));
                }

                if (knockbackForce.y > 0f)
                {
                    totalForceResult.y = Mathf.Min(totalForceResult.y, Mathf.Max(PhysicsComponent.GetVelocity().y, knockbackForce.y));
                }
                else
                {
                    totalForceResult.y = Mathf.Max(totalForceResult.y, Mathf.Min(PhysicsComponent.GetVelocity().y, knockbackForce.y));
                }

                knockbackForce = totalForceResult;
            }
            knockbackForce -= PhysicsComponent.GetVelocity();
        }


        PhysicsComponent.ApplyForce(knockbackForce);
    }
    #endregion

    #region Stun

    public bool IsStunned { get; protected set; }

    /// <summary>
    /// Raises OnStun first, then flips IsStunned and disables the component while stunned;
    /// ShoulderBash also refuses while IsStunned is set.
    /// </summary>
    public void Stun(bool toStun)
    {
        OnStun?.Invoke(toStun);
        if (toStun)
        {
            IsStunned = true;
            enabled = false;
        }
        else
        {
            IsStunned = false;
            enabled = true;
        }
    }

    #endregion

    #region Movement Properties

    /// <summary>
    /// Ignores null or already registered sources and multiplies the new factors into the running
    /// products; unlimited jumps stay on once any modifier grants them. Factors (0.5, 1) and (0.8,
    /// 1) give x = 0.4, so MoveSpeed 6 produces forces for 2.4.
    /// </summary>
    public void AddMovementModifier(UnityEngine.Object Source, Vector2 movementMod, bool allowInfiniteJumps = false, float jumpMod = 1f, float knockbackModifier = 1f)
    {
        if (Source == null || _movementModifiers.Any(mm => mm.Source == Source))
        {
            return;
        }

        MovementModifier movementModifier = new MovementModifier(Source, allowInfiniteJumps, movementMod, jumpMod, knockbackModifier);

        _movementModifier *= movementModifier.MovementMod;
        _jumpModifier *= movementModifier.JumpMod;
        _unlimitedJumps = movementModifier.AllowInfiniteJumps || _unlimitedJumps;
        _KnockbackModifier *= knockbackModifier;

        _movementModifiers.Add(movementModifier);

        RecalculateBaseMovementForces();
    }

    /// <summary>
    /// Replaces any entry for this source, adding it even if none existed, then rebuilds every
    /// product from scratch starting knockback from KnockbackMultiplier.
    /// </summary>
    public void UpdateMovementModifier(UnityEngine.Object Source, Vector2 movementMod, bool allowInfiniteJumps = false, float jumpMod = 1f, float knockbackModifier = 1f)
    {
        _movementModifiers.RemoveAll(mm => mm.Source == Source);
        MovementModifier movementModifier = new MovementModifier(Source, allowInfiniteJumps, movementMod, jumpMod, knockbackModifier);

        _movementModifiers.Add(movementModifier);

        _movementModifier = Vector2.one;
        _jumpModifier = 1f;
        _unlimitedJumps = false;
        _KnockbackModifier = KnockbackMultiplier;
        for (int i = 0, Count = _movementModifiers.Count; i < Count; i++)
        {
            _movementModifier *= _movementModifiers[i].MovementMod;
            _jumpModifier *= _movementModifiers[i].JumpMod;
            _unlimitedJumps = _movementModifiers[i].AllowInfiniteJumps || _unlimitedJumps;
            _KnockbackModifier *= _movementModifiers[i].KnockbackModifier;
        }

        RecalculateBaseMovementForces();
    }

    /// <summary>
    /// Does nothing when the source had no entry; otherwise rebuilds the products from the
    /// remaining entries.
    /// </summary>
    public void RemoveMovementModifier(UnityEngine.Object source)
    {
        if (_movementModifiers.RemoveAll(mm => mm.Source == source) <= 0)
        {
            return;
        }

        _movementModifier = Vector2.one;
        _jumpModifier = 1f;
        _unlimitedJumps = false;
        _KnockbackModifier = KnockbackMultiplier;
        for (int i = 0, Count = _movementModifiers.Count; i < Count; i++)
        {
            _movementModifier *= _movementModifiers[i].MovementMod;
            _jumpModifier *= _movementModifiers[i].JumpMod;
            _unlimitedJumps = _movementModifiers[i].AllowInfiniteJumps || _unlimitedJumps;
            _KnockbackModifier *= _movementModifiers[i].KnockbackModifier;
        }

        RecalculateBaseMovementForces();
    }


    /// <summary>
    /// Casts the trimmed standing capsule, scaled by localScale, with zero direction and distance
    /// against the physics contact filter; true only when nothing is hit.
    /// </summary>
    public bool CanStand()
    {
        return 1 > Physics2D.CapsuleCast((Vector2)transform.position + (_originalStandingOffset * (Vector2)transform.localScale), (Vector2)transform.localScale * _originalStandingSize, CapsuleDirection2D.Vertical, 0f, Vector2.zero, PhysicsComponent.GetContactFilter(), _hitBuffer);
    }

    public float GetJumpVelocity()
    {
        return _maxJumpVelocity;
    }

    public float GetDoubleJumpVelocity()
    {
        return _maxJumpVelocity * DoubleJumpDeduction;
    }

    /// <summary>
    /// Uses the current collider size, so it returns the crouched size while crouching.
    /// </summary>
    public Vector2 GetSize()
    {
        return _capsuleCollider2D.size * (Vector2)transform.localScale;
    }

    /// <summary>
    /// Returns the unmodified MoveSpeed, ignoring movement modifiers.
    /// </summary>
    public float GetMaxSpeed()
    {
        return MoveSpeed;
    }

    public bool IsShoulderBashing
    {
        get { return _shoulderBashingEndTime > 0f; }
    }
    #endregion

    #region Input

    public void OnCrouchInputDown()
    {
        // Crouch input is ignored during a bash, so releasing and pressing again is needed
        // afterwards.
        if (IsShoulderBashing)
        {
            return;
        }

        _attemptingToCrouch = true;
        StartCrouching();
    }

    public void OnCrouchInputUp()
    {
        // If standing is blocked, _attemptingToStand makes HandleCrouching retry each step.
        _attemptingToCrouch = false;
        TryStopCrouching();
    }

    public void SetDirectionalInput(Vector2 input)
    {
        // On non-owned copies UpdateClient overwrites this with the networked value.
        DirectionalInput = input;
    }

    public void OnFallThroughFloorTrigger()
    {
        if (!HasPhysicsComponent)
        {
            return;
        }

        // Turns two-way collision off before the early returns, so it stays off until
        // CancelFallthroughFloor or CancelJump turns it back on.
        PhysicsComponent.SetTwoWayCollision(false, false);

        if (PhysicsComponent.Grounded)
        {
            return;
        }

        Collider2D floorCollider = PhysicsComponent.GetFloorCollider();
        if (floorCollider && floorCollider.gameObject && floorCollider.gameObject.layer == PhysicsDefines.TwoWayPassableLayer)
        {
            return;
        }
            
        if (CanStand())
        {
            Jump(MaxJumpHeight);
        }
    }

    public void CancelFallthroughFloor()
    {
        PhysicsComponent.SetTwoWayCollision(true, true);
    }

    public void OnJumpInputDown()
    {
        // Requires standing room and always asks for the full MaxJumpHeight.
        if (CanStand())
        {
            Jump(MaxJumpHeight);
        }
    }

    public void OnJumpInputUp()
    {
        CancelJump();
    }

    /// <summary>
    /// Virtual so subclasses can add behaviour around the bash attempt.
    /// </summary>
    public virtual void OnShoulderBashInputTriggered()
    {
        ShoulderBash();
    }

    #endregion


    #region Events
    public delegate void OnHideEvent();
    public delegate void OnHideEndEvent();

    public delegate void OnJumpEvent();

    public delegate void OnKnockbackEvent(Vector2 force);
    public delegate void OnShoulderBashEvent();
    public delegate void OnShoulderBashEndEvent();

    public delegate void OnCrouchEvent();
    public delegate void OnCrouchEndEvent();

    public delegate void OnStumbleEvent(float intensity);

    public delegate void OnStunEvent(bool toStun);

    #endregion

    /// <summary>
    /// Clears events and restores the collider, re-adding the trim with the current lossy scale,
    /// then zeroes cached dimensions, jump velocity, forces and charges, so PreStartClient must run
    /// again before the component is reused.
    /// </summary>
    public override void ResetForReuse()
    {
        base.ResetForReuse();

        OnJump = null;
        OnShoulderBash = null;
        OnShoulderBashEnd = null;
        OnCrouch = null;
        OnCrouchEnd = null;
        OnHide = null;
        OnHideEnd = null;
        OnKnockback = null;
        OnStumble = null;
        OnStun = null;

        Vector2 lossyScale = transform.lossyScale;
        lossyScale.x = 1 / lossyScale.x;
        lossyScale.y = 1 / lossyScale.y;
        _capsuleCollider2D.size = _originalStandingSize + (lossyScale * 0.05f) * 2;
        _capsuleCollider2D.offset = _originalStandingOffset;
        IsCrouching = false;
        IsHiding = false;
        Acceleration = Vector2.zero;
        DirectionalInput = Vector2.zero;

        _movementModifiers = new List<MovementModifier>();
        _movementModifier = Vector2.one;
        _jumpModifier = 1f;
        _KnockbackModifier = 1f;
        _maxJumpVelocity = 0f;
        _shoulderBashingEndTime = -1f;
        _shoulderBashDirection = 1;
        
        _attemptingToStand = false;
        _attemptingToCrouch = false;

        _originalStandingOffset = Vector2.zero;
        _originalStandingSize = Vector2.zero;

        _hitBuffer = new RaycastHit2D[16];
        _shoulderBashGrazedEntities = new HashSet<CoreEntity>();

        _unlimitedJumps = false;
        _currentNumberOfMidAirJumps = 0;
        _currentNumberOfMidAirBashes = 0;

        _lastShoulderBashEndTime = 0f;

        CurrentNumberOfShoulderBashCharges = 0;
        ShoulderBashCooldownElapsed = 0f;

        BaseGroundMovementForce = 0f;
        BaseAirMovementForce = 0f;
        BaseCrouchMovementForce = 0f;

        _laststumbleTimeStamp = 0f;

        _networkedDirectionalInput = Vector2.zero;
    }
}
