/*
 * Base for components that sit beside a CoreEntity. Awake looks up sibling components once and
 * caches each one with a matching Has flag, so subclasses can test for presence without null
 * checks. The weapon, player-weapon and aiming accessors redirect to the controlled turret's
 * components while the weapon manager reports a current turret. Pause, hidden state, team, owner
 * and tags are forwarded to the CoreEntity. Networked tag changes go through RPCs whose handlers
 * call the local versions. Static helpers build positional init-data arrays.
 */
using Photon.Pun;
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(CoreEntity))]
public class EntitySubComponent : ZENMERENNetworkBehaviour, IImplementResetting {
    /// <summary>
    /// Set only in Awake and null before that, which is why several getters below test it.
    /// </summary>
    public CoreEntity CoreEntity { get; private set; }

    public bool HasHealthComponent { get; private set; }
    public HealthComponent HealthComponent { get; private set; }

    public bool HasAirComponent { get; private set; }
    public AirComponent AirComponent { get; private set; }

    public bool HasAnimationComponent { get; private set; }
    public AnimationComponent AnimationComponent { get; private set; }

    public bool HasPhysicsComponent { get; private set; }
    public PhysicsComponent PhysicsComponent { get; private set; }

    public bool HasMovementController { get; private set; }
    public MovementController MovementController { get; private set; }

    public bool HasWeaponManagerComponent { get; private set; }

    protected WeaponManagerComponent _weaponManagerComponent;

    /// <summary>
    /// While the character's weapon manager has a CurrentTurret, this returns the turret's manager,
    /// so callers act on the turret being controlled. CharacterWeaponManagerComponent always
    /// returns the character's own manager.
    /// </summary>
    public WeaponManagerComponent WeaponManagerComponent {
        get {
            if (HasWeaponManagerComponent && _weaponManagerComponent.CurrentTurret) {
                return _weaponManagerComponent.CurrentTurret.WeaponManagerComponent;
            }

            return _weaponManagerComponent;
        }
        private set {
            _weaponManagerComponent = value;
        }
    }

    public WeaponManagerComponent CharacterWeaponManagerComponent {
        get { return _weaponManagerComponent; }
    }

    public bool HasPlayerWeaponManagerComponent { get; private set; }

    protected PlayerWeaponManagerComponent _playerWeaponManagerComponent;

    public PlayerWeaponManagerComponent PlayerWeaponManagerComponent {
        get {
            // Dereferencing _weaponManagerComponent is fine here: the flag can only be true when
            // that manager exists, because the player manager is the same object cast to the
            // subtype.
            if (HasPlayerWeaponManagerComponent && _weaponManagerComponent.CurrentTurret) {
                return _weaponManagerComponent.CurrentTurret.PlayerWeaponManagerComponent;
            }

            return _playerWeaponManagerComponent;
        }
        private set {
            _playerWeaponManagerComponent = value;
        }
    }

    public Vector2 PivotPosition {
        get {
            return CoreEntity.PivotPosition;
        }
    }


    public bool HasAimingComponent { get; private set; }

    protected AimingComponent _aimingComponent;
    public AimingComponent AimingComponent {
        get {
            // The redirect depends on the weapon manager's turret, not on HasAimingComponent. So
            // while controlling a turret, this can return the turret's aiming component even if
            // this entity has none.
            if (HasWeaponManagerComponent && _weaponManagerComponent.CurrentTurret) {
                return _weaponManagerComponent.CurrentTurret.AimingComponent;
            }

            return _aimingComponent;
        }
        private set {
            _aimingComponent = value;
        }
    }

    public bool IsTurret { get; private set; }
    public TurretWeaponComponent TurretWeaponComponent { get; private set; }

    public bool HasWaaaghComponent { get; private set; }
    public WAAAGHComponent WaaaghComponent { get; private set; }

    public bool HasAudioEventEmitter { get; private set; }
    public StudioEventEmitter Audio { get; private set; }

    public bool HasVoiceComponent { get; private set; }
    public VoiceComponent VoiceComponent { get; private set; }

