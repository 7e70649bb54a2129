/*
 * Holds the setup and runtime state of one weapon carried by a CoreEntity: ammo in and outside the
 * clip, want-to-fire and want-to-reload flags, and firing and reloading state. SetOwner must run
 * first; it makes per-owner copies of the mods and wires any mod that takes over fire requests.
 * EquipWeapon then subscribes to the owner's animation events for a slot and activates the mods,
 * and UnequipWeapon reverses this. Fire requests set WantsToFire, either directly or through an
 * override mod; animation callbacks then drive Fire, which spends a round per shot, and Reload,
 * which moves stock into the clip. Every clip change rechecks the owner's low-ammo and full-ammo
 * tags.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Weapon : ScriptableObject
{
    [Header("Player and UI")]
    public LocalizedString Name = null;
    public LocalizedString Description = null;
    public Sprite WeaponSprite;
    public WeaponAudioCategory AudioCategory = WeaponAudioCategory.None;
    public GameObject UI_Indicator;
    public WeaponCategory Category;
    public WeaponUIDamagetype UIDisplayDamageType;
    public List<WeaponStatDescription> PseudoStats = new List<WeaponStatDescription>();
    /// <summary>
    /// Every change to AmmoInClip is clamped to the range 0 to ClipSize.
    /// </summary>
    [HideInInspectorIf("InfiniteClipSize")] public int ClipSize = 6;
    [Tooltip("A negative value means we reload all ammo, a Value of 0 means this weapon cannot reload and needs to rely on an external source of ammo")] public int AmmoGainPerReload = -1;
    public int DefaultAmmoPickupSize = 1;
    [Tooltip("A negative value means that a weapon starts with a full clip")] public int StartingAmmoInClip = -1;
    [Tooltip("The amount of ammo that can be kept outside of the clip, a negative value means that there is no cap")] public int MaxAmmoOutsideOfClip = -1;
    /// <summary>
    /// The initial 100 is replaced in Awake.
    /// </summary>
    public int AmmoInClip { get; protected set; } = 100;
    /// <summary>
    /// Out-of-clip stock is counted only when the cap is positive. Example: 4 in the clip, 10
    /// outside and a cap of 20 give 14; with a cap of -1 the result is 4.
    /// </summary>
    public int TotalAmmoRemaining
    {
        get
        {
            int total = AmmoInClip;

            if (MaxAmmoOutsideOfClip > 0)
            {
                total += AmmoOutOfClip;
            }
            return total;
        }
    }

    public bool WantsToFire { get; protected set; }
    public bool WantsToReload { get; protected set; }

    public bool IsReloading { get; protected set; }
    public bool IsFiring { get; protected set; }

    public bool Disabled { get; protected set; }
    public int WeaponSlot { get; protected set; }
    /// <summary>
    /// Tracked only when MaxAmmoOutsideOfClip is zero or more.
    /// </summary>
    public int AmmoOutOfClip { get; protected set; }



    public CoreEntity Owner { get; protected set; }

    public delegate void OnWeaponAnimationEvent(int slot);
    public delegate void OnFireEvent(int slot);
    public delegate void OnFireNozzleEvent(Vector2 fireDir, Vector2 pos, int slot, int nozzleIndex);
    public delegate void OnDisableEvent(bool disabled);

    public delegate void OnUIIndicatorEvent(Weapon weapon);

    public delegate void OnChangeAmmoEvent(int ammoChange, int slot);

    [Header("Weapon Modifications")]
    [Tooltip("Add modifiers to the weapons stats when the weapon is loaded")]
    public WeaponModifier PassiveWeaponStats = new WeaponModifier(1,1);

    [Tooltip("This is the applied mod on this weapon, it changes the behaviour of the weapon")]
    public List<WeaponMod> AppliedWeaponMods = new List<WeaponMod>();

    /// <summary>
    /// Filled in SetOwner with copies of the assets in AppliedWeaponMods.
    /// </summary>
    public List<WeaponMod> ActiveModInstances { get; protected set; } = new List<WeaponMod>();

    /// <summary>
    /// Returns the first matching mod in list order, or null when none matches.
    /// </summary>
    public T GetActiveMod<T>() where T : WeaponMod
    {
        foreach (WeaponMod mod in ActiveModInstances)
        {
            if (mod is T)
            {
                return mod as T;
            }
        }

        return default(T);
    }

    [Tooltip("Maximum angle offset for upward aiming from the front facing vector")]
    [HideInInspectorIf("IsFixedAimAngle")][Range(0, 90f)] public float MaxUpAimAngle = 90f;
    [HideInInspectorIf("IsFixedAimAngle")][Tooltip("Maximum angle offset for downward aiming from the front facing vector")][Range(0,90f)] public float MaxDownAimAngle = 90f;

    [Tooltip("Minimum distance maintained from the senseposition. The prevents the aimtargets from flipping into themselves")]
    public float MinAimDistance = 1f;

    [Tooltip("Automatically flip the aim direction when the aim target of this weapon is located behind the weapon user. Only relevant for weapons in the default slot")]
    public bool AutoFlipAimDirection = true;

    [Header("AI Settings")]
    [Tooltip("Determines the default type of salvo used by entities that wield this weapon")]
    public SalvoTypeEnum SalvoType = SalvoTypeEnum.Shotcount;

    [Header("Visuals")]
    public bool ShowAimLine = true;
    public WeaponAnimationClipCollection WeaponAnimations = new WeaponAnimationClipCollection() { FlipSpriteWhenAiming = true };

    [Header("Events")]
    public bool UseAnimationFireEvents = true;
    [HideInInspectorIf("UseAnimationFireEvents")] public float FireEventInterval = 0.5f;
    [Range(0,1)]
    [Tooltip("Below this portion will trigger the LowAmmoTag")]
    public float LowAmmoPortion = 0.2f; //At what portion of ammoportion should we consider the gun having low ammo

    public OnFireEvent OnFire;
    public OnFireNozzleEvent OnFirePerNozzle;
    public OnWeaponAnimationEvent OnStartFiring;
    public OnWeaponAnimationEvent OnStopFiring;
    public OnWeaponAnimationEvent OnStartWantToFire;
    public OnWeaponAnimationEvent OnStopWantToFire;
    public OnWeaponAnimationEvent OnStartWantReload;
    public OnWeaponAnimationEvent OnStopWantReload;
    public OnWeaponAnimationEvent OnStartReloading;
    public OnWeaponAnimationEvent OnStopReloading;
    public OnWeaponAnimationEvent OnLoopReloading;
    public OnWeaponAnimationEvent OnInterupt;
    public OnChangeAmmoEvent OnChangeAmmoInClip;
    public OnChangeAmmoEvent OnChangeAmmoOutsideClip;
    public OnDisableEvent OnWeaponDisabled;

    public OnUIIndicatorEvent OnShowIndicator;
    public OnUIIndicatorEvent OnRemoveIndicator;

    [Header("WAAAGH Mode")]
    public Weapon WAAAGHModeAlternateWeapon;

    [Header("Store information")]
    public bool Unlockable;
    public Weapon RequiredUnlockedWeaponToUnlock;
    public int Value;

    [Header("Firing")]
    public bool StopWantFireAfterFire;
    public bool LockWeaponChangeWhileFiring;

    [Header("Ammo")]
    public bool InfiniteClipSize;
    [Tooltip("Can you interupt a reloading animation early to start firing or not")]
    public bool FiringInteruptsReloading;
    [Tooltip("Setting this to true means that the character will automatically attempt to reload if their ammo is depleted")]
    public bool AutoReload;

    [Header("Tags")]
    [Tooltip("Tag to apply when ammo is lower than LowAmmoPortion")]
    public EntityTag LowAmmoTag;
    [Tooltip("Tag to apply when ammo is full")]
    public EntityTag FullAmmoTag;
    public EntityTag TagsToAddOnEquip;

    [HideInInspector] public int UniqueHash;
    

    [Tooltip("A negative value means that a weapon starts with a full stack")]
    public int StartingAmmoOutsideClip;
    

    /// <summary>
    /// When several mods take over fire requests, the last one in AppliedWeaponMods is kept here
    /// and receives all start and stop requests.
    /// </summary>
    protected WeaponMod _wantToFireModOverride;

    /// <summary>
    /// When several mods override the aim line, the last one in list order is kept.
    /// </summary>
    protected WeaponMod _aimlineOverrideMod;

    [Header("Aim Settings")]
    public bool IsFixedAimAngle;
    [HideInInspectorIfNot("IsFixedAimAngle"), Range(-90f, 90f)] public float FixedAimAngle;
    public bool LockAimWhileFiring;
    public bool FreezeAimPosInWorldspaceWhileFiring;
    [FormerlySerializedAs("RotationSpeed")]
    [Tooltip("Average Angles/second this weapon travels")] public float FiringRotationSpeed;
    [FormerlySerializedAs("RotationSpeed")] public float AimingRotationSpeed;
    public AimSmoothingMethod AimSmoothingMethod;
    [Tooltip("Represents how long a salvo should take to fire if the salvotype is set to Duration")]
    public float SalvoDuration;
    [Tooltip("Represents how many shots a salvo should take to fire if the salvotype is set to Shotcount")]
    public int SalvoShotcount;
    public bool AllowAutoAim;
    [Tooltip("Needed for guns that change nozzle rotation while firing")]
    public bool UseCursorAsDirectionWhenFiring = false;

    [Header("Debug", order = 999)]
    public bool DebugWeapon;


    /// <summary>
    /// Handle to the timed firing coroutine, used only when UseAnimationFireEvents is false.
    /// </summary>
    protected Coroutine _fireEventOverrideRoutine;


    protected virtual void Awake()
    {
        // Example: StartingAmmoInClip -1 with ClipSize 6 starts at 6. Out-of-clip stock is set
        // only when capped, and a negative start value fills it to the cap.
        AmmoInClip = (StartingAmmoInClip < 0) ? ClipSize : StartingAmmoInClip;
        if (MaxAmmoOutsideOfClip >= 0)
        {
            AmmoOutOfClip = (StartingAmmoOutsideClip < 0) ? MaxAmmoOutsideOfClip : StartingAmmoOutsideClip;
        }
    }

    /// <summary>
    /// Runs when the owner's WAAAGH ends. Infinite-clip weapons get their Overheat heat reset, and
    /// other weapons refill the clip.
    /// </summary>
    void ReloadOnWAAAGH(WAAAGHComponent waaaghComponent)
    {
        if(this.InfiniteClipSize)
        {
            Overheat overheat = null;

            // Assignment inside the condition; the body runs only when an Overheat mod is active.
            if (overheat = this.GetActiveMod<Overheat>())
            {
                overheat.Heat = 0;
            }
        }
        else if (Category != WeaponCategory.PhysicsProjectile) // This is a bit of a highly specific hack to prevent the physics gun from regenerating ammo
        {
            SetAmmoInClip(ClipSize);
        }
    }

    /// <summary>
    /// Stores the owner and slot and instantiates every non-null mod asset, so each weapon works on
    /// its own mod copies. The WAAAGH refill is wired only for a local player that has the
    /// component.
    /// </summary>
    public virtual void SetOwner(CoreEntity owner, int weaponSlot)
    {
        Owner = owner;
        WeaponSlot = weaponSlot;

        if(owner.IsLocalPlayer && owner.HasWaaaghComponent)
            Owner.WaaaghComponent.OnWaaaghEnd += ReloadOnWAAAGH;

        foreach (WeaponMod weaponMod in AppliedWeaponMods)
        {
            if (weaponMod == null)
                continue;
            WeaponMod weaponModInstance = Instantiate(weaponMod);

            ActiveModInstances.Add(weaponModInstance);
            weaponModInstance.SetOwner(this, Owner);

            if (weaponModInstance.OverridesWantFire)
            {
                _wantToFireModOverride = weaponModInstance;
                // The override mod decides when to raise these events, and only then do
                // WantsToFire and the OnStart/OnStopWantToFire events change.
                _wantToFireModOverride.OnStartWantToFireOverrideEvent += () => WantToStartFiring_Internal();
                _wantToFireModOverride.OnStopWantToFireOverrideEvent += (bool force) => WantToStopFiring_Internal(force);
            }
            if (weaponModInstance.OverridesAimline)
            {
                _aimlineOverrideMod = weaponModInstance;
            }
        }
    }

    public virtual Vector2 OverrideAimTarget(Vector2 inTargetPosition)
    {
        return inTargetPosition;
    }

    public void Fire(int slot)
    {
        // This event might be called from multiple sources, we want the firing to be triggered only once
        if (slot != WeaponSlot)
            return;

        DebugLog("Firing " + Name + " with " + AmmoInClip + "/" + ClipSize + " ammo left");

        // The round is spent before any fire event, so handlers see the updated count.
        ChangeAmmoInClip(-1);


        HandleFireEvent(slot);

        OnFire?.Invoke(WeaponSlot);

        // For each nozzle the animation component reports for this slot, the external per-nozzle
        // event is raised first and then the subclass hook.
        for (int nozzleIndex = 0; nozzleIndex < Owner.AnimationComponent.GetNozzleCount(slot); nozzleIndex++)
        {
            Vector2 aimDirection = Owner.AnimationComponent.GetAimDirection(slot, nozzleIndex);
            Vector2 firePosition = Owner.AnimationComponent.GetNozzlePosition(slot, nozzleIndex);

            OnFirePerNozzle?.Invoke(aimDirection, firePosition, slot, nozzleIndex);
            HandlePerNozzleFireEvent(aimDirection, firePosition, slot, nozzleIndex);
        }

        // Single-shot weapons drop their fire request after each shot; this is not forced, so
        // running animations carry on.
        if (StopWantFireAfterFire)
        {
            WantToStopFiring(false);
        }

    }

    /// <summary>
    /// Empty hook that subclasses override to act once per shot.
    /// </summary>
    public virtual void HandleFireEvent(int slot)
    {

    }

    /// <summary>
    /// Empty hook called once per nozzle per shot with that nozzle's aim direction and position.
    /// </summary>
    public virtual void HandlePerNozzleFireEvent(Vector2 fireDir, Vector2 pos, int slot, int nozzleIndex)
    {

    }

    /// <summary>
    /// Changes stock only when it is capped, clamped to the range 0 to the cap (cap 20, stock 18,
    /// +5 gives 20). The event is raised even when stock is uncapped and unchanged.
    /// </summary>
    public virtual void ChangeAmmoOutsideClip(int ammoChange)
    {
        if (MaxAmmoOutsideOfClip >= 0)
        {
            float oldAmmo = AmmoInClip;
            AmmoOutOfClip += ammoChange;

            AmmoOutOfClip = Mathf.Clamp(AmmoOutOfClip, 0, MaxAmmoOutsideOfClip);
            // Tags are rechecked against the clip count, which this method leaves unchanged.
            ManageTags(oldAmmo);
        }

        OnChangeAmmoOutsideClip?.Invoke(ammoChange, WeaponSlot);
    }

    /// <summary>
    /// Acts only when a threshold is crossed. Example: ClipSize 6 and LowAmmoPortion 0.2 give a
    /// threshold of 1.2. Going from 2 to 1 adds the low tag if the tag has entries and the owner
    /// lacks its first tag; going from 1 to 2 removes it. Reaching ClipSize adds the full tag, and
    /// dropping below it from full removes that tag.
    /// </summary>
    void ManageTags(float oldAmmo)
    {

        //Manage Low Ammo Tag
        float lowAmmoAmount = ClipSize * LowAmmoPortion;
        if (AmmoInClip <= lowAmmoAmount && oldAmmo >= lowAmmoAmount)
        {
            if (LowAmmoTag.Tags.Count > 0 && !Owner.HasTag(LowAmmoTag.Tags[0]))
            {
                Owner.AddTagNetworked(LowAmmoTag);
            }
        }
        else if (oldAmmo <= lowAmmoAmount && AmmoInClip > lowAmmoAmount)
        {
            Owner.RemoveTagNetworked(LowAmmoTag);
        }

        //Manage Full Ammo Tag
        if (Mathf.Approximately(AmmoInClip, ClipSize) && oldAmmo <= ClipSize)
        {
            if (FullAmmoTag.Tags.Count > 0 && !Owner.HasTag(FullAmmoTag.Tags[0]))
            {
                Owner.AddTagNetworked(FullAmmoTag);
            }
        }

        else if (Mathf.Approximately(oldAmmo, ClipSize) && AmmoInClip < ClipSize)
        {
            Owner.RemoveTagNetworked(FullAmmoTag);
        }
    }

    /// <summary>
    /// Has no effect on infinite-clip weapons, and in that case no event is raised. The event
    /// reports the requested change, not the clamped one: 5 of 6 plus 3 ends at 6 but reports 3.
    /// </summary>
    public virtual void ChangeAmmoInClip(int ammoChange)
    {
        if (!InfiniteClipSize)
        {
            float oldAmmo = AmmoInClip;
            AmmoInClip += ammoChange;



            AmmoInClip = Mathf.Clamp(AmmoInClip, 0, ClipSize);

            ManageTags(oldAmmo);
            OnChangeAmmoInClip?.Invoke(ammoChange, WeaponSlot);
        }
    }

    public virtual void SetAmmoInClip(int ammo)
    {
        if (!InfiniteClipSize)
        {
            float oldAmmo = AmmoInClip;
            // The change is computed from the unclamped request, so the event can report more than
            // was applied.
            int ammochange = ammo - AmmoInClip;
            AmmoInClip = Mathf.Clamp(ammo, 0, ClipSize);

            ManageTags(oldAmmo);
            OnChangeAmmoInClip?.Invoke(ammochange, WeaponSlot);
        }
    }

    //Call every frames while this weapon owned by the localplayer and is equipped
    public virtual void UpdateAuthority()
    {
        foreach (WeaponMod mod in ActiveModInstances)
        {
            mod.UpdateAuthority();
        }
    }

    /// <summary>
    /// Runs for every mod, unlike the authority update, which runs only for the local owner.
    /// </summary>
    public virtual void UpdateClient()
    {
        foreach (WeaponMod mod in ActiveModInstances)
        {
            mod.UpdateClient();
        }
    }


    public virtual void WantToStartFiring()
    {
        // Passing true lets a fire request cut a running reload short when
        // FiringInteruptsReloading is set and the clip is not empty.
        WantToStopReload(true);

        if (_wantToFireModOverride)
        {
            _wantToFireModOverride.StartWantToFireOverride();
        }
        else if ((StopWantFireAfterFire && !IsFiring) || !StopWantFireAfterFire)
        {
            WantToStartFiring_Internal();
        }
    }

    protected virtual void WantToStartFiring_Internal()
    {
        DebugLog("Start Want to fire " + Name + " with " + AmmoInClip + "/" + ClipSize + " ammo left");


        OnStartWantToFire?.Invoke(WeaponSlot);

        WantsToFire = true;
    }

    public virtual void WantToStopFiring(bool force)
    {
        // With an override mod the request goes to the mod, and the weapon's flag clears only when
        // the mod raises its stop event.
        if (_wantToFireModOverride)
        {
            _wantToFireModOverride.StopWantToFireOverride(force);
        }
        else
        {
            WantToStopFiring_Internal(force);
        }
    }

    protected virtual void WantToStopFiring_Internal(bool force)
    {
        DebugLog("Stop Firing " + Name + " with " + AmmoInClip + "/" + ClipSize + " ammo left");
        OnStopWantToFire?.Invoke(WeaponSlot);

        WantsToFire = false;

        // A forced stop ends firing and reloading state at once and raises OnInterupt; a normal
        // stop only clears the request flag.
        if (force)
        {
            if (IsFiring)
                FireAnimationFinished();

            if (IsReloading)
                ReloadAnimationFinished();

            OnInterupt?.Invoke(WeaponSlot);
        }

    }


    public virtual void WantToStartReload()
    {
        DebugLog("Wants to start reloading");

        OnStartWantReload?.Invoke(WeaponSlot);

        WantsToReload = true;


    }

    public virtual void WantToStopReload(bool tryInterupt)
    {

        // do we want to reload ? or Are we still reloading ?
        if (!WantsToReload && !IsReloading)
            return;


        DebugLog("Stopped wanting to reload");

        OnStopWantReload?.Invoke(WeaponSlot);

        WantsToReload = false;


        // The ammo check keeps an empty weapon reloading even when firing is requested.
        if (IsReloading & tryInterupt && FiringInteruptsReloading && AmmoInClip > 0)
        {
            OnInterupt?.Invoke(WeaponSlot);
            ReloadAnimationFinished();
        }

    }

    public virtual void FireAnimationStarted()
    {
        // Guards against a second start while already firing, which would start a second timed
        // coroutine.
        if (IsFiring)
            return;

        DebugLog("Started firing");

        OnStartFiring?.Invoke(WeaponSlot);

        IsFiring = true;

        if (!UseAnimationFireEvents)
        {
            // The coroutine fires at once and then every FireEventInterval. Example: with 0.5 and
            // a 1.2 s animation, shots land at 0, 0.5 and 1.0 s.
            _fireEventOverrideRoutine = Owner.StartCoroutine(FireEventOverrideRoutine());
        }

    }
    IEnumerator FireEventOverrideRoutine()
    {
        while (true)
        {
            Fire(WeaponSlot);
            yield return new WaitForSeconds(FireEventInterval);
        }
    }
    public virtual void FireAnimationFinished()
    {
        // Makes repeated finish calls (for example from UnequipWeapon) harmless.
        if (!IsFiring)
            return;

        DebugLog("Stopped firing");
        IsFiring = false;

        if (_fireEventOverrideRoutine != null)
        {
            Owner.StopCoroutine(_fireEventOverrideRoutine);
            _fireEventOverrideRoutine = null;
        }

        OnStopFiring?.Invoke(WeaponSlot);
    }

    public virtual void ReloadAnimationStarted()
    {
        OnStartReloading?.Invoke(WeaponSlot);
        IsReloading = true;
        DebugLog("Starting reload");
    }

    /// <summary>
    /// Clears IsReloading before calling WantToStopReload, so that call cannot interrupt the reload
    /// again.
    /// </summary>
    public virtual void ReloadAnimationFinished()
    {
        if (!IsReloading)
            return;

        IsReloading = false;
        OnStopReloading?.Invoke(WeaponSlot);

        WantToStopReload(false);

        DebugLog("Stopped reload");
    }

    public virtual void ReloadAnimationLooped()
    {
        OnLoopReloading?.Invoke(WeaponSlot);

        DebugLog("Looped Reload");
    }



    /// <summary>
    /// Subscribes by the slot parameter and stores it in WeaponSlot only at the end. UnequipWeapon
    /// unsubscribes by WeaponSlot, so the two match. Authority activation happens only for a local
    /// owner; client activation happens for everyone.
    /// </summary>
    public virtual void EquipWeapon(int slot)
    {
        DebugLog("Equip " + this.name);

        if (Owner.AnimationComponent)
        {
            Owner.AnimationComponent.OnAnimationReload += Reload;
            if (UseAnimationFireEvents)
            {
                Owner.AnimationComponent.OnAnimationFire += Fire;
            }

            Owner.AnimationComponent.AnimationEventHandler.OnFireAnimationStarted[slot] += FireAnimationStarted;
            Owner.AnimationComponent.AnimationEventHandler.OnFireAnimationEnded[slot] += FireAnimationFinished;

            Owner.AnimationComponent.AnimationEventHandler.OnReloadAnimationStarted[slot] += ReloadAnimationStarted;
            Owner.AnimationComponent.AnimationEventHandler.OnReloadAnimationEnded[slot] += ReloadAnimationFinished;
            Owner.AnimationComponent.AnimationEventHandler.OnReloadAnimationLooped[slot] += ReloadAnimationLooped;
        }

        // The weapon's passive fire-rate and reload multipliers are handed to the owner's weapon
        // manager for this slot.
        Owner.WeaponManagerComponent.AddWeaponModifier(PassiveWeaponStats, slot);

        foreach (WeaponMod mod in ActiveModInstances)
        {
            if (Owner.IsLocal)
                mod.ActivateWeaponModAuthority();

            mod.ActivateWeaponModClient();
        }

        WeaponSlot = slot;
    }

    public virtual void UnequipWeapon()
    {
        DebugLog("Unequip " + this.name);
        // Animation state is finished while the handlers are still subscribed, so OnStopFiring and
        // OnStopReloading still fire.
        FireAnimationFinished();
        ReloadAnimationFinished();

        if (Owner.AnimationComponent)
        {
            Owner.AnimationComponent.OnAnimationReload -= Reload;
            if (UseAnimationFireEvents)
            {
                Owner.AnimationComponent.OnAnimationFire -= Fire;
            }

            Owner.AnimationComponent.AnimationEventHandler.OnFireAnimationStarted[WeaponSlot] -= FireAnimationStarted;
            Owner.AnimationComponent.AnimationEventHandler.OnFireAnimationEnded[WeaponSlot] -= FireAnimationFinished;

            Owner.AnimationComponent.AnimationEventHandler.OnReloadAnimationStarted[WeaponSlot] -= ReloadAnimationStarted;
            Owner.AnimationComponent.AnimationEventHandler.OnReloadAnimationEnded[WeaponSlot] -= ReloadAnimationFinished;
            Owner.AnimationComponent.AnimationEventHandler.OnReloadAnimationLooped[WeaponSlot] -= ReloadAnimationLooped;
        }

        // A forced stop, routed through any override mod, so the mod's coroutines are ended as
        // well.
        WantToStopFiring(true);
        WantToStopReload(false);

        Owner.WeaponManagerComponent.RemoveWeaponModifier(PassiveWeaponStats, WeaponSlot);

        foreach (WeaponMod mod in ActiveModInstances)
        {
            if (Owner.IsLocal)
                mod.DisableWeaponModAuthority();

            mod.DisableWeaponModClient();
        }
    }

    public virtual void Reload(int slot)
    {
        if (slot != WeaponSlot)
            return;

        DebugLog("Reloading " + Name  + " with " + AmmoInClip + "/" + ClipSize + " ammo left");

        // Negative AmmoGainPerReload loads up to a full clip in one go; zero loads nothing.
        int ammoToGain = (AmmoGainPerReload == 0) ? 0 : ClipSize;
        // Example: ClipSize 6, 2 in the clip, a gain of -1 and 3 in capped stock. The clip has
        // room for 4, stock limits this to 3, the clip ends at 5 and stock at 0. A positive gain
        // such as 1 adds one round per call, so a looping reload refills gradually.
        if (AmmoGainPerReload > 0)
        {
            ammoToGain = AmmoGainPerReload;
        }

        ammoToGain = Mathf.Min(ClipSize - AmmoInClip, ammoToGain);

        if(MaxAmmoOutsideOfClip >= 0)
        {
            ammoToGain = Mathf.Min(ammoToGain, AmmoOutOfClip);
        }

        // Nothing can be moved (the clip is full, stock is empty or the gain is zero), so the
        // reload request ends here.
        if (ammoToGain <= 0)
        {
            WantToStopReload(false);
            return;
        }

        ChangeAmmoInClip(ammoToGain);

        if (MaxAmmoOutsideOfClip >= 0)
        {
            ChangeAmmoOutsideClip(-ammoToGain);
        }

        // Ends the request once the clip is full or capped stock runs out; otherwise the next
        // reload event adds more.
        if (AmmoInClip >= ClipSize || (MaxAmmoOutsideOfClip >= 0 && AmmoOutOfClip <= 0))
            WantToStopReload(false);
    }

    public virtual void OnDrawGizmos()
    {

    }

    public virtual void SetWeaponDisabled(bool disabled)
    {
        Disabled = disabled;

        OnWeaponDisabled?.Invoke(disabled);
    }

    /// <summary>
    /// Both logging helpers have empty bodies, so their calls produce no output.
    /// </summary>
    protected void DebugLog(string debuglog)
    {
    }

    protected void DebugLogError(string debuglog)
    {
    }

    public virtual List<Vector3> CalculateTrajectory()
    {
        // An aim-line override mod supplies the points instead of the subclass; the base version
        // returns an empty list.
        if (_aimlineOverrideMod)
        {
            return _aimlineOverrideMod.AimlineOverride();
        }
        return GetTrajectory_Internal();
    }

    public virtual List<Vector3> GetTrajectory_Internal()
    {
        return new List<Vector3>();
    }

    /// <summary>
    /// Destroys the per-owner mod copies created in SetOwner along with the weapon.
    /// </summary>
    void OnDestroy()
    {
        foreach (WeaponMod mod in ActiveModInstances)
        {
            Destroy(mod);
        }
    }
}
