using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Photon.Pun;
using UnityEngine;
using FMODUnity;
using HutongGames.PlayMaker;
using I2.Loc;

/// <summary>
/// The CoreEntity class is the absolute base for objects that can participate in combat.
/// It is assumed that once an entity is added to the level it will also be set up to support pooling
/// </summary>
[DisallowMultipleComponent]
public class CoreEntity : EntitySubComponent
{
    #region Data

    public delegate void OnDealtDamageEvent(CoreEntity context, CoreEntity source, EDamageType damageType, int weaponHash,
        float amount);

    public delegate void OnKillEvent(CoreEntity context, CoreEntity killedEntity, int weaponHash);

    public delegate void OnEnteredEntityTriggerEvent(CoreEntity enteredEntity, EntityTag triggerTag);

    public delegate void OnEntitySpawnedEvent(CoreEntity coreEntity);

    public delegate void OnOwnerAssigned(ZENMERENPlayer owner);

    public delegate void OnEntityDestroyEvent(CoreEntity coreEntity);

    public OnDealtDamageEvent OnDealtDamage;

    public OnKillEvent OnKill;

    public OnEnteredEntityTriggerEvent OnEnteredEntityTrigger;

    public static OnEntitySpawnedEvent OnEntitySpawned;

    public OnOwnerAssigned OwnerAssignedEvent;

    public OnEntityDestroyEvent OnEntityDestroy;

    private bool _networkDestroyPending = false;
    #endregion

    #region Components

    [Header("Entity Settings")] public EntityTeam EntityTeam = EntityTeam.ET_TEAM_0_Environment;

    public EntityTag EntityTag = new EntityTag();

    public bool HasOwner { get; private set; }

    public ZENMERENPlayer Owner { get; private set; }

    public bool IsLocalPlayer => HasOwner && IsLocal;

    #endregion

    #region Name

    [Header("Name")]
    public LocalizedString LocalizedName;

    #endregion

    #region Combat

    [Header("Combat settings")] public float CombatWeight = 1f;

    public bool InCombat = false;

    #endregion

    #region Tracking and camera handling

    [Header("Camera tracking settings")]
    private Vector2 _pivotPosition = new Vector2(0, 1);

    public Vector2 PivotPosition
    {
        get
        {
            // With an aiming component the stored offset is mirrored by the facing multiplier, so
            // a pivot of (0,1) facing left stays above the entity while an x offset flips side.
            if (HasAimingComponent)
            {
                return (Vector2) transform.position + Vector2.Scale(_pivotPosition, AimingComponent.FacingDirectionVectorMultiplier);
            }
            
            return (Vector2) transform.position + _pivotPosition;
        }
        set
        {
            if (HasAimingComponent)
            {
                // Inverse of the getter: the world offset is scaled back by the facing multiplier
                // so reading the property returns the value just set, assuming the multiplier
                // components are 1 or -1.
                _pivotPosition = Vector2.Scale(AimingComponent.FacingDirectionVectorMultiplier, value - (Vector2) transform.position);
            }
            else
            {
                _pivotPosition = value - (Vector2)transform.position;
            }
        }
    }

    /// <summary>
    /// The max offset from the pivot position that's set to count as in bounds of the camera.
    /// This is the position they can move without the camera moving, all values beyond this bounds cause the camera to move.
    /// </summary>
    public Bounds CameraTrackingBounds = new Bounds(new Vector2(0,1), new Vector3(2,4,0));

    public string ObjectPoolIdentifier = "";

    /// <summary>
    /// One slot per player index; indices 0 to 3 are assumed by IsVisible and by the RPC that
    /// writes them.
    /// </summary>
    protected bool[] _isVisible = new bool[4];
    protected float _nextVisibleCheck = -1;

    /// <summary>
    /// After this time interval has passed since the last check for visibility another visibility check is performed even if our position didn't change at all
    /// </summary>
    public float VisibleCheckStaleInterval = 0.1f;