    public bool HasGridTransform { get; private set; }
    public GridTransformComponent GridTransform { get; private set; }

    public bool HasPathfinder { get; private set; }
    public PathfinderComponent PathfinderComponent { get; private set; }

    public bool HasClassComponent { get; private set; }
    public ClassComponent ClassComponent { get; private set; }

    public bool HasDamageEffectHandler { get; private set; }
    public DamageTypeEffectHandler DamageEffectHandlerComponent { get; private set; }

    /// <summary>
    /// Returns false instead of throwing before Awake has cached a CoreEntity, or once that object
    /// is destroyed.
    /// </summary>
    public bool HasOwner {
        get {
            if (!CoreEntity) {
                return false;
            }
            return CoreEntity.HasOwner;
        }
    }
    public ZENMERENPlayer Owner {
        get {
            return CoreEntity?.Owner;
        }
    }

    public override bool Paused {
        get {
            if (!CoreEntity) {
                return false;
            }

            return CoreEntity.Paused;
        }
    }

    public override void Pause() {
        CoreEntity?.Pause();
    }

    public override void Resume() {
        CoreEntity?.Resume();
    }

    /// <summary>
    /// Has no CoreEntity guard, so Awake must have run before this is read.
    /// </summary>
    public bool Hidden {
        get {
            return CoreEntity.Hidden;
        }
    }

    public virtual void SetHidden(bool newHidden, float time = 0, float delay = 0) {
        CoreEntity?.SetHidden(newHidden);
    }

    public EntityTeam EntityTeam {
        get {
            if (!CoreEntity) {
                // Without a CoreEntity the component counts as environment team.
                return EntityTeam.ET_TEAM_0_Environment;
            }
            return CoreEntity.EntityTeam;
        }
    }

    /// <summary>
    /// These let callers run this class's Awake or Start chain directly, for example after
    /// DelayAwakeAndStart has held them back.
    /// </summary>
    public virtual void ForceAwake() {
        Awake();
    }

    public virtual void ForceStart() {
        Start();
    }

    protected override void Awake() {
        // The guard makes the lookups run only once. A repeated Awake through ForceAwake keeps the
        // cached references but still calls base.Awake.
        if (!CoreEntity) {
            CoreEntity = GetComponent<CoreEntity>();

            _weaponManagerComponent = GetComponent<WeaponManagerComponent>();
            // Assigning a UnityEngine.Object to a bool uses Unity's implicit conversion, which is
            // true only for an existing, undestroyed component.
            HasWeaponManagerComponent = _weaponManagerComponent;
            // The as cast gives null when the manager is not the player subtype, which leaves
            // HasPlayerWeaponManagerComponent false.
            _playerWeaponManagerComponent = _weaponManagerComponent as PlayerWeaponManagerComponent;
            HasPlayerWeaponManagerComponent = _playerWeaponManagerComponent;
            _aimingComponent = GetComponent<AimingComponent>();
            HasAimingComponent = _aimingComponent;

            MovementController = GetComponent<MovementController>();
            HasMovementController = MovementController;

            PhysicsComponent = GetComponent<PhysicsComponent>();
            HasPhysicsComponent = PhysicsComponent;

            HealthComponent = GetComponent<HealthComponent>();
            HasHealthComponent = HealthComponent;

            AnimationComponent = GetComponent<AnimationComponent>();
            HasAnimationComponent = AnimationComponent;

            WaaaghComponent = GetComponent<WAAAGHComponent>();
            HasWaaaghComponent = WaaaghComponent;

            Audio = GetComponent<StudioEventEmitter>();
            HasAudioEventEmitter = Audio;

            VoiceComponent = GetComponent<VoiceComponent>();
            HasVoiceComponent = VoiceComponent;

            ClassComponent = GetComponent<ClassComponent>();
            HasClassComponent = ClassComponent;

            AirComponent = GetComponent<AirComponent>();
            HasAirComponent = AirComponent;

            GridTransform = GetComponent<GridTransformComponent>();
            HasGridTransform = GridTransform;

            PathfinderComponent = GetComponent<PathfinderComponent>();
            HasPathfinder = PathfinderComponent;

            TurretWeaponComponent = GetComponent<TurretWeaponComponent>();
            IsTurret = TurretWeaponComponent;

            DamageEffectHandlerComponent = GetComponent<DamageTypeEffectHandler>();
            HasDamageEffectHandler = DamageEffectHandlerComponent;
        }

        base.Awake();
    }

