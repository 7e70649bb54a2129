/*
 * Drives a Spine skeleton's Mecanim Animator and skin from the entity's other components, and
 * turns animation events back into gameplay callbacks. PreStartClient finds the skeleton, Animator
 * and Renderer and subscribes to the weapon manager, movement, physics, health and animation-event
 * sources, mapping each event to Animator parameters. StartClient then picks a skin set and builds
 * the combined skin. Each frame the skeleton's UpdateLocal and UpdateWorld callbacks flip the
 * character, place per-slot aim bones and offset root motion, while OnClipApplied gathers
 * root-motion deltas for ConsumeRootMotion. Six weapon slots each get their own clip overrides,
 * Animator layer, skin slot and nozzle followers through SetWeaponAnimations. One-shot animations
 * reach other clients as RPCs sent only by the local instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Spine;
using Spine.Unity;
using Spine.Unity.AnimationTools;

/// <summary>
/// Unity adds a MovementController, WeaponManagerComponent, HealthComponent and PhysicsComponent to
/// the object when this component is added, though the code below still checks the Has* flags
/// before using most of them.
/// </summary>
[RequireComponent(typeof(MovementController))]
[RequireComponent(typeof(WeaponManagerComponent))]
[RequireComponent(typeof(HealthComponent))]
[RequireComponent(typeof(PhysicsComponent))]
public class AnimationComponent : EntitySubComponent
{
    #region Events & Delegates
    public delegate void OnSetWeaponAnimationsEvent(int weaponslot, WeaponAnimationClipCollection visuals, Bone nozzleBone, PointAttachment attachment, Slot slot);
    /// <summary>
    /// For these events the int is a weapon slot, worked out as the Animator layer that raised the
    /// event minus ANIMATION_WEAPON_LAYER_OFFSET.
    /// </summary>
    public delegate void OnAnimationFireEvent(int weaponSlot);
    public delegate void OnAnimationReloadEvent(int weaponSlot);
    public delegate void OnAnimationMeleeEvent(int weaponSlot);
    public delegate void OnAnimationFootstepEvent(Vector2 footstepPosition);
    public delegate void OnAnimationCompletedEvent();

    /// <summary>
    /// These public delegate fields are raised from the AnimationEventHandlerComponent callbacks
    /// further down. ResetForReuse sets them all to null, so subscribers must re-register after the
    /// object is reused.
    /// </summary>
    [Header("Animation triggered Events")]
    public OnAnimationFireEvent OnAnimationFire;
    public OnAnimationReloadEvent OnAnimationReload;
    public OnAnimationFootstepEvent OnAnimationFootstep;
    public OnAnimationCompletedEvent OnAnimationCompleted;
    public OnAnimationMeleeEvent OnAnimationMeleeStarted;
    public OnAnimationMeleeEvent OnAnimationMeleeEnded;
    /// <summary>
    /// The particle start and stop events reuse the fire signature, so listeners receive a weapon
    /// slot index in the same way.
    /// </summary>
    public OnAnimationFireEvent OnAnimationParticleStart;
    public OnAnimationFireEvent OnAnimationParticleStop;

    #endregion

    #region Animation param names
    /// <summary>
    /// These names must match the parameters in the Animator controller. Setting a name the
    /// controller lacks only makes Unity log a warning, so a typo fails quietly.
    /// </summary>
    const string Param_Float_HorizontalSpeed = "HorizontalSpeed";
    const string Param_Float_GroundedSpeedModifier = "Grounded_Speed_Modifier";
    const string Param_Float_VerticalSpeed = "VerticalSpeed";
    const string Param_Float_StumbleDirection = "StumbleDirection";

    /// <summary>
    /// The per-slot name arrays are indexed by weapon slot 0 to 5, and their length of 6 matches
    /// the fixed loops over slots in PreStartClient, UpdateClient and SetDeadSkin.
    /// </summary>
    private readonly static string[] Param_Trigger_Interupt = { "Interupt_0", "Interupt_1", "Interupt_2", "Interupt_3", "Interupt_4", "Interupt_5" };
    private readonly static string[] Param_Trigger_SwapWeapon = { "SwapWeapon_0", "SwapWeapon_1", "SwapWeapon_2", "SwapWeapon_3", "SwapWeapon_4", "SwapWeapon_5" };
    const string Param_Trigger_Jump = "Jump";
    const string Param_Trigger_OneShot = "PlayOneShot";
    const string Param_Trigger_Death = "Death";
    const string Param_Trigger_Hit = "Hit";
    const string Param_Trigger_InteruptReload = "InteruptReload";
    const string Param_Trigger_Stumble = "Stumble";
    const string Param_Trigger_LoopOneshotInOut = "LoopOneshotInOut";

    /// <summary>
    /// Grounded is driven by PhysicsComponent landing and falling events. Without a physics
    /// component it is forced to true.
    /// </summary>
    const string Param_Bool_Grounded = "Grounded";
    /// <summary>
    /// Shooting_N and Reloading_N follow the weapon manager's want-fire and want-reload events for
    /// slot N.
    /// </summary>
    private readonly static string[] Param_Bool_Shooting = { "Shooting_0", "Shooting_1", "Shooting_2", "Shooting_3", "Shooting_4", "Shooting_5" };
    private readonly static string[] Param_Bool_Reloading = { "Reloading_0", "Reloading_1", "Reloading_2", "Reloading_3", "Reloading_4", "Reloading_5" };
    const string Param_Bool_ShoulderBashing = "ShoulderBashing";
    const string Param_Bool_Crouching = "Crouching";
    const string Param_Bool_Hiding = "Hiding";
    const string Param_Bool_Dead = "Dead";
    const string Param_Bool_Panic = "Panic";
    const string Param_Bool_Stunned = "Stunned";
    const string Param_Bool_LoopOneShot = "LoopOneShot";

    /// <summary>
    /// Tells the controller whether slot N uses the in/loop/out clip sequence. SetWeaponAnimations
    /// sets it from the weapon's clip collection.
    /// </summary>
    private readonly static string[] Param_Bool_Loop_Reload = { "Loop_Reloading_0", "Loop_Reloading_1", "Loop_Reloading_2", "Loop_Reloading_3", "Loop_Reloading_4", "Loop_Reloading_5" };
    private readonly static string[] Param_Bool_Loop_Fire = { "Loop_Firing_0", "Loop_Firing_1", "Loop_Firing_2", "Loop_Firing_3", "Loop_Firing_4", "Loop_Firing_5" };

    const float PLAYERINPUT_HORIZONTAL_SPEED_MULTIPLIER = 1f;
    /// <summary>
    /// Horizontal speeds below 0.1 count as standing still, both for velocity-based flipping and
    /// for the HorizontalSpeed parameter.
    /// </summary>
    const float VELOCITY_BASED_FACING_THRESHHOLD = 0.1f;
    /// <summary>
    /// Weapon slot N animates on Animator layer N + 2. For example, slot 0 is layer 2 and slot 5 is
    /// layer 7. Layer indices from animation events are turned back into slots by subtracting this
    /// value.
    /// </summary>
    public const int ANIMATION_WEAPON_LAYER_OFFSET = 2;
    #endregion

    #region Skeleton related settings
    //add names for the "Attachment" bone, aka what (additional) slot will be "_x" added on.

    [Header("Skins")]
    public List<SkinSet> Skins;
    /// <summary>
    /// One skin name per weapon slot is applied on death. An empty entry removes that slot's weapon
    /// skin instead.
    /// </summary>
    [SpineSkin(defaultAsEmptyString = false)]
    public string[] DeadWeaponSkins = new string[6];

    /// <summary>
    /// When true, a fire death (IsBurned) strips every weapon skin, whatever DeadWeaponSkins holds.
    /// </summary>
    public bool DisableWeaponSkinsOnBurned = true;

    /// <summary>
    /// These names are resolved into bones in PreStartClient through SetBone. A name the skeleton
    /// lacks falls back to the root bone, not to null.
    /// </summary>
    [Header("Bones")]
    [SpineBone] [SerializeField] public string FrontHandBoneName;
    [SpineBone] [SerializeField] public string BackHandBoneName;
    [SpineBone] [SerializeField] protected string _leftFootBoneName;
    [SpineBone] [SerializeField] protected string _rightFootBoneName;

    /// <summary>
    /// Per-slot aim target bones are looked up in PreStartClient. A skeleton without Aim_Target_N
    /// leaves that entry null, and SetAimTargetPositions then skips the slot.
    /// </summary>
    private readonly static string[] Bone_AimTarget_Name = { "Aim_Target_0", "Aim_Target_1", "Aim_Target_2", "Aim_Target_3", "Aim_Target_4", "Aim_Target_5" };
    /// <summary>
    /// The foot slots must hold point attachments. Footstep uses them to place footstep events and
    /// otherwise falls back to the entity position.
    /// </summary>
    [SpineSlot] [SerializeField] protected string _leftFootSlotName;
    [SpineSlot] [SerializeField] protected string _rightFootSlotName;

    #region Animator/skeleton variables
    // Settings
    protected SkeletonMecanim _skeletonMecanim;     // aka: the "GFX" object, the only thing that is actually flipped in our game.
    /// <summary>
    /// The getter searches this object first, then its children, and caches the first hit. A
    /// missing skeleton keeps returning null, and each access repeats the search.
    /// </summary>
    public SkeletonMecanim SkeletonMecanim
    {
        get
        {
            if (!_skeletonMecanim)
            {
                _skeletonMecanim = GetComponent<SkeletonMecanim>();
                if (!_skeletonMecanim)
                {
                    _skeletonMecanim = GetComponentInChildren<SkeletonMecanim>();
                }
            }
            return _skeletonMecanim;
        }
        protected set
        {
            _skeletonMecanim = value;
        }
    }
    /// <summary>
    /// Assigned in PreStartClient. Many handlers call it without a null check, so a Mecanim
    /// Animator must exist on this object or a child.
    /// </summary>
    public Animator Animator { get; protected set; }
    public Renderer Renderer { get; protected set; }
    public SkeletonColorController ColorController { get; protected set; }
    public ScaleController ScaleController { get; protected set; }
    public CustomSkeletonRagdoll SkeletonRagdoll { get; protected set; }
    public SharedAnimationPool SharedAnimationPool { get; protected set; }
    /// <summary>
    /// Set and cleared by the stumble start and end animation events, not by
    /// MovementController.OnStumble.
    /// </summary>
    public bool Stumbling { get; protected set; }

    /// <summary>
    /// Chosen in StartClient from the class component or at random from Skins. GetBodySkin,
    /// GetHatSkin and SetDeadSkin read from it.
    /// </summary>
    public SkinSet SelectedSkinSet { get; protected set; }

    public AnimationEventHandlerComponent AnimationEventHandler { get; protected set; }

    // Runtime
    protected Bone[] _aimTargetBones = new Bone[6];
    #endregion
    #endregion

    #region Bone/attachment handling
    // Hands: FrontHand and BackHand of the character's skeleton
    protected Bone _frontHandBone;
    /// <summary>
    /// The index comes from SetBone: the bone's index in the skeleton, or 0 when the name was not
    /// found and the root bone was substituted.
    /// </summary>
    protected int _frontHandBoneIndex;
    protected Bone _backHandBone;
    protected int _backHandBoneIndex;
    // Feet, left foot is also used for weaponfire
    protected Bone _leftFootBone;
    protected int _leftFootBoneIndex;
    protected PointAttachment _leftFootPointAttachment;
    protected Bone _rightFootBone;
    protected int _rightFootBoneIndex;
    protected PointAttachment _rightFootPointAttachment;
    #endregion
    #region Weapon Attachments, Sequences, & Follower handling
    /// <summary>
    /// _nozzles, _nozzleBones and _nozzleFollowers hold parallel lists per slot, so entry i in each
    /// describes the same nozzle. PreStartClient creates the lists, CleanUpNozzles empties them,
    /// and SetWeaponAnimations refills them.
    /// </summary>
    protected List<PointAttachment>[] _nozzles = new List<PointAttachment>[6];
    protected List<Bone>[] _nozzleBones = new List<Bone>[6];
    #endregion

    #region NonSkele/VFX
    /// <summary>
    /// Set whenever _skinSlots changes. RebuildSkin only does its work, and clears the flag, when
    /// this is true.
    /// </summary>
    protected bool _skinIsDirty = false;
    [Header("Animation")]
    [SerializeField] protected float HorizontalStopSmoothTime = 0.05f;
    /// <summary>
    /// Divides physics velocity before it becomes HorizontalSpeed. For example, a velocity of 10
    /// with a scale of 5 gives 2. A value of 0 or below skips the division.
    /// </summary>
    [SerializeField] protected float HorizontalMovementScale = 5f;

    /// <summary>
    /// The last HorizontalSpeed taken from input, which is eased toward zero when input stops. The
    /// smoothing velocity below is the state SmoothDamp needs between calls.
    /// </summary>
    protected float cachedHorizontalSpeed;
    protected float currentHorizontalSpeedSmoothingVelocity;
    /// <summary>
    /// Created lazily by InitializeAnimatorController. All clip swaps go through this controller
    /// and the _clipOverrides list it fills.
    /// </summary>
    protected AnimatorOverrideController _animatorOverrideController;
    protected AnimationClipOverrides _clipOverrides;
    /// <summary>
    /// The skin rebuilt from every entry in _skinSlots. It stays null until at least one named skin
    /// exists in the skeleton data.
    /// </summary>
    protected Skin _generatedSkin;

    /// <summary>
    /// SetCharacterFacing only compares this to Left, while StartClient and SetDeadSkin multiply
    /// its integer value with FacingDirection and treat the sign as the left/right choice.
    /// </summary>
    [Header("Default facing")]
    [Tooltip("Use this to determine the direction a character faces in in their skin. We can then compensate by flipping")]
    public StartingFacingDirection DefaultCharacterFacing = StartingFacingDirection.Left;

    /// <summary>
    /// Damage below this plays no Hit trigger. At the default of 0, every damage event plays one
    /// unless slot 0 is firing with DontPlayHitAnimationsWhileFiring.
    /// </summary>
    [Header("Hit animations")]
    [SerializeField] protected float MinimumDamageToPlayHitAnimation;

    /// <summary>
    /// When greater than 0, the skeleton starts fully transparent and blends to opaque over this
    /// many seconds after PreStartClient.
    /// </summary>
    [Header("Spawn")]
    [SerializeField] protected float FadeInTime;

    #endregion

    #region Animation Names
    /// <summary>
    /// These are placeholder clip names in the Animator controller, used as keys into
    /// _clipOverrides. Each slot's set is replaced with the clips of the weapon in that slot.
    /// </summary>
    private readonly static string[] Override_AnimationName_Aim = { "PlaceHolder_Weapon_Aim_0", "PlaceHolder_Weapon_Aim_1", "PlaceHolder_Weapon_Aim_2", "PlaceHolder_Weapon_Aim_3", "PlaceHolder_Weapon_Aim_4", "PlaceHolder_Weapon_Aim_5" };
    private readonly static string[] Override_AnimationName_Fire = { "PlaceHolder_Weapon_Fire_0", "PlaceHolder_Weapon_Fire_1", "PlaceHolder_Weapon_Fire_2", "PlaceHolder_Weapon_Fire_3", "PlaceHolder_Weapon_Fire_4", "PlaceHolder_Weapon_Fire_5" };
    private readonly static string[] Override_AnimationName_Fire_In = { "PlaceHolder_Weapon_Fire_In_0", "PlaceHolder_Weapon_Fire_In_1", "PlaceHolder_Weapon_Fire_In_2", "PlaceHolder_Weapon_Fire_In_3", "PlaceHolder_Weapon_Fire_In_4", "PlaceHolder_Weapon_Fire_In_5" };
    private readonly static string[] Override_AnimationName_Fire_Loop = { "PlaceHolder_Weapon_Fire_Loop_0", "PlaceHolder_Weapon_Fire_Loop_1", "PlaceHolder_Weapon_Fire_Loop_2", "PlaceHolder_Weapon_Fire_Loop_3", "PlaceHolder_Weapon_Fire_Loop_4", "PlaceHolder_Weapon_Fire_Loop_5" };
    private readonly static string[] Override_AnimationName_Fire_Out = { "PlaceHolder_Weapon_Fire_Out_0", "PlaceHolder_Weapon_Fire_Out_1", "PlaceHolder_Weapon_Fire_Out_2", "PlaceHolder_Weapon_Fire_Out_3", "PlaceHolder_Weapon_Fire_Out_4", "PlaceHolder_Weapon_Fire_Out_5" };
    private readonly static string[] Override_AnimationName_Reload = { "PlaceHolder_Weapon_Reload_0", "PlaceHolder_Weapon_Reload_1", "PlaceHolder_Weapon_Reload_2", "PlaceHolder_Weapon_Reload_3", "PlaceHolder_Weapon_Reload_4", "PlaceHolder_Weapon_Reload_5" };
    private readonly static string[] Override_AnimationName_Reload_In = { "PlaceHolder_Weapon_Reload_In_0", "PlaceHolder_Weapon_Reload_In_1", "PlaceHolder_Weapon_Reload_In_2", "PlaceHolder_Weapon_Reload_In_3", "PlaceHolder_Weapon_Reload_In_4", "PlaceHolder_Weapon_Reload_In_5" };
    private readonly static string[] Override_AnimationName_Reload_Loop = { "PlaceHolder_Weapon_Reload_Loop_0", "PlaceHolder_Weapon_Reload_Loop_1", "PlaceHolder_Weapon_Reload_Loop_2", "PlaceHolder_Weapon_Reload_Loop_3", "PlaceHolder_Weapon_Reload_Loop_4", "PlaceHolder_Weapon_Reload_Loop_5" };
    private readonly static string[] Override_AnimationName_Reload_Out = { "PlaceHolder_Weapon_Reload_Out_0", "PlaceHolder_Weapon_Reload_Out_1", "PlaceHolder_Weapon_Reload_Out_2", "PlaceHolder_Weapon_Reload_Out_3", "PlaceHolder_Weapon_Reload_Out_4", "PlaceHolder_Weapon_Reload_Out_5" };
    private readonly static string[] Override_AnimationName_SwapWeapon = { "PlaceHolder_Weapon_SwapWeapon_0", "PlaceHolder_Weapon_SwapWeapon_1", "PlaceHolder_Weapon_SwapWeapon_2", "PlaceHolder_Weapon_SwapWeapon_3", "PlaceHolder_Weapon_SwapWeapon_4", "PlaceHolder_Weapon_SwapWeapon_5" };
    /// <summary>
    /// The single death placeholder, filled from SharedAnimationPool in SetDeathAnimation.
    /// </summary>
    const string Override_AnimationName_Death = "PlaceHolder_Dead";
    const string Override_AnimationName_OneShot = "PlaceHolder_OneShot";
    const string Override_AnimationName_OneShot_LoopIn = "PlaceHolder_OneShot_LoopIn";
    const string Override_AnimationName_OneShot_Loop = "PlaceHolder_OneShot_Loop";
    const string Override_AnimationName_OneShot_LoopOut = "PlaceHolder_OneShot_LoopOut";

    /// <summary>
    /// Nozzle slots are matched by substring on attachment names. If no attachment contains
    /// Nozzle_N, any attachment containing Nozzle is used.
    /// </summary>
    private readonly static string[] Attachment_Nozzle_Name = { "Nozzle_0", "Nozzle_1", "Nozzle_2", "Nozzle_3", "Nozzle_4", "Nozzle_5" };
    const string Attachment_Nozzle_Name_Default = "Nozzle";

    //skin slot stuff
    private static readonly string[] SLOT_STRINGS = new string[] { "_0", "_1", "_2", "_3", "_4", "_5", "_6", "_7", "_8", "_9" };



    /// <summary>
    /// Appends a two-character postfix from SLOT_STRINGS. For example, ("Hat", 3) gives "Hat_3".
    /// Slot must be 0 to 9, or the array index throws.
    /// </summary>
    private string AddSlotPostfix(string original, int slot)
    {
        return string.Format("{0}{1}", original, SLOT_STRINGS[slot]);
    }

    /// <summary>
    /// Pushed every UpdateClient from the weapon manager's combined modifiers, so the Animator can
    /// scale fire and reload clip speed per slot.
    /// </summary>
    private static readonly string[] Param_Float_FireRateMultiplier = { "FireRateMultiplier_0", "FireRateMultiplier_1", "FireRateMultiplier_2", "FireRateMultiplier_3", "FireRateMultiplier_4", "FireRateMultiplier_5" };
    private static readonly string[] Param_Float_ReloadTimeMultiplier = { "ReloadTimeMultiplier_0", "ReloadTimeMultiplier_1", "ReloadTimeMultiplier_2", "ReloadTimeMultiplier_3", "ReloadTimeMultiplier_4", "ReloadTimeMultiplier_5" };
    #endregion

    #region Other stuff that has not really been categorized yet
    #endregion
    #region both non skele and skele stuff :(
    /// <summary>
    /// Applied to the Animator at the end of PreStartClient. SetGroundedSpeedModifier can change it
    /// at runtime through an RPC.
    /// </summary>
    [Header("Spawn")]
    [SerializeField] protected float _groundedSpeedModfier = 1f;
    #endregion

    #region monobehaviour functions

    /// <summary>
    /// Setup order matters here. Components are resolved first, then event subscriptions are made,
    /// then bones are resolved. Root-motion setup runs only if the Animator already has
    /// applyRootMotion enabled at this point.
    /// </summary>
    protected override void PreStartClient()
    {
        //first, start from our game object
        base.PreStartClient();

        // Assigning through the property caches the result, so later getter calls skip the search.
        SkeletonMecanim = GetComponent<SkeletonMecanim>();
        if (!SkeletonMecanim)
        {
            SkeletonMecanim = GetComponentInChildren<SkeletonMecanim>();
        }

        Animator = GetComponent<Animator>();
        if (!Animator)
        {
            Animator = GetComponentInChildren<Animator>();
        }

        Renderer = GetComponent<Renderer>();
        if (!Renderer)
        {
            Renderer = GetComponentInChildren<Renderer>();
        }

        // The handler is looked up only in children, and its events are mirrored by the
        // unsubscriptions in OnDestroy.
        AnimationEventHandler = GetComponentInChildren<AnimationEventHandlerComponent>();
        SkeletonRagdoll = GetComponentInChildren<CustomSkeletonRagdoll>();
        if (AnimationEventHandler)
        {
            AnimationEventHandler.OnAnimationFire += Fire;
            AnimationEventHandler.OnAnimationReload += Reload;
            AnimationEventHandler.OnAnimationFootstep += Footstep;
            AnimationEventHandler.OnMeleeSwingStarted += MeleeStarted;
            AnimationEventHandler.OnMeleeSwingEnded += MeleeEnded;
            AnimationEventHandler.OnStumbleStarted += StumblingStarted;
            AnimationEventHandler.OnStumbleEnded += StumblingEnded;
            AnimationEventHandler.OnAnimationParticleStart += ParticleStart;
            AnimationEventHandler.OnAnimationParticleStop += ParticleStop;
        }

        // Root motion is set up once here. Turning applyRootMotion on later never calls
        // InitializeRootMotion, although CompensateForRootMotion reads the flag every frame.
        if (Animator.applyRootMotion)
        {
            InitializeRootMotion();
        }

        // Per-slot setup for 6 slots. It creates the nozzle lists if they are missing, which also
        // restores them after ResetForReuse has replaced the arrays with empty ones, and then
        // subscribes to the weapon manager's per-slot events.
        if (HasWeaponManagerComponent)
        {
            for (int weaponIndex = 0; weaponIndex < 6; weaponIndex++)
            {
                if (_nozzleFollowers[weaponIndex] == null)
                {
                    _nozzleFollowers[weaponIndex] = new List<NozzleFollower>();
                }

                if (_nozzles[weaponIndex] == null)
                {
                    _nozzles[weaponIndex] = new List<PointAttachment>();
                }

                if (_nozzleBones[weaponIndex] == null)
                {
                    _nozzleBones[weaponIndex] = new List<Bone>();
                }

                // FindBone returns null when the skeleton has no Aim_Target_N bone. Such slots get
                // no aim placement.
                _aimTargetBones[weaponIndex] = SkeletonMecanim.Skeleton.FindBone(Bone_AimTarget_Name[weaponIndex]);

                // Copies the loop variable so each lambda captures its own slot. A C# for-loop
                // variable is a single variable shared by every iteration, so capturing
                // weaponIndex directly would leave every handler seeing 6.
                int bufferedIndex = weaponIndex;
                {
                    if (Animator)
                    {
                        // The weapon manager's reload and fire requests map straight onto the
                        // per-slot Reloading_N and Shooting_N bools, and an interrupt onto the
                        // Interupt_N trigger.
                        WeaponManagerComponent.OnStartWantReload[bufferedIndex] +=
                        () =>
                        {
                            if (Animator && Param_Bool_Reloading.Length > bufferedIndex)
                            {
                                Animator.SetBool(Param_Bool_Reloading[bufferedIndex], true);
                            }
                        };
                        WeaponManagerComponent.OnStopWantReload[bufferedIndex] +=
                        () =>
                        {
                            if (Animator && Param_Bool_Reloading.Length > bufferedIndex)
                            {
                                Animator.SetBool(Param_Bool_Reloading[bufferedIndex], false);
                            }
                        };
                        WeaponManagerComponent.OnInterupt[bufferedIndex] +=
                        () =>
                        {
                            if (Animator && Param_Trigger_Interupt.Length > bufferedIndex)
                            {
                                Animator.SetTrigger(Param_Trigger_Interupt[bufferedIndex]);
                            }
                        };

                        WeaponManagerComponent.OnStartWantFiring[bufferedIndex] +=
                        () =>
                        {
                            if (Animator && Param_Bool_Shooting.Length > bufferedIndex)
                            {
                                Animator.SetBool(Param_Bool_Shooting[bufferedIndex], true);
                            }
                        };
                        WeaponManagerComponent.OnStopWantFiring[bufferedIndex] +=
                        () =>
                        {
                            if (Animator && Param_Bool_Shooting.Length > bufferedIndex)
                            {
                                Animator.SetBool(Param_Bool_Shooting[bufferedIndex], false);
                            }
                        };
                        // SetWeaponAnimations runs first, so _activeWeaponAnimations already
                        // describes the new weapon when the trigger is chosen. A null newWeapon
                        // keeps the previous collection.
                        WeaponManagerComponent.OnSwitchWeapons[bufferedIndex] +=
                            (oldWeapon, newWeapon, slot) =>
                            {
                                if (newWeapon)
                                {
                                    SetWeaponAnimations(newWeapon.WeaponAnimations, bufferedIndex);
                                }

                                if (!Animator || _activeWeaponAnimations.Length <= bufferedIndex)
                                {
                                    return;
                                }

                                // If the new weapon has no switch clip, Interupt_N resets the
                                // slot's layer. Otherwise SwapWeapon_N plays the switch clip that
                                // was just overridden.
                                if (_activeWeaponAnimations[bufferedIndex].SwitchWeaponAnimation == null &&
                                    Param_Trigger_Interupt.Length > bufferedIndex)
                                {
                                    // no switching Animation, force reset weapon anims.
                                    Animator.SetTrigger(Param_Trigger_Interupt[bufferedIndex]);
                                }
                                else if (Param_Trigger_SwapWeapon.Length > bufferedIndex)
                                {
                                    Animator.SetTrigger(Param_Trigger_SwapWeapon[bufferedIndex]);
                                }
                                //trigger weapon switch animation
                            };
                    }
                    else
                    {
                        // Without an Animator, none of the parameter-driving handlers above are
                        // registered. The freeze handlers below are still added.
                        Debug.LogWarning("AnimationComponent :: Attempted to subscribe to the weaponmanager but no animator was available!");
                    }
                    //start/stop firing stops aiming, fires event.
                    WeaponManagerComponent.OnStartFiring[weaponIndex] +=
                    () =>
                    {
                        // The flag is read from the weapon active when the event fires. Firing
                        // therefore pins this slot's aim bone at the current aim point until the
                        // matching stop event.
                        if (WeaponManagerComponent.ActiveWeapons[bufferedIndex].FreezeAimPosInWorldspaceWhileFiring)
                        {
                            FreezeAimTarget(bufferedIndex);
                        }
                    };

                    WeaponManagerComponent.OnStopFiring[weaponIndex] +=
                    () =>
                    {
                        if (WeaponManagerComponent.ActiveWeapons[bufferedIndex].FreezeAimPosInWorldspaceWhileFiring)
                        {
                            UnfreezeAimTarget(bufferedIndex);
                        }
                    };
                }
            }
        }

        // UpdateLocal runs after the Animator pose is applied to the skeleton, and UpdateWorld
        // runs after world transforms are computed. OnDestroy removes both handlers.
        SkeletonMecanim.UpdateLocal += SkeletonMecanim_UpdateLocal;
        SkeletonMecanim.UpdateWorld += SkeletonMecanim_UpdateWorld;

        if (HasMovementController)
        {
            // Movement events become Animator triggers and bools one-to-one. The handlers are
            // lambdas, so OnDestroy cannot remove them.
            MovementController.OnJump += () =>
                                         {
                                             Animator.SetTrigger(Param_Trigger_Jump);
                                         };
            MovementController.OnShoulderBash += () =>
                                                 {
                                                     Animator.SetBool(Param_Bool_ShoulderBashing, true);
                                                 };
            MovementController.OnShoulderBashEnd += () =>
                                                    {
                                                        Animator.SetBool(Param_Bool_ShoulderBashing, false);
                                                    };
            MovementController.OnCrouch += () =>
                                           {
                                               Animator.SetBool(Param_Bool_Crouching, true);
                                           };
            MovementController.OnCrouchEnd += () =>
                                              {
                                                  Animator.SetBool(Param_Bool_Crouching, false);
                                              };
            MovementController.OnHide += () =>
                                         {
                                             Animator.SetBool(Param_Bool_Hiding, true);
                                         };
            MovementController.OnHideEnd += () =>
                                            {
                                                Animator.SetBool(Param_Bool_Hiding, false);
                                            };
            // The stumble direction is made relative to facing. For example, a stumble of -1 while
            // facing -1 sends 1.
            MovementController.OnStumble += stumbleDirection =>
                                            {
                                                Animator.SetFloat(Param_Float_StumbleDirection, stumbleDirection * AimingComponent.FacingDirection);
                                                Animator.SetTrigger(Param_Trigger_Stumble);
                                            };
            MovementController.OnStun += (toStun) =>
                                         {
                                             Animator.SetBool(Param_Bool_Stunned, toStun);
                                         };
        }
        // With physics, Grounded follows landing and falling events. Without it, the character is
        // treated as always grounded.
        if (HasPhysicsComponent)
        {
            PhysicsComponent.OnLanded += OnLanded;
            PhysicsComponent.OnFalling += OnFalling;
        }
        else
        {
            Animator.SetBool(Param_Bool_Grounded, true);
        }

        if (HasHealthComponent)
        {
            // The dead skin is set before the death clip is swapped in and the Death trigger
            // fires. Fire damage selects the burnt variant. Panic is cleared so it cannot blend
            // with death.
            HealthComponent.OnDeathEvent += (context, source, killingDamageType) =>
                                             {
                                                 SetDeadSkin(killingDamageType == EDamageType.EDT_Fire);
                                                 SetDeathAnimation();
                                                 Animator.SetTrigger(Param_Trigger_Death);
                                                 Animator.SetBool(Param_Bool_Dead, true);
                                                 Animator.SetBool(Param_Bool_Panic, false);
                                             };
            HealthComponent.OnTakeDamageEvent += (description) =>
                                                  {
                                                      // Damage that takes health from 0 or below back
                                                      // above 0 clears Dead, the same check as the
                                                      // health-changed handler below.
                                                      if (description.PreviousHealth <= 0 && description.NewHealth > 0)
                                                      {
                                                          //this should not happen, but we did get revived ... somehow?
                                                          Animator.SetBool(Param_Bool_Dead, false);
                                                      }

                                                      // Only slot 0 is checked. While it fires with
                                                      // DontPlayHitAnimationsWhileFiring set, hit
                                                      // reactions are suppressed for the whole character.
                                                      if (HasWeaponManagerComponent && WeaponManagerComponent.IsFiring(0) && _activeWeaponAnimations[0].DontPlayHitAnimationsWhileFiring)
                                                      {
                                                          return;
                                                      }

                                                      if (description.Damage.Damage >= MinimumDamageToPlayHitAnimation)
                                                      {
                                                          Animator.SetTrigger(Param_Trigger_Hit);
                                                      }
                                                  };
            HealthComponent.OnHealthChangedEvent +=
                (context, source, previousHealth, newHealth) =>
                {
                    //we just came back to life, 
                    if (previousHealth <= 0 && newHealth > 0)
                    {
                        Animator.SetBool(Param_Bool_Dead, false);
                    }
                };
        }

        // The color, scale and animation-pool helpers are looked up on the skeleton's object, not
        // on this component's object.
        ColorController = SkeletonMecanim.GetComponent<SkeletonColorController>();

        if (ColorController && FadeInTime > 0)
        {
            // Snaps to white with alpha 0 immediately, then fades alpha to 1 over FadeInTime, so
            // freshly spawned characters fade in.
            ColorController.BlendToColor(new Color(1f, 1f, 1f, 0f), 0f);
            ColorController.BlendToAlpha(1f, FadeInTime);
        }
        ScaleController = SkeletonMecanim.GetComponent<ScaleController>();

        SharedAnimationPool = SkeletonMecanim.GetComponent<SharedAnimationPool>();

        // Pausing disables the Animator entirely, and resuming re-enables it. See OnPause and
        // OnResume.
        CoreEntity.OnPause += OnPause;
        CoreEntity.OnResume += OnResume;

        CoreEntity.OnEntityHide += entity => { OnHide(); };
        CoreEntity.OnEntityReveal += entity => { OnReveal(); };

        // Bones and attachments are resolved after the skeleton is known. Missing names give the
        // root bone (SetBone) or a null attachment (SetPointAttachment).
        SetBone(FrontHandBoneName, out _frontHandBone, out _frontHandBoneIndex);
        SetBone(BackHandBoneName, out _backHandBone, out _backHandBoneIndex);
        SetBone(_leftFootBoneName, out _leftFootBone, out _leftFootBoneIndex);
        SetBone(_rightFootBoneName, out _rightFootBone, out _rightFootBoneIndex);
        SetPointAttachment(_leftFootSlotName, out _leftFootPointAttachment);
        SetPointAttachment(_rightFootSlotName, out _rightFootPointAttachment);
        // The null-conditional call skips the modifier when no Animator was found. Most other
        // Animator calls here have no such guard.
        Animator?.SetFloat(Param_Float_GroundedSpeedModifier, _groundedSpeedModfier);

    }

    /// <summary>
    /// Runs after PreStartClient. It chooses the skin set and applies body, additional and hat
    /// skins with a single rebuild at the end.
    /// </summary>
    protected override void StartClient()
    {
        base.StartClient();
        _cachedPosition = transform.position;

        // The sign of this product picks the left or right skin variants. For example,
        // FacingDirection -1 times a cast value of -1 gives 1, which is positive, so left variants
        // are used. Without an AimingComponent, the facing factor is 1.
        float currentSkinScale = (AimingComponent ? AimingComponent.FacingDirection : 1f) * (int)DefaultCharacterFacing;

        if (HasClassComponent)
        {
            SelectedSkinSet = ClassComponent.GetActiveClassSkinSet();
        }
        else
        {
            // Random pick when there is no class component. Skins must hold at least one entry, or
            // the index throws.
            SelectedSkinSet = Skins[UnityEngine.Random.Range(0, Skins.Count)];
        }

        // SetSkin only records and marks dirty, so the three calls cost one RebuildSkin.
        SetSkin(SkinSlot.Slot_Body, GetBodySkin(currentSkinScale > 0f));
        SetSkin(SkinSlot.Slot_Additional, GetAdditionalSkin(currentSkinScale > 0f));
        SetSkin(SkinSlot.Slot_Hat, GetHatSkin());

        RebuildSkin();
    }

    #region External skin setting

    /// <summary>
    /// Panic stays set until the death handler clears it. Nothing else in this component resets it.
    /// </summary>
    public void TriggerPanic()
    {
        Animator.SetBool(Param_Bool_Panic, true);
    }

    /// <summary>
    /// Detaches the physics landing and falling handlers so they can no longer overwrite the forced
    /// value. ResetGrounded re-attaches them.
    /// </summary>
    public void ForceGrounded(bool grounded)
    {
        if (HasPhysicsComponent)
        {
            PhysicsComponent.OnLanded -= OnLanded;
            PhysicsComponent.OnFalling -= OnFalling;

            Animator.SetBool(Param_Bool_Grounded, grounded);
        }
        else
        {
            Animator.SetBool(Param_Bool_Grounded, grounded);
        }
    }

    private void OnLanded(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos)
    {
        Animator.SetBool(Param_Bool_Grounded, true);
    }

    private void OnFalling()
    {
        Animator.SetBool(Param_Bool_Grounded, false);
    }

    /// <summary>
    /// Each call adds the handlers again, so calls should pair with a preceding ForceGrounded.
    /// Without physics, it simply forces Grounded back to true.
    /// </summary>
    public void ResetGrounded()
    {
        if (HasPhysicsComponent)
        {
            PhysicsComponent.OnLanded += OnLanded;
            PhysicsComponent.OnFalling += OnFalling;
        }
        else
        {
            Animator.SetBool(Param_Bool_Grounded, true);
        }
    }

    /// <summary>
    /// A burned character always shows the burnt skin, whatever the facing, so flips after a fire
    /// death keep that skin.
    /// </summary>
    string GetBodySkin(bool left)
    {
        if (IsBurned)
        {
            return SelectedSkinSet.BurntSkin;
        }
        else
        {
            return SelectedSkinSet.BodySkin.GetSkin(left);
        }
    }

    string GetAdditionalSkin(bool left)
    {
        return SelectedSkinSet.AdditionalSkin.GetSkin(left);
    }

    /// <summary>
    /// The owner's loadout hat wins unless the index is 0 or below and a class component exists.
    /// With no class component, even index 0 goes through PUNHatReferenceManager.
    /// </summary>
    string GetHatSkin()
    {
        if (HasOwner)
        {
            var hatIndex = Owner.Loadout.SelectedHat;

            if (hatIndex <= 0 && HasClassComponent)
            {
                return SelectedSkinSet.HatSkin;
            }
            else
            {
                return PUNHatReferenceManager.GetSkinForHatIndex(hatIndex);
            }
        }
        else
        {
            return SelectedSkinSet.HatSkin;
        }
    }
    #endregion

    #region Aiming
    /// <summary>
    /// Freezes at the aim position AimingComponent reports right now for this slot.
    /// </summary>
    public void FreezeAimTarget(int slot)
    {
        FreezeAimTarget(AimingComponent.GetCurrentAimPos(slot), slot);
    }
    public void FreezeAimTarget(Vector2 worldspacePosition, int slot)
    {
        _aimTargetIsFrozen[slot] = true;
        // The point is stored in the skeleton transform's local space. SetAimTargetPositions
        // reapplies it every frame instead of following AimingComponent until UnfreezeAimTarget.
        _frozenAimtargetPositions[slot] = SkeletonMecanim.transform.InverseTransformPoint(worldspacePosition);
    }
    public void UnfreezeAimTarget(int slot)
    {
        _aimTargetIsFrozen[slot] = false;
    }
    #endregion
    #region Updates

    // Step 1: the Unity animator has been applied to the skeletons.

    private void SkeletonMecanim_UpdateLocal(ISkeletonAnimation animated)
    {
        // Facing is updated even while paused, before the pause check. Top-level bones are zeroed
        // only when a root-motion transform constraint exists, and CompensateForRootMotion sets
        // their final offset in UpdateWorld.
        SetCharacterFacing();
        if(Paused)
        {
            return;
        }

        if (_rootMotionTransformConstraint == null)
        {
            return;
        }

        foreach (var bone in _topLevelBones)
        {
            bone.X = 0f;
            bone.Y = 0f;
        }
    }

    /// <summary>
    /// Runs after world transforms, so aim bones and root-motion compensation override whatever the
    /// Animator produced this frame.
    /// </summary>
    void SkeletonMecanim_UpdateWorld(ISkeletonAnimation animated)
    {
        // Step 2: The unity animator does not contain aim information.
        //          Now we modify the Skeleton directly with code
        if (Paused)
        {
            return;
        }
        if (HasWeaponManagerComponent)
        {
            SetAimTargetPositions();
        }

        // Step 3: Root motion may have all sorts of offsets in world-space. We have to compensate for this
        CompensateForRootMotion();
    }

    /// <summary>
    /// For each slot with an aim bone, a frozen position wins. Otherwise the live aim point is
    /// used, converted into skeleton space.
    /// </summary>
    protected void SetAimTargetPositions()
    {
        for (int weaponSlot = 0; weaponSlot < 6; weaponSlot++)
        {
            var aimTarget = _aimTargetBones[weaponSlot];
            if (aimTarget == null)
            {
                continue;
            }

            if (_aimTargetIsFrozen[weaponSlot])
            {
                aimTarget.SetPositionSkeletonSpace(_frozenAimtargetPositions[weaponSlot]);
            }
            else if (HasAimingComponent)
            {
                Vector2 aimPos = AimingComponent.GetCurrentAimPos(weaponSlot);
                // For ranged weapons that show spread, the aim point is rotated around the sense
                // position by the spread angle. For example, a target 10 units to the right with
                // 90 degrees of spread moves 10 units straight up.
                if (WeaponManagerComponent.GetActiveWeapon(weaponSlot) is RangedWeapon rangedWeapon
                    && rangedWeapon.ApplySpreadToAnimation)
                {
                    Vector2 fromSensePosToAimPos = aimPos - (Vector2)AimingComponent.SensePosition;
                    aimPos = (Vector2)AimingComponent.SensePosition +
                             (Vector2)(Quaternion.AngleAxis(rangedWeapon.GetSpread(), Vector3.forward) * fromSensePosToAimPos);
                }
                aimTarget.SetPositionSkeletonSpace(SkeletonMecanim.transform.InverseTransformPoint(aimPos));
            }
        }

        // When the weapon manager belongs to another entity, this skeleton's hands are moved onto
        // that entity's hand bones each frame, converted into this skeleton's space.
        if (WeaponManagerComponent.CoreEntity != CoreEntity)
        {
            if (_frontHandBone != null)
            {
                _frontHandBone.SetPositionSkeletonSpace(SkeletonMecanim.transform.InverseTransformPoint(WeaponManagerComponent.AnimationComponent._frontHandBone.GetWorldPosition(WeaponManagerComponent.transform)));
            }

            if (_backHandBone != null)
            {
                _backHandBone.SetPositionSkeletonSpace(SkeletonMecanim.transform.InverseTransformPoint(WeaponManagerComponent.AnimationComponent._backHandBone.GetWorldPosition(WeaponManagerComponent.transform)));
            }
        }
    }

    #region Root motion
    /// <summary>
    /// Cancels the root bone's animated offset on every top-level bone, so the visual pose stays
    /// put while the motion is applied elsewhere through ConsumeRootMotion.
    /// </summary>
    protected void CompensateForRootMotion()
    {
        if (!Animator.applyRootMotion)
        {
            return;
        }

        foreach (var bone in _topLevelBones)
        {
            if (_rootMotionTransformConstraint != null)
            {
                // With a constraint, each top-level bone is set absolutely. For example, target X
                // 3, MixX 1 and root X 2 give bone X = -3 - 2 = -5.
                bone.X = -_rootMotionTransformConstraint.Target.X * _rootMotionTransformConstraint.MixX -
                         _rootMotionBone.X;
                bone.Y = -_rootMotionTransformConstraint.Target.Y * _rootMotionTransformConstraint.MixY -
                         _rootMotionBone.Y;
                continue;
            }

            //If we're animating the position, don't apply the position delta
            bone.X -= _rootMotionBone.X;
            bone.Y -= _rootMotionBone.Y;
        }
    }

    #endregion

    /// <summary>
    /// Each frame, pushes every slot's fire-rate and reload-time multipliers into the Animator.
    /// CombinedWeaponModifiers must have 6 entries.
    /// </summary>
    protected override void UpdateClient()
    {
        base.UpdateClient();
        if (WeaponManagerComponent && Animator)
        {
            for (int weaponIndex = 0; weaponIndex < 6; weaponIndex++)
            {
                Animator.SetFloat(Param_Float_FireRateMultiplier[weaponIndex], WeaponManagerComponent.CombinedWeaponModifiers[weaponIndex].FireRateMultiplier);
                Animator.SetFloat(Param_Float_ReloadTimeMultiplier[weaponIndex], WeaponManagerComponent.CombinedWeaponModifiers[weaponIndex].ReloadTimeMultiplier);
            }
        }
    }

    //Fixed update(Time.fixedDeltaTime) for regular BRIBETIAPhysicsManager forward movement and jumping otherwise a higher fps will travel faster
    protected override void FixedUpdateClient()
    {
        // Runs on the physics step and only with a physics component. HorizontalSpeed comes from
        // controller input when present, otherwise from velocity relative to facing, otherwise
        // from absolute speed.
        base.FixedUpdateClient();
        if (HasPhysicsComponent)
        {
            if (HasMovementController)
            {
                // Non-zero input is used directly. Zero input eases the cached value toward 0 over
                // HorizontalStopSmoothTime, so stops blend instead of snapping.
                float horizotalSpeedFromController = MovementController.DirectionalInput.x;

                if (horizotalSpeedFromController == 0)
                {
                    cachedHorizontalSpeed =
                        Mathf.SmoothDamp(cachedHorizontalSpeed, 0, ref currentHorizontalSpeedSmoothingVelocity, HorizontalStopSmoothTime);
                }
                else
                {
                    cachedHorizontalSpeed = horizotalSpeedFromController;
                }

                if(Animator)
                {
                    // Multiplying by facing makes movement in the facing direction positive and
                    // backpedalling negative. This branch reads AimingComponent without checking
                    // HasAimingComponent.
                    Animator.SetFloat(Param_Float_HorizontalSpeed, cachedHorizontalSpeed * AimingComponent.FacingDirection);
                }
            }
            else if (HasAimingComponent)
            {
                // For example, velocity x of -4 while facing -1 gives 4, and a scale of 5 gives
                // 0.8. Results under the 0.1 threshold in magnitude become 0.
                var horizontalMovement = PhysicsComponent.GetVelocity(false).x * AimingComponent.FacingDirection;

                if (HorizontalMovementScale > 0)
                {
                    horizontalMovement /= HorizontalMovementScale;
                }

                if (Mathf.Abs(horizontalMovement) < VELOCITY_BASED_FACING_THRESHHOLD)
                {
                    horizontalMovement = 0;
                }

                if (Animator)
                {
                    Animator.SetFloat(Param_Float_HorizontalSpeed, horizontalMovement);
                }
            }
            else
            {
                // With no aiming or controller, only speed is known, so the value is never
                // negative and carries no direction.
                var moveScale = Mathf.Abs(PhysicsComponent.GetVelocity().x);
                if (moveScale < VELOCITY_BASED_FACING_THRESHHOLD)
                {
                    moveScale = 0;
                }

                if (Animator)
                {
                    Animator.SetFloat(Param_Float_HorizontalSpeed, moveScale);
                }
            }
            // VerticalSpeed is the raw physics y velocity and drives the jump and fall blend.
            if (Animator)
            {
                //jumping
                Animator.SetFloat(Param_Float_VerticalSpeed, PhysicsComponent.GetVelocity().y);
            }
        }

    }

    #endregion

    #endregion

    #region Setup

    /// <summary> Called every update. Determines if we should flip the skeleton. </summary>
    private void SetCharacterFacing()
    {
        // Facing is frozen only for a local entity while the level is paused in offline mode.
        if (LevelManager.Paused && IsLocal && GGWPUNConnectionManager.IsInOfflineMode)
        {
            return;
        }

        // The base scale undoes the skeleton art's own facing: -1 when the skin faces left by
        // default.
        float facingScale = DefaultCharacterFacing == StartingFacingDirection.Left ? -1 : 1;

        if (HasAimingComponent)
        {
            // If slot 0's weapon disables aiming flips, facing is not updated at all. The default
            // collections have the flag set, so characters flip until a weapon says otherwise.
            if (HasWeaponManagerComponent && !_activeWeaponAnimations[0].FlipSpriteWhenAiming)
            {
                return;
            }

            facingScale *= AimingComponent.FacingDirection;

            // The skin is only touched when the scale actually changes, because body and
            // additional skins have separate left and right variants that must follow the flip.
            if (SkeletonMecanim.skeleton.ScaleX != facingScale)
            {
                SkeletonMecanim.skeleton.ScaleX = facingScale;
                SetSkin(SkinSlot.Slot_Body, GetBodySkin(facingScale > 0));
                SetSkin(SkinSlot.Slot_Additional, GetAdditionalSkin(facingScale > 0));
                RebuildSkin();
            }
        }
        else if (HasPhysicsComponent && Mathf.Abs(PhysicsComponent.GetVelocity().x) > VELOCITY_BASED_FACING_THRESHHOLD)
        {
            // Without aiming, velocity above the threshold sets the direction. Slower movement
            // keeps the last facing.
            if (SkeletonMecanim.skeleton.ScaleX != (PhysicsComponent.GetVelocity().x > 0 ? 1 : -1) * facingScale)
            {
                facingScale *= PhysicsComponent.GetVelocity().x > 0 ? 1 : -1;
                SkeletonMecanim.skeleton.ScaleX = facingScale;
                SetSkin(SkinSlot.Slot_Body, GetBodySkin(facingScale > 0));
                SetSkin(SkinSlot.Slot_Additional, GetAdditionalSkin(facingScale > 0));
                RebuildSkin();
            }
        }
    }

    /// <summary>
    /// An empty name removes an existing slot entry and marks the skin dirty. An unchanged name
    /// does nothing. An empty name for a slot that is absent is ignored. Any other name is stored
    /// and marks dirty.
    /// </summary>
    protected void SetSkin(SkinSlot skinSlot, string skinName)
    {
        if (_skinSlots.ContainsKey(skinSlot))
        {
            if (string.IsNullOrEmpty(skinName))
            {
                _skinSlots.Remove(skinSlot);
                _skinIsDirty = true;
                return;
            }

            if (_skinSlots[skinSlot] == skinName)
            {
                return;
            }
        }

        if (string.IsNullOrEmpty(skinName))
        {
            return;
        }

        _skinSlots[skinSlot] = skinName;
        _skinIsDirty = true;
    }

    /// <summary>
    /// Set once by a fire death in SetDeadSkin and cleared only by ResetForReuse.
    /// </summary>
    public bool IsBurned { get; protected set; } = false;

    /// <summary>
    /// Ignored once burned, so a second death call cannot replace the burnt look. Burning only
    /// applies when the skin set has a non-empty BurntSkin; otherwise the facing-based dead skin is
    /// used.
    /// </summary>
    public void SetDeadSkin(bool burned)
    {
        if (IsBurned)
        {
            return;
        }

        if (burned && !string.IsNullOrEmpty(SelectedSkinSet.BurntSkin))
        {
            IsBurned = true;
            SetSkin(SkinSlot.Slot_Body, SelectedSkinSet.BurntSkin);
        }
        else
        {
            SetSkin(SkinSlot.Slot_Body, SelectedSkinSet.DeadSkin.GetSkin(AimingComponent.FacingDirection * (int)DefaultCharacterFacing > 0));
        }
        SetSkin(SkinSlot.Slot_Additional, SelectedSkinSet.AdditionalSkinDeath.GetSkin(AimingComponent.FacingDirection * (int)DefaultCharacterFacing > 0));

        for (int slot = 0; slot < 6; ++slot)
        {
            // A DeadWeaponSkins array shorter than 6 stops the loop at its end, leaving later
            // weapon slots unchanged.
            if (DeadWeaponSkins.Length <= slot)
            {
                LogWarningVerbose("No dead weapon skin for all slots after slot " + slot, true);
                break;
            }

            // && binds tighter than ||, so a slot is cleared when its dead skin is empty, or when
            // burned with DisableWeaponSkinsOnBurned on. Passing "" removes the slot through
            // SetSkin.
            if (string.IsNullOrEmpty(DeadWeaponSkins[slot]) || IsBurned && DisableWeaponSkinsOnBurned)
            {
                SetSkin(SkinSlot.Slot_Weapon_0 + slot, "");
            }
            else
            {
                SetSkin(SkinSlot.Slot_Weapon_0 + slot, DeadWeaponSkins[slot]);
            }
        }

        RebuildSkin();
    }

    /// <summary>
    /// Merges every named skin in _skinSlots into one new Skin. Names absent from the skeleton data
    /// are skipped. If none match, the skeleton keeps its previous skin.
    /// </summary>
    private void RebuildSkin()
    {
        if (!_skinIsDirty)
        {
            return;
        }

        _skinIsDirty = false;

        _generatedSkin = null;

        //Get the skeletondata and the skins list
        var skeletonData = SkeletonMecanim.skeletonDataAsset.GetSkeletonData(false);

        //specifically search for body, weapon and hat skins
        foreach (var skin in _skinSlots)
        {
            if (!string.IsNullOrEmpty(skin.Value) && skeletonData.FindSkin(skin.Value) != null)
            {
                if (_generatedSkin == null)
                {
                    _generatedSkin = new Skin("Auto-generated Skin");
                }

                _generatedSkin.AddSkin(skeletonData.FindSkin(skin.Value));
            }
        }

        if (_generatedSkin != null)
        {
            // Resetting slots to the setup pose makes the new skin's attachments appear.
            // LateUpdate refreshes the rendered mesh this frame.
            SkeletonMecanim.skeleton.Skin = _generatedSkin;
            SkeletonMecanim.Skeleton.SetSlotsToSetupPose();
            SkeletonMecanim.LateUpdate();
        }
    }

    /// <summary>
    /// Any exception is caught and logged with its stack trace, so a bad collection leaves the slot
    /// partly updated instead of stopping the caller.
    /// </summary>
    protected void SetWeaponAnimations(WeaponAnimationClipCollection collection, int weaponSlot)
    {
        try
        {
            // The override controller and _clipOverrides must exist before any placeholder key is
            // assigned below.
            InitializeAnimatorController();
            _activeWeaponAnimations[weaponSlot] = collection;

            _clipOverrides[Override_AnimationName_Aim[weaponSlot]] = collection.AimingAnimation;

            //weapon switching
            _clipOverrides[Override_AnimationName_SwapWeapon[weaponSlot]] = collection.SwitchWeaponAnimation;

            //firing
            _clipOverrides[Override_AnimationName_Fire[weaponSlot]] = collection.FiringAnimation;
            _clipOverrides[Override_AnimationName_Fire_In[weaponSlot]] = collection.FiringInAnimation;
            _clipOverrides[Override_AnimationName_Fire_Loop[weaponSlot]] = collection.FiringLoopAnimation;
            _clipOverrides[Override_AnimationName_Fire_Out[weaponSlot]] = collection.FiringOutAnimation;

            //reload
            _clipOverrides[Override_AnimationName_Reload[weaponSlot]] = collection.ReloadingAnimation;
            _clipOverrides[Override_AnimationName_Reload_In[weaponSlot]] = collection.ReloadInAnimation;
            _clipOverrides[Override_AnimationName_Reload_Loop[weaponSlot]] = collection.ReloadLoopAnimation;
            _clipOverrides[Override_AnimationName_Reload_Out[weaponSlot]] = collection.ReloadOutAnimation;

            // All of the slot's placeholders are assigned first and then applied in a single
            // ApplyOverrides call.
            _animatorOverrideController.ApplyOverrides(_clipOverrides);

            Animator.SetBool(Param_Bool_Loop_Reload[weaponSlot], collection.LoopingReloadAnimation);
            Animator.SetBool(Param_Bool_Loop_Fire[weaponSlot], collection.LoopingFiringAnimation);

            // The weapon's skin takes the slot's skin entry. A null or empty SkinName removes it
            // through SetSkin.
            SetSkin(SkinSlot.Slot_Weapon_0 + weaponSlot, collection.SkinName);
            RebuildSkin();

            // Gives the slot's layer full weight, slot N being layer N + 2. The previous nozzles
            // are then dropped before new ones are searched for.
            Animator.SetLayerWeight(ANIMATION_WEAPON_LAYER_OFFSET + weaponSlot, 1f);
            CleanUpNozzles(weaponSlot);
            // Finds slots whose current attachment name contains Nozzle_N. Because the new skin
            // was just rebuilt and slots reset to the setup pose, this sees the new weapon's
            // attachments.
            ExposedList<Slot> nozzleSlots = SkeletonMecanim.skeleton.Slots.FindAll(slot =>
                                                                                   {
                                                                                       if (slot.Attachment == null)
                                                                                       {
                                                                                           return false;
                                                                                       }

                                                                                       return slot.Attachment.Name.Contains(
                                                                                           Attachment_Nozzle_Name[weaponSlot]);
                                                                                   });

            // Falls back to any attachment containing Nozzle, so single-weapon rigs can use one
            // unnumbered nozzle.
            if (nozzleSlots.Count <= 0)
            {
                nozzleSlots = SkeletonMecanim.skeleton.Slots.FindAll(slot =>
                                                                     {
                                                                         if (slot.Attachment == null)
                                                                         {
                                                                             return false;
                                                                         }

                                                                         return slot.Attachment.Name.Contains(
                                                                             Attachment_Nozzle_Name_Default);
                                                                     });
            }
            //makes the nozzle function the attach point for a line renderer.
            if (nozzleSlots.Count > 0)
            {
                foreach (Slot nozzleSlot in nozzleSlots)
                {
                    if (nozzleSlot != null)
                    {
                        // The attachment is cast with as, so a non-point attachment is stored as
                        // null. GetAimDirection checks for null, while GetNozzlePositions does
                        // not.
                        _nozzles[weaponSlot].Add(nozzleSlot.Attachment as PointAttachment);
                        _nozzleBones[weaponSlot].Add(nozzleSlot.Bone);
                        CreateNozzleFollower(weaponSlot, collection, nozzleSlot.Bone, nozzleSlot.Attachment as PointAttachment, nozzleSlot);
                        // Unless the weapon is multi-nozzle, only the first matching slot is kept.
                        if (!collection.IsMultiNozzle)
                        {
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Something went wrong while setting weapon animations: - " + e.Message + " - " + e.StackTrace, this);
        }
    }

    /// <summary>
    /// Creates a new GameObject with a NozzleFollower under the skeleton transform at unit scale,
    /// records it in the slot's list, and hands it the nozzle data.
    /// </summary>
    protected void CreateNozzleFollower(int weaponslot, WeaponAnimationClipCollection visuals, Bone nozzleBone, PointAttachment attachment, Slot slot)
    {
        NozzleFollower follower = new GameObject("NozzleFollower_" + weaponslot, typeof(NozzleFollower)).GetComponent<NozzleFollower>();
        follower.transform.parent = SkeletonMecanim.transform;
        follower.transform.localScale = Vector3.one;
        _nozzleFollowers[weaponslot].Add(follower);
        //spawns and sets nozzles up for line renderer usage now.
        follower.InitNozzleFollower(CoreEntity, weaponslot, visuals, nozzleBone, attachment, slot);
    }

    /// <summary>
    /// Clears all three parallel lists for the slot together, so indices stay aligned. Each
    /// follower runs its own cleanup before being dropped.
    /// </summary>
    protected void CleanUpNozzles(int weaponslot)
    {
        _nozzles[weaponslot].Clear();
        _nozzleBones[weaponslot].Clear();

        foreach (NozzleFollower follower in _nozzleFollowers[weaponslot])
        {
            follower.CleanupNozzleFollower();
        }

        _nozzleFollowers[weaponslot].Clear();
    }

    /// <summary>
    /// Does nothing without a SharedAnimationPool. Otherwise the next pooled death clip replaces
    /// the death placeholder, and a null clip keeps the current one.
    /// </summary>
    protected void SetDeathAnimation()
    {
        if (!SharedAnimationPool)
        {
            return;
        }
        InitializeAnimatorController();

        int variationIndex;

        AnimationClip deathClip =
            SharedAnimationPool.GetNextDeathAnimation(out variationIndex);

        if (deathClip)
        {
            _clipOverrides[Override_AnimationName_Death] = deathClip;
            _animatorOverrideController.ApplyOverrides(_clipOverrides);
        }
    }
    #endregion

    #region Other

    /// <summary>
    /// Relies on _nozzles, _nozzleBones and _nozzleFollowers having matching lengths. Each position
    /// is the attachment's world position plus that follower's offset.
    /// </summary>
    public List<Vector2> GetNozzlePositions(int slot)
    {
        List<Vector2> positions = new List<Vector2>();

        for (int i = 0; i < _nozzles[slot].Count; i++)
        {
            positions.Add((Vector2)_nozzles[slot][i].GetWorldPosition(_nozzleBones[slot][i], SkeletonMecanim.transform) + _nozzleFollowers[slot][i].OffsetPosition);
        }

        return positions;
    }

    public Vector2 GetNozzlePosition(int slot, int index)
    {
        return (Vector2)_nozzles[slot][index].GetWorldPosition(_nozzleBones[slot][index], SkeletonMecanim.transform) + _nozzleFollowers[slot][index].OffsetPosition;
    }

    public Quaternion GetNozzleRotation(int slot, int index)
    {
        return GetNozzleTransform(slot, index).rotation;
    }

    /// <summary>
    /// Destroyed followers are skipped, so indices here can differ from GetNozzlePositions when a
    /// follower is gone.
    /// </summary>
    public List<Transform> GetNozzleTransforms(int slot)
    {
        List<Transform> transforms = new List<Transform>();

        foreach (NozzleFollower follower in _nozzleFollowers[slot])
        {
            if (follower)
            {
                transforms.Add(follower.transform);
            }
        }

        return transforms;
    }

    /// <summary>
    /// Unity's overloaded bool check treats destroyed followers as missing, so this returns null
    /// for them. An index past the list end still throws.
    /// </summary>
    public Transform GetNozzleTransform(int slot, int index)
    {
        if (!_nozzleFollowers[slot][index])
        {
            return null;
        }

        return _nozzleFollowers[slot][index].transform;
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers that change it change this component's nozzle
    /// state.
    /// </summary>
    public List<NozzleFollower> GetNozzleFollowers(int slot)
    {
        return _nozzleFollowers[slot];
    }

    public NozzleFollower GetNozzleFollower(int slot, int index)
    {
        return _nozzleFollowers[slot][index];
    }

    public List<Vector2> GetAimDirections(int slot)
    {
        List<Vector2> directions = new List<Vector2>();

        for (int i = 0; i < _nozzles[slot].Count; i++)
        {
            directions.Add(GetAimDirection(slot, i));
        }

        return directions;
    }

    /// <summary>
    /// Rotates Vector2.right by the nozzle's world rotation, which reduces to (cos, sin). For
    /// example, 90 degrees gives (0, 1). A null attachment gives Vector2.zero.
    /// </summary>
    public Vector2 GetAimDirection(int slot, int index)
    {
        PointAttachment nozzleAttachment = _nozzles[slot][index];

        if (nozzleAttachment != null)
        {
            float angle = (nozzleAttachment.ComputeWorldRotation(_nozzleBones[slot][index])) * Mathf.Deg2Rad;
            float sin = Mathf.Sin(angle);
            float cos = Mathf.Cos(angle);

            return new Vector2(Vector2.right.x * cos - Vector2.right.y * sin, Vector2.right.x * sin + Vector2.right.y * cos);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Maps the event's state back to its Animator layer and then to a slot. For example, layer 3
    /// gives slot 1. Events from unmatched states are dropped.
    /// </summary>
    public void Fire(AnimationEvent animEvent)
    {
        int layer = GetLayer(Animator, animEvent.animatorStateInfo);
        if (layer < 0)
        {
            return;
        }
        layer -= ANIMATION_WEAPON_LAYER_OFFSET;
        OnAnimationFire?.Invoke(layer);
    }

    public void ParticleStart(AnimationEvent animEvent)
    {
        int layer = GetLayer(Animator, animEvent.animatorStateInfo);
        if (layer < 0)
        {
            return;
        }
        layer -= ANIMATION_WEAPON_LAYER_OFFSET;
        OnAnimationParticleStart?.Invoke(layer);
    }

    public void ParticleStop(AnimationEvent animEvent)
    {
        int layer = GetLayer(Animator, animEvent.animatorStateInfo);
        if (layer < 0)
        {
            return;
        }
        layer -= ANIMATION_WEAPON_LAYER_OFFSET;
        OnAnimationParticleStop?.Invoke(layer);
    }

    /// <summary>
    /// Counts followers, the same count as the parallel nozzle lists after SetWeaponAnimations.
    /// </summary>
    public int GetNozzleCount(int slot)
    {
        return _nozzleFollowers[slot].Count;
    }

    public void MeleeStarted(AnimationEvent animEvent)
    {
        int layer = GetLayer(Animator, animEvent.animatorStateInfo);
        if (layer < 0)
        {
            return;
        }
        layer -= ANIMATION_WEAPON_LAYER_OFFSET;
        OnAnimationMeleeStarted?.Invoke(layer);
    }

    public void MeleeEnded(AnimationEvent animEvent)
    {
        int layer = GetLayer(Animator, animEvent.animatorStateInfo);
        if (layer < 0)
        {
            return;
        }
        layer -= ANIMATION_WEAPON_LAYER_OFFSET;
        OnAnimationMeleeEnded?.Invoke(layer);
    }

    /// <summary>
    /// Returns the first layer whose current state has the same full path hash, or whose next state
    /// has the same short name hash. Returns -1 when no layer matches.
    /// </summary>
    public int GetLayer(Animator animator, AnimatorStateInfo animInfo)
    {
        for (int layer = 0; layer < animator.layerCount; layer++)
        {
            AnimatorStateInfo containedAnimatioStateInfo = animator.GetCurrentAnimatorStateInfo(layer);
            if (animInfo.fullPathHash == containedAnimatioStateInfo.fullPathHash)
            {
                return layer;
            }
            containedAnimatioStateInfo = animator.GetNextAnimatorStateInfo(layer);
            if (animInfo.shortNameHash == containedAnimatioStateInfo.shortNameHash)
            {
                return layer;
            }
        }
        return -1;
    }

    /// <summary>
    /// The layer result is not checked here. When no layer matches, -1 minus 2 passes -3 to
    /// listeners.
    /// </summary>
    public void Reload(AnimationEvent animEvent)
    {
        OnAnimationReload?.Invoke(GetLayer(Animator, animEvent.animatorStateInfo) - ANIMATION_WEAPON_LAYER_OFFSET);
    }

    /// <summary>
    /// Defaults to the entity position. When the foot bone and attachment exist, the bone's world
    /// transform is refreshed first, so the position matches this frame's pose.
    /// </summary>
    public void Footstep(AnimationEvent animEvent, FootstepEventType footstepEventType)
    {
        Vector2 footstepPosition = transform.position;

        switch (footstepEventType)
        {
            case FootstepEventType.Left:
                if (_leftFootBone != null && _leftFootPointAttachment != null)
                {
                    _leftFootBone.UpdateWorldTransform();
                    footstepPosition = _leftFootPointAttachment.GetWorldPosition(_leftFootBone, SkeletonMecanim.transform);
                }
                break;
            case FootstepEventType.Right:
                if (_rightFootBone != null && _rightFootPointAttachment != null)
                {
                    _rightFootBone.UpdateWorldTransform();
                    footstepPosition = _rightFootPointAttachment.GetWorldPosition(_rightFootBone, SkeletonMecanim.transform);
                }
                break;
        }

        OnAnimationFootstep?.Invoke(footstepPosition);
    }

    public void StumblingStarted()
    {
        Stumbling = true;
    }

    public void StumblingEnded()
    {
        Stumbling = false;
    }

    /// <summary>
    /// Disabling the Animator halts all clip playback. UpdateLocal still runs SetCharacterFacing
    /// while paused.
    /// </summary>
    protected void OnPause()
    {
        Animator.enabled = false;
    }

    protected void OnResume()
    {
        Animator.enabled = true;
    }

    /// <summary>
    /// Hiding sets alpha to 0 instantly and disables the renderer. OnReveal re-enables the renderer
    /// and, without physics, restores Grounded.
    /// </summary>
    protected void OnHide()
    {
        if (ColorController)
        {
            ColorController.BlendToAlpha(0, 0);
        }

        Renderer.enabled = false;
    }

    protected void OnReveal()
    {
        Renderer.enabled = true;

        if (!HasPhysicsComponent)
        {
            Animator.SetBool(Param_Bool_Grounded, true);
        }
    }

    /// <summary>
    /// Removes the skeleton and event-handler subscriptions. ResetForReuse also calls it before
    /// clearing references, so it must tolerate missing components.
    /// </summary>
    private void OnDestroy()
    {
        if (SkeletonMecanim)
        {
            SkeletonMecanim.UpdateLocal -= SkeletonMecanim_UpdateLocal;
            SkeletonMecanim.UpdateWorld -= SkeletonMecanim_UpdateWorld;
            SkeletonMecanim.Translator.OnClipApplied -= OnClipApplied;
        }

        if (AnimationEventHandler)
        {
            AnimationEventHandler.OnAnimationFire -= Fire;
            AnimationEventHandler.OnAnimationReload -= Reload;
            AnimationEventHandler.OnAnimationFootstep -= Footstep;
            AnimationEventHandler.OnMeleeSwingStarted -= MeleeStarted;
            AnimationEventHandler.OnMeleeSwingEnded -= MeleeEnded;
            AnimationEventHandler.OnStumbleStarted -= StumblingStarted;
            AnimationEventHandler.OnStumbleEnded -= StumblingEnded;
            AnimationEventHandler.OnAnimationParticleStart -= ParticleStart;
            AnimationEventHandler.OnAnimationParticleStop -= ParticleStop;
        }
    }

    /// <summary>
    /// Gets called when the animation has completed
    /// </summary>
    public void AnimationComplete()
    {
        OnAnimationCompleted?.Invoke();
    }

    /// <summary>
    /// Converts the sent hash back into a clip. An unknown hash plays nothing. The override is
    /// applied before the trigger, so the one-shot state starts with the new clip.
    /// </summary>
    [PunRPC]
    protected void RPCPlayAnimation(int animhash, bool loop = false)
    {
        InitializeAnimatorController();

        AnimationClip clip = GGWPUNAnimationReferenceManager.ToClip(animhash);
        if (!clip)
        {
            return;
        }

        _clipOverrides[Override_AnimationName_OneShot] = clip;
        Animator.SetBool(Param_Bool_LoopOneShot, loop);

        _animatorOverrideController.ApplyOverrides(_clipOverrides);
        Animator.SetTrigger(Param_Trigger_OneShot);
    }

    /// <summary>
    /// All three in/loop/out placeholders are filled before the trigger. Clips that resolve to null
    /// are still assigned.
    /// </summary>
    [PunRPC]
    protected void RPCPlayAnimationLoopInout(int loopInHash, int loopHash, int loopOutHash, bool loop)
    {
        InitializeAnimatorController();

        AnimationClip clipIn = GGWPUNAnimationReferenceManager.ToClip(loopInHash);
        AnimationClip clipLoop = GGWPUNAnimationReferenceManager.ToClip(loopHash);
        AnimationClip clipOut = GGWPUNAnimationReferenceManager.ToClip(loopOutHash);

        _clipOverrides[Override_AnimationName_OneShot_LoopIn] = clipIn;
        _clipOverrides[Override_AnimationName_OneShot_Loop] = clipLoop;
        _clipOverrides[Override_AnimationName_OneShot_LoopOut] = clipOut;

        _animatorOverrideController.ApplyOverrides(_clipOverrides);

        Animator.SetBool(Param_Bool_LoopOneShot, loop);
        Animator.SetTrigger(Param_Trigger_LoopOneshotInOut);
    }


    #region Help with convenience of Behaviours

    /// <summary>
    /// Only the local instance sends the RPC. Clips cross the network as hashes from
    /// GGWPUNAnimationReferenceManager.
    /// </summary>
    public void PlayAnimation(AnimationClip animation, bool loop = false)
    {
        if (IsLocal)
        {
            RPC("RPCPlayAnimation", GGWPUNAnimationReferenceManager.ToHash(animation), loop);
        }
    }
    public void PlayAnimation(AnimationClip loopInClip, AnimationClip loopClip, AnimationClip loopOutClip, bool loop)
    {
        if (IsLocal)
        {
            RPC("RPCPlayAnimationLoopInout", GGWPUNAnimationReferenceManager.ToHash(loopInClip), GGWPUNAnimationReferenceManager.ToHash(loopClip), GGWPUNAnimationReferenceManager.ToHash(loopOutClip), loop);
        }
    }

    /// <summary>
    /// Clears LoopOneShot through an RPC so a looping one-shot ends on every client.
    /// </summary>
    public void StopLoopingOneShot()
    {
        if (IsLocal)
        {
            RPC(RPCStopLoopingOneShot);
        }
    }

    [PunRPC]
    protected void RPCStopLoopingOneShot()
    {
        Animator.SetBool(Param_Bool_LoopOneShot, false);
    }

    #endregion

    /// <summary> Changes the multiplier in the animator controller for grounded animations. </summary>
    public void SetGroundedSpeedModifier(float newModifier)
    {
        // Only the local instance sends the new multiplier. The RPC then writes it into the
        // Grounded_Speed_Modifier parameter.
        if (IsLocal)
        {
            RPC("RPCSetGroundedSpeedModifier", newModifier);
        }
    }

    [PunRPC]
    protected void RPCSetGroundedSpeedModifier(float newModifier)
    {
        Animator.SetFloat(Param_Float_GroundedSpeedModifier, newModifier);
    }

    /// <summary> Initializes the animation controller. </summary>
    protected void InitializeAnimatorController()
    {
        // Built only once. Later calls reuse the same controller, so overrides from earlier
        // weapons and one-shots persist.
        if (_animatorOverrideController != null)
        {
            return;
        }

        // Wraps whatever controller the Animator has. If that is already an override controller,
        // its existing overrides are copied so they are kept.
        _animatorOverrideController = new(Animator.runtimeAnimatorController);
        _clipOverrides = new AnimationClipOverrides(_animatorOverrideController.overridesCount);

        if (Animator.runtimeAnimatorController is AnimatorOverrideController controller)
        {
            controller.GetOverrides(_clipOverrides);
        }
        else
        {
            _animatorOverrideController.GetOverrides(_clipOverrides);
        }

        ErrorCheckClipOverrides(_clipOverrides);

        // Assigning the wrapper last means the Animator only switches controllers after the
        // override list is filled and checked.
        Animator.runtimeAnimatorController = _animatorOverrideController;
    }

    /// <summary>
    /// Only logs a warning when the idle placeholder has no clip. Nothing is changed.
    /// </summary>
    protected void ErrorCheckClipOverrides(AnimationClipOverrides clipOverrides)
    {
        if (clipOverrides["PlaceHolder_Idle"] == null)
        {
            LogWarningVerbose("Spawned without PlaceHolder_Idle. This could potentially break the animation for this character", false);
        }
    }

    /// <summary>
    /// Without a skeleton, returns null and -1. A missing name returns index 0 and the root bone,
    /// so callers cannot tell a miss from a real root lookup.
    /// </summary>
    public void SetBone(string name, out Bone bone, out int index)
    {
        if (SkeletonMecanim == null)
        {
            bone = null;
            index = -1;
            return;
        }
        Skeleton skeleton = SkeletonMecanim.Skeleton;

        index = skeleton.FindBoneIndex(name);
        if (index >= 0)
        {
            bone = skeleton.Bones.Items[index];
        }
        else
        {
            index = 0;
            bone = skeleton.RootBone;
        }
    }

    public void SetPointAttachment(string slotName, out PointAttachment attachment)
    {
        SetPointAttachment(slotName, out attachment, out _);
    }

    /// <summary>
    /// Both outputs start null. The bone is returned even when the slot's attachment is not a point
    /// attachment, in which case a message is logged naming the entity.
    /// </summary>
    public void SetPointAttachment(string slotName, out PointAttachment attachment, out Bone attachedBone)
    {
        attachment = null;
        attachedBone = null;
        if (SkeletonMecanim == null)
        {
            return;
        }
        Skeleton skeleton = SkeletonMecanim.Skeleton;
        Slot slot = skeleton.FindSlot(slotName);
        if (slot == null)
        {
            return;
        }
        attachedBone = slot.Bone;
        attachment = slot.Attachment as PointAttachment;

        if (attachment == null)
        {
            Debug.Log("Slot named \"" + slotName + "\" could not be found for " + CoreEntity.name, CoreEntity.gameObject);
        }
    }

    /// <summary>
    /// Empty names or missing attachments give Vector2.zero. The bone's world transform is
    /// refreshed before the position is read.
    /// </summary>
    public Vector2 GetPointAttachmentWorldPosition(string pointAttachment)
    {
        if (string.IsNullOrEmpty(pointAttachment))
        {
            return Vector2.zero;
        }

        SetPointAttachment(pointAttachment, out var attachment, out var attachedBone);

        if (attachment == null || attachedBone == null)
        {
            return Vector2.zero;
        }

        attachedBone.UpdateWorldTransform();
        return attachment.GetWorldPosition(attachedBone, AnimationComponent.SkeletonMecanim.transform);
    }


    public float GetPointAttachmentWorldRotation(string pointAttachment)
    {
        if (string.IsNullOrEmpty(pointAttachment))
        {
            return 0f;
        }

        SetPointAttachment(pointAttachment, out var attachment, out var attachedBone);

        if (attachment == null || attachedBone == null)
        {
            return 0f;
        }

        attachedBone.UpdateWorldTransform();
        // Adds 90 degrees to the attachment's world rotation. For example, an attachment at 0
        // degrees reports 90.
        float rotationOffset = 90f;
        return attachment.ComputeWorldRotation(attachedBone) + rotationOffset;
    }

    /// <summary>
    /// Finds the first transform constraint that acts on this bone, matched by bone data index.
    /// Returns -1 and null if none does or the bone is null.
    /// </summary>
    public void SetConstraint(Bone bone, out TransformConstraint constraint, out int constraintIndex)
    {
        constraint = null;
        constraintIndex = -1;
        Skeleton skeleton = SkeletonMecanim.Skeleton;

        if (bone == null)
        {
            return;
        }

        var boneIndex = bone.Data.Index;
        constraintIndex = skeleton.TransformConstraints.FindIndex(tc =>
                                                                      tc.Bones.Any(b => b.Data.Index == boneIndex));
        if (constraintIndex >= 0)
        {
            constraint = skeleton.TransformConstraints.Items[constraintIndex];
        }
    }
    #endregion

    #region Root Motion

    /// <summary>
    /// Root motion counts as pending whenever the collected delta is not exactly zero.
    /// </summary>
    public bool HasCollectedRootmotion()
    {
        return _collectedRootMotion != Vector2.zero;
    }

    /// <summary>
    /// Adds the pending delta to the caller's vector and resets it, so each delta is used once. For
    /// example, pending (0.3, 0) added to (1, 0) leaves (1.3, 0).
    /// </summary>
    public bool ConsumeRootMotion(ref Vector2 addRootmotion)
    {
        if (!HasCollectedRootmotion())
        {
            return false;
        }

        addRootmotion += _collectedRootMotion;
        _collectedRootMotion = Vector2.zero;

        return true;

    }


    #region Private methods

    /// <summary>
    /// Mirrors the delta on any axis where the skeleton is flipped, so a flipped walk clip moves
    /// the entity in the facing direction.
    /// </summary>
    private void AdjustMovementDeltaToConfiguration(ref Vector2 localDelta, Skeleton skeleton)
    {
        if (skeleton.ScaleX < 0f)
        {
            localDelta.x = -localDelta.x;
        }

        if (skeleton.ScaleY < 0f)
        {
            localDelta.y = -localDelta.y;
        }
    }
    #endregion

    #region Private Variables

    /// <summary>
    /// Filled by OnClipApplied during animation and emptied by ConsumeRootMotion.
    /// </summary>
    protected Vector2 _collectedRootMotion = Vector2.zero;

    protected int _rootMotionBoneIndex;
    protected Bone _rootMotionBone;
    protected int _rootMotionTransformConstraintIndex;
    protected TransformConstraint _rootMotionTransformConstraint;

    [Header("Root motion settings")]
    [SpineBone]
    [SerializeField]
    protected string _rootMotionBoneName = "root";

    private const int DefaultMecanimLayerFlags = -1;
    /// <summary>
    /// A bitmask where layer L contributes root motion if bit L is set. For example, 5 (binary 101)
    /// enables layers 0 and 2, and -1 enables all.
    /// </summary>
    [MecanimLayer] public int RootMotionLayers = -1; /* Can be set to multiple layers with bitwise operators */

    /// <summary>
    /// Bones without a parent. These are the ones CompensateForRootMotion offsets each frame.
    /// </summary>
    protected List<Bone> _topLevelBones = new List<Bone>();
    protected Vector2 _cachedPosition = Vector2.zero;

    #endregion

    #region Initialization

    /// <summary>
    /// Resolves the root bone and its constraint and caches top-level bones. The remove-then-add
    /// keeps a repeated call from registering OnClipApplied twice.
    /// </summary>
    protected void InitializeRootMotion()
    {
        if (SkeletonMecanim)
        {
            SetBone(_rootMotionBoneName, out _rootMotionBone, out _rootMotionBoneIndex);
            SetConstraint(_rootMotionBone, out _rootMotionTransformConstraint, out _rootMotionTransformConstraintIndex);
            GatherTopLevelBones();

            SkeletonMecanim.Translator.OnClipApplied -= OnClipApplied;
            SkeletonMecanim.Translator.OnClipApplied += OnClipApplied;
        }
    }

    /// <summary> Caches all top level transforms, these need to be compensated when rootmotion is extracted. </summary>
    private void GatherTopLevelBones()
    {
        _topLevelBones.Clear();

        foreach (var bone in SkeletonMecanim.Skeleton.Bones)
        {
            if (bone.Parent == null)
            {
                _topLevelBones.Add(bone);
            }
        }
    }
    #endregion

    #region Calculating rootmotion

    /// <summary> Calculates the rootmotion for each frame the animation is played. </summary>
    protected void OnClipApplied(Spine.Animation clip, int layerIndex, float weight, float time,
        float lastTime, bool playsBackward)
    {
        //if this layer is not happening for character movment, return.
        if ((RootMotionLayers & (1 << layerIndex)) == 0 || weight == 0)
        {
            // Skips layers outside the mask and zero-weight layers. For example, layer 3 against
            // mask 5 gives 5 & 8 = 0, so nothing is collected.
            return;
        }

        // The root bone's translate timeline gives the main delta, scaled by layer weight. When
        // playing backward, the times are swapped and the result subtracted.
        TranslateTimeline translateTimeline = clip.FindTranslateTimelineForBone(_rootMotionBoneIndex);
        Vector2 localPositionDelta = Vector2.zero;

        if (translateTimeline != null)
        {
            if (!playsBackward)
            {
                localPositionDelta += weight * GetTimelineMovementDelta(lastTime, time, translateTimeline, clip);
            }
            else
            {
                localPositionDelta -= weight * GetTimelineMovementDelta(time, lastTime, translateTimeline, clip);
            }
        }

        // A transform constraint timeline on the root bone's constraint adds its own delta in the
        // same weighted, direction-aware way.
        TransformConstraintTimeline transformConstraintTimeline =
            clip.FindTransformConstraintTimeline(_rootMotionTransformConstraintIndex);

        if (transformConstraintTimeline != null)
        {
            if (transformConstraintTimeline != null)
            {
                if (!playsBackward)
                {
                    localPositionDelta +=
                        weight * GetTransformConstraintTimelineMovementDelta(lastTime, time, transformConstraintTimeline,
                                                                             _rootMotionTransformConstraint, clip);
                }
                else
                {
                    localPositionDelta -=
                        weight * GetTransformConstraintTimelineMovementDelta(time, lastTime, transformConstraintTimeline,
                                                                             _rootMotionTransformConstraint, clip);
                }
            }
        }

        if (localPositionDelta == Vector2.zero)
        {
            return;
        }

        // The delta is mirrored for a flipped skeleton and scaled by the entity's local scale
        // before it is added to the collected total.
        AdjustMovementDeltaToConfiguration(ref localPositionDelta, SkeletonMecanim.Skeleton);
        localPositionDelta.Scale(transform.localScale);

        _collectedRootMotion += localPositionDelta;
    }

    /// <summary> Gets the movementdelta using a translatetimeline. </summary>
    protected Vector2 GetTimelineMovementDelta(float startTime, float endTime, TranslateTimeline timeline, Spine.Animation animation)
    {
        // When start is later than end, the clip has looped. The delta is then start to clip end
        // plus clip start to end. For example, with duration 1, start 0.9 and end 0.1, it is E(1)
        // - E(0.9) + E(0.1) - E(0). Equal times give zero.
        Vector2 delta;

        if (startTime > endTime) //setting time to looped start
        {
            delta =
                timeline.Evaluate(animation.Duration) - timeline.Evaluate(startTime) +
                (timeline.Evaluate(endTime) - timeline.Evaluate(0));
        }
        else if (startTime != endTime)
        {
            delta = timeline.Evaluate(endTime) - timeline.Evaluate(startTime);
        }
        else
        {
            delta = Vector2.zero;
        }

        return delta;
    }

    /// <summary> Gets the movementdelta using a TransformConstraintTimeline. </summary>
    protected Vector2 GetTransformConstraintTimelineMovementDelta(float startTime, float endTime,
        TransformConstraintTimeline timeline, TransformConstraint transformConstraint, Spine.Animation animation)
    {
        // Uses the same loop-wrap rule as GetTimelineMovementDelta, evaluated against the
        // root-motion transform constraint.
        Vector2 delta;

        if (startTime > endTime) //setting time to looped start
        {
            delta =
                timeline.Evaluate(animation.Duration, transformConstraint) - timeline.Evaluate(startTime, transformConstraint) +
                (timeline.Evaluate(endTime, transformConstraint) - timeline.Evaluate(0, transformConstraint));
        }
        else if (startTime != endTime)
        {
            delta = timeline.Evaluate(endTime, transformConstraint) - timeline.Evaluate(startTime, transformConstraint);
        }
        else
        {
            delta = Vector2.zero;
        }

        return delta;
    }
    #endregion
    #endregion
    /// <summary>
    /// Returns the component to its pre-start state for pooling. OnDestroy runs first, while the
    /// skeleton and event handler are still referenced, so their subscriptions can be removed.
    /// </summary>
    public override void ResetForReuse()
    {
        base.ResetForReuse();

        //destroy before all references are dereferenced
        OnDestroy();

        OnAnimationFire = null;
        OnAnimationReload = null;
        OnAnimationFootstep = null;
        OnAnimationCompleted = null;
        OnAnimationMeleeStarted = null;
        OnAnimationMeleeEnded = null;
        OnAnimationParticleStart = null;
        OnAnimationParticleStop = null;
        _skeletonMecanim = null;
        Animator = null;
        Renderer = null;
        ColorController = null;
        ScaleController = null;
        SkeletonRagdoll = null;
        SharedAnimationPool = null;
        AnimationEventHandler = null;
        Stumbling = false;
        // New arrays have null entries, and PreStartClient's null checks create fresh nozzle lists
        // on the next start.
        _aimTargetBones = new Bone[6];
        _frontHandBone = null;
        _frontHandBoneIndex = 0;
        _backHandBone = null;
        _backHandBoneIndex = 0;
        _leftFootBone = null;
        _leftFootBoneIndex = 0;
        _leftFootPointAttachment = null;
        _rightFootBone = null;
        _rightFootBoneIndex = 0;
        _rightFootPointAttachment = null;
        _skinIsDirty = false;
        cachedHorizontalSpeed = 0f;
        currentHorizontalSpeedSmoothingVelocity = 0f;
        _animatorOverrideController = null;
        _clipOverrides = null;
        _nozzles = new List<PointAttachment>[6];
        _nozzleBones = new List<Bone>[6];
        _nozzleFollowers = new List<NozzleFollower>[6];
        _cachedPosition = Vector2.zero;
        _skinSlots = new SkinSlotDictionary();
        _generatedSkin = null;
        // Resets every slot to a default collection with FlipSpriteWhenAiming set, matching the
        // field initialiser below.
        _activeWeaponAnimations = new WeaponAnimationClipCollection[]
        {
            new WeaponAnimationClipCollection()
            {
                FlipSpriteWhenAiming = true
            },
            new WeaponAnimationClipCollection()
            {
                FlipSpriteWhenAiming = true
            },
            new WeaponAnimationClipCollection()
            {
                FlipSpriteWhenAiming = true
            },
            new WeaponAnimationClipCollection()
            {
                FlipSpriteWhenAiming = true
            },
            new WeaponAnimationClipCollection()
            {
                FlipSpriteWhenAiming = true
            },
            new WeaponAnimationClipCollection()
            {
                FlipSpriteWhenAiming = true
            },
        };

        _debugCollectedMotion = Vector2.zero;
        IsBurned = false;
    }

    #region Dynamic aim locks
    /// <summary>
    /// Per-slot frozen aim positions in skeleton-local space, with flags for which slots are
    /// frozen. Set by FreezeAimTarget and read in SetAimTargetPositions.
    /// </summary>
    protected Vector2[] _frozenAimtargetPositions = new Vector2[6];
    protected bool[] _aimTargetIsFrozen = new bool[6];
    #endregion
    #region non sheloton anim necessities
    protected Vector2 _debugCollectedMotion = Vector2.zero;
    #endregion
    #region non skele var

    /// <summary>
    /// The default collections have FlipSpriteWhenAiming set, so SetCharacterFacing flips
    /// characters before any weapon is assigned. SetWeaponAnimations replaces entries per slot.
    /// </summary>
    protected WeaponAnimationClipCollection[] _activeWeaponAnimations = {
                                                                         new WeaponAnimationClipCollection()
                                                                         {
                                                                             FlipSpriteWhenAiming = true
                                                                         },
                                                                         new WeaponAnimationClipCollection()
                                                                         {
                                                                             FlipSpriteWhenAiming = true
                                                                         },
                                                                         new WeaponAnimationClipCollection()
                                                                         {
                                                                             FlipSpriteWhenAiming = true
                                                                         },
                                                                         new WeaponAnimationClipCollection()
                                                                         {
                                                                             FlipSpriteWhenAiming = true
                                                                         },
                                                                         new WeaponAnimationClipCollection()
                                                                         {
                                                                             FlipSpriteWhenAiming = true
                                                                         },
                                                                         new WeaponAnimationClipCollection()
                                                                         {
                                                                             FlipSpriteWhenAiming = true
                                                                         },
                                                                     };
    /// <summary>
    /// Followers per slot, kept in step with _nozzles and _nozzleBones. PreStartClient fills in any
    /// missing lists.
    /// </summary>
    protected List<NozzleFollower>[] _nozzleFollowers = new List<NozzleFollower>[6];
    #endregion

    #region player skin code
    /// <summary>
    /// Maps each skin slot (body, additional, hat, weapon 0 to 5) to a skin name. SetSkin edits it
    /// and RebuildSkin merges its values.
    /// </summary>
    protected SkinSlotDictionary _skinSlots = new SkinSlotDictionary();
    #endregion
}