    /// <summary>
    /// Only the first local player's visibility is reported, and the RPC is sent only when it
    /// differs from the cached value, so an unchanged state costs no network traffic.
    /// </summary>
    public void UpdateVisibility(float edgeMargin = 0.0f)
    {
        if (_nextVisibleCheck < Time.time)
        {
            bool isWithinCameraBounds = GameCamera.IsWithinCameraBounds(transform.position, edgeMargin);

            ZENMERENPlayer firstLocalPlayer = GameManager.FirstLocalPlayer;

            // Without a local player or its view there is no id to send, so the check is skipped
            // and retried next frame.
            if (!firstLocalPlayer || !firstLocalPlayer.photonView)
            {
                return;
            }
            
            int viewId = firstLocalPlayer.photonView.ViewID;
            
            if (isWithinCameraBounds != _isVisible[firstLocalPlayer.PlayerIndex])
            {
                RPC("RPCSetNetworkedVisibility", isWithinCameraBounds, viewId);
                // The throttle is only armed after a change is sent; while nothing changes the
                // camera check runs every frame.
                _nextVisibleCheck = Time.time + VisibleCheckStaleInterval;
            }
        }
    }
    
    [PunRPC]
    protected void RPCSetNetworkedVisibility(bool visible, int playerViewId)
    {
        // The player is resolved from its view id on each receiver because player indices are not
        // sent over the network.
        ZENMERENPlayer targetPlayer = GameManager.GetPlayerFromViewId(playerViewId);
        
        if (targetPlayer)
        {
            _isVisible[targetPlayer.PlayerIndex] = visible;
        }
    }
    
    public bool IsVisible
    {
        get
        {
            // A visible flag left by a player that has since left is cleared here, so a departed
            // player never keeps the entity counted as visible.
            for (int i = 0; i < 4; i++)
            {
                if (_isVisible[i])
                {
                    if (GameManager.Players[i])
                    {
                        return true;
                    }

                    _isVisible[i] = false;
                }
            }

            return false;
        }
    }

    public bool IsVisibleLocal
    {
        get
        {
            return GameManager.Initialized && GameManager.FirstLocalPlayer && _isVisible[GameManager.FirstLocalPlayer.PlayerIndex];
        }
    }

    #endregion

    #region Pause

    public override void Pause()
    {
        // Buffered so that clients joining later receive the current pause state; OnDestroy clears
        // the buffer.
        RPCBuffered("RPCPause", true);
    }

    public override void Resume()
    {
        RPCBuffered("RPCPause", false);
    }

    public override bool Paused => _paused;

    #endregion

    #region Hiding

    public bool Hidden { get; protected set; }

    public delegate void OnEntityHideEvent(CoreEntity coreEntity);

    public OnEntityHideEvent OnEntityHide;
    public OnEntityHideEvent OnEntityReveal;
    
    public override void SetHidden(bool newHidden, float time = 0, float delay = 0)
    {
        // Buffered so late joiners get the hidden state, though without replaying the fade timing.
        RPCBuffered("RPCSetHidden", newHidden, time, delay);
    }

    [PunRPC]
    void RPCSetHidden(bool newHidden, float time, float delay)
    {
        // Repeating the current state does nothing unless a fade is running, so it neither restarts
        // a settled state nor fires the hide or reveal events twice.
        if (Hidden != newHidden || FadeToHiddenRoutine != null)
        {
            //If we are currently fading abort the current fade
            if (FadeToHiddenRoutine != null)
            {
                StopCoroutine(FadeToHiddenRoutine);
                FadeToHiddenRoutine = null;
            }
            
            //If we've got a time value we gradually fade. Otherwise we just cut instantly
            if (time > 0 && isActiveAndEnabled)
            {
                FadeToHiddenRoutine = StartCoroutine(FadeToHiddenState(newHidden, time, delay));
            }
            else
            {
                // An instant reveal forces full alpha, because an aborted fade may have left it
                // partly transparent.
                if (!newHidden && AnimationComponent.ColorController)
                {
                    AnimationComponent.ColorController.BlendToAlpha(1, 0);
                }
                
                SetHidden_Internal(newHidden);
            }
        }
    }

    void SetHidden_Internal(bool newHidden)
    {
        Hidden = newHidden;

        if (Hidden)
        {
            OnEntityHide?.Invoke(this);
        }
        else
        {
            OnEntityReveal?.Invoke(this);
        }
    }
    