    /// <summary>
    /// Returns true while no CoreEntity is cached, or while the entity is marked for delayed
    /// instantiation and ForceAwakeStart is not set.
    /// </summary>
    protected override bool DelayAwakeAndStart() {
        return CoreEntity == null || (CoreEntity.DelayInstantiation && !CoreEntity.ForceAwakeStart);
    }

    /// <summary>
    /// Empty hook. The overrides in this document call it and then clear their own state.
    /// </summary>
    public virtual void ResetForReuse() {
    }

    public virtual void NetworkedDestroy() {
        if (CoreEntity) {
            CoreEntity.NetworkedDestroy();
        }
    }

    protected void LogVerbose(string message) {
    }

    protected void LogVerboseParams(string message, params System.Object[] vars) {
    }

    protected void LogWarningVerbose(string message, bool verbose = true) {
    }

    protected void LogErrorVerbose(string message, bool force = false) {
    }

    /// <summary>
    /// The array's element order is team, owner, levelLoadSpawn, spawnpointId, and readers depend
    /// on these positions. The projectile variant appends the owner entity as a fifth element.
    /// </summary>
    public static object[] CreateInitData(EntityTeam team, ZENMERENPlayer entityOwnerId, bool levelLoadSpawn, int spawnpointId) {
        return new System.Object[] { team, entityOwnerId, levelLoadSpawn, spawnpointId };
    }

    public static object[] CreateInitDataProjectile(EntityTeam team, ZENMERENPlayer entityOwnerId, bool levelLoadSpawn, int spawnpointId, CoreEntity ownerEntity) {
        return new System.Object[] { team, entityOwnerId, levelLoadSpawn, spawnpointId, ownerEntity };
    }

    public virtual bool HasTag(string tag) {
        return CoreEntity.EntityTag.HasTag(tag);
    }

    public virtual bool HasTag(EntityTag tag, bool requireAll) {
        return CoreEntity.EntityTag.HasTag(tag, requireAll);
    }

    public virtual void AddTag(string tag) {
        CoreEntity.RegisterWithTag(tag);
    }
    public virtual void AddTag(EntityTag entityTag) {
        // Goes through the single-tag overload for each tag, so overrides of AddTag(string) also
        // apply.
        foreach (var tag in entityTag.Tags) {
            AddTag(tag);
        }
    }

    public virtual void AddTagNetworked(string tag) {
        // The RPC is sent by method name, and each receiver runs RPCAddTag, which applies the tag
        // locally. The EntityTag overload sends one RPC per tag.
        RPC("RPCAddTag", tag);
    }
    public virtual void AddTagNetworked(EntityTag entityTag) {
        foreach (var tag in entityTag.Tags) {
            AddTagNetworked(tag);
        }
    }

    [PunRPC]
    public void RPCAddTag(string tag) {
        AddTag(tag);
    }

    public virtual void RemoveTag(string tag) {
        CoreEntity.EntityTag.RemoveTag(tag);
    }
    public virtual void RemoveTag(EntityTag entityTag) {
        foreach (var tag in entityTag.Tags) {
            RemoveTag(tag);
        }
    }

    public void RemoveTagNetworked(string tag) {
        // Mirrors AddTagNetworked but is not virtual. Receivers run RPCRemoveTag, which calls
        // RemoveTag.
        RPC("RPCRemoveTag", tag);
    }
    public void RemoveTagNetworked(EntityTag entityTag) {
        foreach (var tag in entityTag.Tags) {
            RemoveTagNetworked(tag);
        }
    }

    [PunRPC]
    public void RPCRemoveTag(string tag) {
        RemoveTag(tag);
    }
}