    private Coroutine FadeToHiddenRoutine = null;
    IEnumerator FadeToHiddenState(bool newHidden, float time, float delay = 0)
    {
        //The component may get deactivated during the fade state in which case we want and can to just skip the animation and snap it back to full alpha.
        //We can therefore here assume that the ColorController exists, gets activated for a while and stays active for atleast 'time' seconds.
        //The animation start and end values are based on the new state.
        if (AnimationComponent.ColorController)
        {
            // The delay applies only when a color controller exists; without one the state changes
            // immediately after the coroutine starts.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            
            //When becoming visible we wanna already update the hidden reference at the start of the fade to make sure everything works okay
            if (!newHidden)
            {
                SetHidden_Internal(newHidden);
            }

            AnimationComponent.ColorController.BlendToAlpha(newHidden ? 0 : 1, time);
            
            yield return new WaitForSeconds(time);
        }

        // Cleared before the hide event fires, so a handler that calls SetHidden again sees no
        // running fade to stop.
        FadeToHiddenRoutine = null;

        //When becoming hidden we wait for the delay to be complete before updating the hidden field, this makes sure that by the time it's hidden it's really 0 opacity
        if (newHidden)
        {
            SetHidden_Internal(newHidden);
        }
    }

    #endregion

    #region Object pooling prep & cleanup

    /// <summary>
    /// An additional object that will be instantiated and become a child object of this one when the object is reset for reuse
    /// </summary>
    [Header("Object pooling settings")]
    public GameObject ChildToAddOnReset;

    public bool DelayInstantiation; //If this is true our awake based initialization will happen way later after the actual instantiate call, making our initialization effectively manual

    /// <summary>
    /// An array of all attached PlayMakerFSMs, we'll cache this to make it more efficient if the corresponding object gets activated again
    /// </summary>
    private PlayMakerFSM[] _attachedFSMs;

    /// <summary>
    /// In order to properly reset the FSMs we have to keep track of their default variables as well
    /// </summary>
    private FsmVariables[] _defaultFSMVariables;

    /// <summary>
    /// This will cache all components that implement IImplementResetting, corresponding functions will get called when
    /// the object resets
    /// </summary>
    private IImplementResetting[] _attachedResetComponents;
    
    /// <summary>
    /// Goes over all PlayMakerFSMs and caches them and their variables. For every object that should have a pool this method should be called once at the beginning
    /// </summary>
    public void PrepareForPoolUsage(bool laterAddition = false)
    {
        //Cache all FSM and their variables
        _attachedFSMs = GetComponents<PlayMakerFSM>();
        // This also finds this component itself, because CoreEntity is reset by the pool; the
        // reset loop skips it to avoid recursion.
        _attachedResetComponents = GetComponents<IImplementResetting>();
            
        //Caching all FSM variables as separate empty objects makes sure these objects don't contain references to our actual default FSM variable values
        _defaultFSMVariables = new FsmVariables[_attachedFSMs.Length];
        for (int i = 0; i < _attachedFSMs.Length; i++)
        {
            PlayMakerFSM archivedFSM = _attachedFSMs[i];
            if (archivedFSM != null && archivedFSM.Fsm != null)
            {
                // Copies are taken so that later runtime changes to the live variables do not
                // alter the stored defaults.
                _defaultFSMVariables[i] = new FsmVariables(archivedFSM.Fsm.Variables);
            }
        }

        //Initialize all components and make sure they are ready
        WeaponManagerComponent weaponManager = GetComponent<WeaponManagerComponent>();

        // Default weapons are created only on the first preparation; a later addition would equip
        // them a second time.
        if (weaponManager && !laterAddition)
        {
            weaponManager.InstantiateAndEquipDefaultWeapons();
        }
    }

    /// <summary>
    /// This is called when the corresponding object is queued up as a pooled object and also upon retrieving a pooled object from the queue
    /// </summary>
    public override void ResetForReuse()
    {
        //Clear any dynamic changes
        OnDestroy();

        _networkDestroyPending = false;
        OnDealtDamage = null;
        OnKill = null;
        OnEnteredEntityTrigger = null;
        OwnerAssignedEvent = null;
        OnEntityDestroy = null;
        
        if (_attachedResetComponents != null && _attachedResetComponents.Length > 0)
        {
            foreach (IImplementResetting resetComponent in _attachedResetComponents)
            {
                // Skipping itself prevents endless recursion, since this component is one of the
                // cached reset components.
                if (resetComponent != null && resetComponent != this)
                {
                    resetComponent.ResetForReuse();
                }
            }
        }

        //Add the child object
        if (ChildToAddOnReset)
        {
            // A new instance is added on every reset, so the prefab is expected to be removed
            // again by some other reset step or the children will pile up.
            Transform addedChild = Instantiate(ChildToAddOnReset, transform).transform;
            addedChild.localPosition = Vector3.zero;
            addedChild.localRotation = Quaternion.identity;
            addedChild.localScale = Vector3.one;
        }
        
        //Reset FSMs
        if (_attachedFSMs != null)
        {
            for (int i = 0; i < _attachedFSMs.Length; i++)
            {
                PlayMakerFSM archivedFSM = _attachedFSMs[i];
                if (archivedFSM != null && archivedFSM.Fsm != null)
                {
                    //Set the state back to a state that marks inactivity and restores variables back to their default. Marks the state with this object offering setting things up as soon as it gets activated
                    archivedFSM.SetState("EmptyStartBuffer");

                    // Guards against a component list that has grown since the defaults were
                    // cached.
                    if (i < _defaultFSMVariables.Length)
                    {
                        archivedFSM.Fsm.Variables.ApplyVariableValues(_defaultFSMVariables[i]); 
                    }
                }
            }
        }
    }

    #endregion
    
    

    #region Activation processes

    public bool WasEverAcquired { get; set; } = false; //Whether the object was ever aquired by the players. Marks the first enabled state to be the first enable or a delayed enable
    public bool ForceAwakeStart { get; set; } = false; //This marks an instance where the prefab was instantiated but only get initialized when the object was activated
    protected void OnEnable() //We may sometimes want to spawn this object disabled which automatically makes some things more efficient
    {
        if (_attachedResetComponents != null && _attachedResetComponents.Length > 0)
        {
            // The forced awake and start only run when both flags are set, and every Awake
            // finishes before any Start, matching Unity's own order.
            if (DelayInstantiation && WasEverAcquired) //We were instantiated delayed and are being enabled for the first time, awake and start
            {
                ForceAwakeStart = true;
                foreach (IImplementResetting resetComponent in _attachedResetComponents)
                {
                    resetComponent.ForceAwake();
                }

                foreach (IImplementResetting resetComponent in _attachedResetComponents)
                {
                    resetComponent.ForceStart();
                }
            }

            // Only marks the delayed start while the forced calls run; PreStartClient reads it to
            // strip the name prefix.
            ForceAwakeStart = false;
        }
    }

    #endregion

    #region Destruction handling

    public override void NetworkedDestroy()
    {
        if (!IsLocal)
        {
            Debug.LogWarning("Attempted to call networked destroy on a non-local version of " + name);
            return;
        }
        
        LogVerbose("Attempting networked destroy");
        
        // Stops a second destroy while the first one is in flight, which would otherwise fire
        // OnEntityDestroy twice.
        if (_networkDestroyPending)
        {
            return;
        }

        if (gameObject)
        {
            _networkDestroyPending = true;

            // Destroy listeners are skipped while quitting or loading a level, so death effects do
            // not spawn during a teardown.
            if (!_quitting && !GGWPUNLevelLoadManager.LoadingLevel)
            {
                OnEntityDestroy?.Invoke(this);
            }

            //We need to make sure our network destroy call goes through
            if (photonView.isRuntimeInstantiated)
            {
                PhotonNetwork.Destroy(gameObject);
            }
            else
            {
                RPCBuffered("RPCLocalDestroy");
            }
        }
    }

    [PunRPC]
    private void RPCLocalDestroy()
    {
        // Set on receivers too, so a later NetworkedDestroy on this copy returns early.
        _networkDestroyPending = true;
        Destroy(gameObject);
    }

    #endregion

    #region Teams

    public static Dictionary<EntityTeam, HashSet<CoreEntity>> All { get; protected set; }

    public static Dictionary<string, HashSet<CoreEntity>> AllTagBased { get; protected set; }

    static CoreEntity()
    {
        All = new Dictionary<EntityTeam, HashSet<CoreEntity>>();
        foreach (EntityTeam team in Enum.GetValues(typeof(EntityTeam)))
        {
            All[team] = new HashSet<CoreEntity>();
        }
        AllTagBased = new Dictionary<string, HashSet<CoreEntity>>();
    }
    
    protected void RegisterWithTeam()
    {
        if (!All.ContainsKey(EntityTeam) || All[EntityTeam] == null)
        {
            All[EntityTeam] = new HashSet<CoreEntity>();
        }

        if (!All[EntityTeam].Add(this))
        {
            LogWarningVerbose("We tried to register " + name + " more than once");
        }
        else
        {
            // The team name is also added as a tag only on a successful first registration, so
            // re-registration adds no duplicate tag.
            AddTag(EntityTeam.ToString());
        }
    }

    public void ChangeTeam(EntityTeam newTeam)
    {
        // Unregistering has to happen under the old team value before it is overwritten, or the
        // entity stays in the old set.
        UnregisterWithTeam();
        EntityTeam = newTeam;
        RegisterWithTeam();
    }

    protected void UnregisterWithTeam()
    {
        if (!All.ContainsKey(EntityTeam) || All[EntityTeam] == null)
        {
            LogWarningVerbose("We tried to unregister an entity but the list it should have been added to didn't exist any more");
        }
        else
        {
            if (!All[EntityTeam].Remove(this))
            {
                LogWarningVerbose("We tried to remove ourselves from the registered entities but somehow we did not have an entry in the corresponding list");
            }
        }
    }

    protected void InitialRegisterWithTags()
    {
        foreach (string entityTag in EntityTag.Tags)
        {
            RegisterWithTag(entityTag);
        }
    }
    
    /// <summary>
    /// This adds the tag to EntityTag as well as to the lookup, so a tag can be registered at
    /// runtime without being set up in the inspector.
    /// </summary>
    public void RegisterWithTag(string tag)
    {
        if (!AllTagBased.ContainsKey(tag) || AllTagBased[tag] == null)
        {
            AllTagBased[tag] = new HashSet<CoreEntity>();
        }

        if (!AllTagBased[tag].Add(this))
        {
            LogWarningVerbose("We tried to register " + name + " more than once");
        }

        EntityTag.AddTag(tag);
    }

    protected void UnregisterAllTags()
    {
        foreach (string entityTag in EntityTag.Tags)
        {
            UnregisterWithTag(entityTag);
        }
    }
    
    public void UnregisterWithTag(string tag)
    {
        if (!AllTagBased.ContainsKey(tag) || AllTagBased[tag] == null)
        {
            LogWarningVerbose("We tried to unregister an entity but the list it should have been added to didn't exist any more");
        }
        else
        {
            if (!AllTagBased[tag].Remove(this))
            {
                LogWarningVerbose("We tried to remove " + name + " from the registered entities but somehow we did not have an entry in the corresponding list");
            }
        }
    }

    #endregion

    public delegate void OnEntityUpdateEvent(CoreEntity coreEntity);

    public OnEntityUpdateEvent
        OnPreStartMasterClient,
        OnPreStartAuthority,
        OnPreStartClient,
        OnStartMasterClient,
        OnStartAuthority,
        OnStartClient,
        OnUpdateAuthority,
        OnUpdateMasterClient,
        OnUpdateClient,
        OnFixedUpdateAuthority,
        OnFixedUpdateMasterClient,
        OnFixedUpdateClient,
        OnLateUpdateAuthority,
        OnLateUpdateMasterClient,
        OnLateUpdateClient;
    
    #region Life cycle events
    protected override void PreStartMasterClient()
    {
        base.PreStartMasterClient();
        
        OnPreStartMasterClient?.Invoke(this);
    }

    protected override void PreStartAuthority()
    {
        base.PreStartAuthority();
        
        OnPreStartAuthority?.Invoke(this);
    }

    protected override void PreStartClient()
    {
        base.PreStartClient();

        if (photonView.InstantiationData != null)
        {
            // Layout of the instantiation data used here: index 0 is the team, 1 the owner, 3 the
            // spawn point index; a negative index means no spawn point.
            CoreEntity.EntityTeam = (EntityTeam) ((object[])photonView.InstantiationData)[0];

            //We can be late initialized, so only change this if this component doesn't know such an owner yet. This info has already been broadcast via sendmessage.
            if (!HasOwner)
            {
                Owner = (ZENMERENPlayer) ((object[])photonView.InstantiationData)[1];
                HasOwner = Owner != null;
            }
            
            //Init with spawn point on first instantiation
            if (!DelayInstantiation)
            {
                int spawnPointIndex = (int) ((object[]) photonView.InstantiationData)[3];
                if (spawnPointIndex >= 0 && SpawnPointComponent.SpawnPoints.ContainsKey(spawnPointIndex))
                {
                    SpawnPointComponent.SpawnPoints[spawnPointIndex]?.InitializeSpawn(this);
                }
            }
        }

        if (HasOwner)
        {
            Owner.OnChangeName += OnOwnerNameChanged;
            OnOwnerNameChanged(Owner.name);
        }
        else
        {
            string nameToSet = photonView.ViewID + " - ";
            // A delayed instance drops its first six characters of the name before the view id is
            // prefixed.
            nameToSet += ForceAwakeStart ? name.Substring(6) : name;
            name = nameToSet;
        }

        // Registration happens before OnPreStartClient so listeners can already find this entity
        // by team and tag.
        RegisterWithTeam();
        InitialRegisterWithTags();
        
        OnPreStartClient?.Invoke(this);
    }

    private void OnOwnerNameChanged(string newName)
    {
        string nameToSet = photonView.ViewID + " - [Character]";
        nameToSet += newName;
        name = nameToSet;
    }

    #region Start
    protected override void StartMasterClient()
    {
        base.StartMasterClient();
        
        OnStartMasterClient?.Invoke(this);
    }

    protected override void StartAuthority()
    {
        base.StartAuthority();
        
        OnStartAuthority?.Invoke(this);
    }

    protected override void StartClient()
    {
        base.StartClient();
        
        OnStartClient?.Invoke(this);

        // Static event: it fires for every entity spawned, to all listeners regardless of which
        // entity they belong to.
        OnEntitySpawned?.Invoke(this);
    }
    #endregion

    #region Update
    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();
        
        OnUpdateAuthority?.Invoke(this);
    }

    protected override void UpdateMasterClient()
    {
        base.UpdateMasterClient();
        
        OnUpdateMasterClient?.Invoke(this);
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();

        UpdateVisibility();
        
        OnUpdateClient?.Invoke(this);
    }
    #endregion

    #region FixedUpdate
    protected override void FixedUpdateAuthority()
    {
        base.FixedUpdateAuthority();
        
        OnFixedUpdateAuthority?.Invoke(this);
    }

    protected override void FixedUpdateMasterClient()
    {
        base.FixedUpdateMasterClient();
        
        OnFixedUpdateMasterClient?.Invoke(this);
    }

    protected override void FixedUpdateClient()
    {
        base.FixedUpdateClient();
        
        OnFixedUpdateClient?.Invoke(this);
    }
    #endregion

    #region LateUpdate
    protected override void LateUpdateAuthority()
    {
        base.LateUpdateAuthority();
        
        OnLateUpdateAuthority?.Invoke(this);
    }

    protected override void LateUpdateMasterClient()
    {
        base.LateUpdateMasterClient();
        
        OnLateUpdateMasterClient?.Invoke(this);
    }

    protected override void LateUpdateClient()
    {
        base.LateUpdateClient();
        
        OnLateUpdateClient?.Invoke(this);
    }
    #endregion

    #region Class destruction
    
    private void OnDestroy()
    {
        UnregisterWithTeam();
        UnregisterAllTags();
        // Clears the buffered RPCs so that later joiners do not replay pause, hide or destroy on
        // an object that no longer exists.
        ClearBufferedRPC("RPCLocalDestroy");
        ClearBufferedRPC("RPCPause");
        ClearBufferedRPC("RPCSetHidden");

        if (HasOwner)
        {
            Owner.OnChangeName -= OnOwnerNameChanged;
            LevelManager.UnregisterPlayerCharacter(this);
        }
    }

    /// <summary>
    /// Set on quit so NetworkedDestroy can skip destroy events during shutdown.
    /// </summary>
    private bool _quitting = false;
    
    void OnApplicationQuit()
    {
        _quitting = true;
    }

    #endregion
    #endregion

    #region Util
    public void BroadcastOnDealtDamage(CoreEntity hitEntity, EDamageType damageType, int weaponHash, float amount)
    {
        OnDealtDamage?.Invoke(this, hitEntity, damageType, weaponHash, amount);
    }

    public void BroadcastOnKill(CoreEntity killedEntity, int killingWeaponHash)
    {
        OnKill?.Invoke(this, killedEntity, killingWeaponHash);
    }

    #endregion
}
