/*
 * Holds and switches an entity's weapons across six active slots, keeping a cyclable list of
 * equipped weapons plus separate melee, physics-projectile, turret and class weapons, and
 * forwarding each weapon's events to per-slot delegate arrays. The local owner turns requests to
 * fire, stop, reload, equip, disable or change modifiers into Photon RPCs. Each receiver either
 * runs the request at once or appends it to _incomingWeaponActions. Queued requests are drained by
 * HandleNextIncomingWeaponAction, by fire events through CheckAndExecuteStopAction, and by
 * UpdateClient. _currentWeaponAction counts the shots of the firing action in progress, so a
 * remote copy can hold a stop or reload until it has seen as many shots as the sender. Setup runs
 * InstantiateAndEquipDefaultWeapons or AssignWeaponLoadOut first, and StartAuthority then picks
 * the first weapon to hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Debug = UnityEngine.Debug;

[DisallowMultipleComponent]
public class WeaponManagerComponent : EntitySubComponent
{
    /// <summary>
    /// Slot that melee, throw, turret and fallback weapons all use, and the default slot for
    /// EquipWeapon.
    /// </summary>
    public const int DEFAULT_WEAPON_SLOT = 0;
    /// <summary>
    /// Sizes every per-slot array. The six RPCEquipWeapon_Slot_N receivers cover slots 0 to 5
    /// because EquipWeapon builds the RPC name from the slot number.
    /// </summary>
    public const int MAX_ACTIVE_WEAPONS = 6;

    #region Default loadout
    /// <summary>
    /// Prefabs indexed by slot. Each non-null entry is instantiated and equipped into the slot with
    /// its own index. Entry 0 is also the last-resort weapon for EquipInitialWeapon and
    /// FallBackToEquippedWeapon.
    /// </summary>
    [Header("Default loadout")]
    public Weapon[] DefaultWeapons = new Weapon[MAX_ACTIVE_WEAPONS];

    /// <summary>
    /// Instantiated into EquippedMeleeWeapon and never added to EquippedWeapons, so NextWeapon and
    /// PreviousWeapon never reach it.
    /// </summary>
    public Weapon DefaultMeleeWeapon;
    public Weapon DefaultPhysicsProjectileWeapon;

    [Tooltip("Defines a clean set of animations to be used to generically use any turrets")]
    public Weapon DefaultTurretWeapon;

    /// <summary>
    /// Category EquipInitialWeapon looks for when the owner's loadout has cached None.
    /// </summary>
    public WeaponCategory DefaultSelectedWeaponCategory = WeaponCategory.Slugga;
    #endregion

    /// <summary>
    /// Checked by TryMeleeAttack, TryOverrideWeapon, TryControlTurret, NextWeapon and
    /// PreviousWeapon, but not by EquipWeapon itself. FinishAttackOverrideRoutine holds it true
    /// while it waits for an override weapon to stop.
    /// </summary>
    public bool LockWeaponSwap;

    [Header("Debug")]
    public bool RenderWeaponStates;

    [Header("Sound")]
    public FXDescription OnEquipFX;

    /// <summary>
    /// Index into EquippedWeapons of the base weapon to return to. It can sit outside the list (for
    /// example when the list is empty), so readers check its bounds first. UpdateWeaponIndex keeps
    /// it in step after each equip.
    /// </summary>
    protected int _weaponIndex;

    public Transform CrossHairTransform { get; protected set; }
    
    #region Events
    
    /// <summary>
    /// Per-slot subscriber arrays. The Internal_ handlers call the entry for the event's slot and
    /// skip null entries. ResetForReuse replaces every array, which drops all subscribers.
    /// </summary>
    [Header("Events")]
    public Weapon.OnChangeAmmoEvent[] OnAmmoChanged = new Weapon.OnChangeAmmoEvent[MAX_ACTIVE_WEAPONS];
    public OnSwitchWeaponsEvent[] OnSwitchWeapons = new OnSwitchWeaponsEvent[MAX_ACTIVE_WEAPONS];
    
    //These ones are used to set the weapon manager in its own state
    public OnWeaponEvent[] OnStartWantReload = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnStopWantReload = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnReloadStarted = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnReloadStopped = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnReloadLooped = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnInterupt = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];

    public OnWeaponEvent[] OnStartFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnStopFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnStartWantFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnStopWantFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnFire = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];

    public OnWeaponEvent[] OnMeleeStarted = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    public OnWeaponEvent[] OnMeleeEnded = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
    #endregion

    #region Delegates
    public delegate void OnWeaponEvent();
    public delegate void OnTurretEvent(TurretWeaponComponent turret);
    public delegate void OnSwitchWeaponsEvent(Weapon oldWeapon, Weapon newWeapon, int slot);
    #endregion

    /// <summary>
    /// What each slot currently holds. Null entries are skipped in the update loops and treated as
    /// empty by the query methods.
    /// </summary>
    public Weapon[] ActiveWeapons { get; protected set; } = new Weapon[MAX_ACTIVE_WEAPONS];
    /// <summary>
    /// Per-slot totals built by RecalculateWeaponModifier. The entries are created in
    /// PreStartClient and are null before it runs.
    /// </summary>
    public WeaponModifier[] CombinedWeaponModifiers { get; protected set; } = new WeaponModifier[MAX_ACTIVE_WEAPONS];
    
    public Weapon DefaultActiveWeapon => GetActiveWeapon(DEFAULT_WEAPON_SLOT);

    [Header("Parameter")] 
    public string WeaponParameter = "Label_Weapon_Equip";

    /// <summary>
    /// The weapons NextWeapon and PreviousWeapon cycle through. AddWeaponToArsenal keeps melee and
    /// physics-projectile weapons out of it, but InstantiateAndEquipDefaultWeapons adds every
    /// default prefab whatever its category.
    /// </summary>
    public List<Weapon> EquippedWeapons { get; protected set; } = new List<Weapon>();

    /// <summary>
    /// The argument only reserves capacity; the list starts empty and InitCurrentWeaponModifiers
    /// fills it with one set per slot on first use.
    /// </summary>
    protected List<HashSet<WeaponModifier>> _currentWeaponModifiers = new List<HashSet<WeaponModifier>>(MAX_ACTIVE_WEAPONS);
    /// <summary>
    /// FIFO of received actions that a copy not owned locally could not run yet, because earlier
    /// ones are still pending.
    /// </summary>
    protected Queue<WeaponAction> _incomingWeaponActions = new Queue<WeaponAction>();
    /// <summary>
    /// Firing action in progress, whose ShotsFired grows on each fire event. An ActionType of
    /// Invalid is treated as no action in progress when comparing shot counts.
    /// </summary>
    protected WeaponAction _currentWeaponAction = WeaponAction.NullAction;
    
    #region Main methods
    /// <summary>
    /// Returns null for a slot outside the array instead of throwing. IsFiring, IsReloading,
    /// WantsToFire and WantsToReload index the array directly and have no such guard.
    /// </summary>
    public Weapon GetActiveWeapon(int slot)
    {
        if (slot < 0 || slot >= ActiveWeapons.Length)
        {
            return null;
        }

        return ActiveWeapons[slot];
    }

    /// <summary>
    /// True when slot 0 holds the current base weapon, and also true when _weaponIndex is outside
    /// the list (for example an empty list), since there is then nothing to compare against.
    /// </summary>
    public bool UsingEquippedWeapon()
    {
        return _weaponIndex >= EquippedWeapons.Count || _weaponIndex < 0 || GetActiveWeapon(DEFAULT_WEAPON_SLOT) == EquippedWeapons[_weaponIndex];
    }

    public Weapon GetCurrentBaseEquippedWeapon()
    {
        if (_weaponIndex >= EquippedWeapons.Count || _weaponIndex < 0)
        {
            return null;
        }

        return EquippedWeapons[_weaponIndex];
    }

    /// <summary>
    /// Unity's object-to-bool conversion makes an empty or destroyed slot read as false rather than
    /// throwing.
    /// </summary>
    public bool IsFiring(int slot)
    {
        return ActiveWeapons[slot] ? ActiveWeapons[slot].IsFiring : false;
    }
        
    public bool IsReloading(int slot)
    {
        return ActiveWeapons[slot] ? ActiveWeapons[slot].IsReloading : false;
    }

    public bool WantsToFire(int slot)
    {
        return ActiveWeapons[slot] ? ActiveWeapons[slot].WantsToFire : false;
    }

    public bool WantsToReload(int slot)
    {
        return ActiveWeapons[slot] ? ActiveWeapons[slot].WantsToReload : false;
    }

    /// <summary>
    /// Melee and physics-projectile categories come from their dedicated fields. Any other category
    /// returns the first matching entry in EquippedWeapons, or null if none matches.
    /// </summary>
    public Weapon GetEquippedWeapon(WeaponCategory cat)
    {
        switch (cat)
        {
            case WeaponCategory.Melee:
                return EquippedMeleeWeapon;
            
            case WeaponCategory.PhysicsProjectile:
                return EquippedPhysicsProjectiles;
            
            default:
            {
                foreach (var weapon in EquippedWeapons)
                {
                    if (weapon.Category == cat)
                    {
                        return weapon;
                    }
                }
            }
                break;
        }

        return null;
    }

    public Weapon EquippedMeleeWeapon { get; protected set; }
    public Weapon EquippedPhysicsProjectiles { get; protected set; }
    public Weapon EquippedTurretWeapon { get; protected set; }
    
    public Weapon EquippedClassWeapon { get; protected set; }
    
    /// <summary>
    /// Set by StartWaaagh and cleared by StopWaaagh and ResetForReuse. While set, it blocks swaps,
    /// melee, throws, turrets, stop-firing RPCs and DisableWeapon.
    /// </summary>
    public bool TriggerIsLocked { get; protected set; }
        
    /// <summary>
    /// Creates the six modifier objects that RecalculateWeaponModifier later resets and adds into;
    /// UpdateWeaponModifierAction skips slots where they are still null.
    /// </summary>
    protected override void PreStartClient()
    {
        base.PreStartClient();

        for (var i = 0; i < MAX_ACTIVE_WEAPONS; ++i)
        {
            CombinedWeaponModifiers[i] = new WeaponModifier();
        }
    }

    /// <summary>
    /// Each non-null DefaultWeapons[i] is instantiated, owned with slot i, added to EquippedWeapons
    /// and equipped into slot i. EquipWeapon returns early on a copy with a non-local owner, so
    /// there only the instances are created. The melee, projectile and turret defaults go into
    /// their fields without being equipped.
    /// </summary>
    public void InstantiateAndEquipDefaultWeapons(bool alsoInstantiateProxies = false)
    {
        for (var i = 0; i < DefaultWeapons.Length; ++i)
        {
            var defaultWeaponPrefab = DefaultWeapons[i];
            if (defaultWeaponPrefab)
            {
                var createdWeapon = Instantiate(defaultWeaponPrefab);
                createdWeapon.SetOwner(CoreEntity, i);
                EquippedWeapons.Add(createdWeapon);
                EquipWeapon(createdWeapon, i);
                // When asked to, a melee weapon is also force-swapped into the child
                // MeleeCollisionHandler for the same slot.
                if (alsoInstantiateProxies && createdWeapon is MeleeWeapon)
                {
                    //Proxies weapons
                    var meleeCollisionHandler = GetComponentInChildren<MeleeCollisionHandler>();
                    if (meleeCollisionHandler)
                    {
                        meleeCollisionHandler.ForceSwap(createdWeapon, i);
                    }

                }
            }
        }


        if (DefaultMeleeWeapon)
        {
            var createdWeapon = Instantiate(DefaultMeleeWeapon);
            createdWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
            EquippedMeleeWeapon = createdWeapon;
        }

        if (DefaultPhysicsProjectileWeapon)
        {
            var createdWeapon = Instantiate(DefaultPhysicsProjectileWeapon);
            createdWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
            EquippedPhysicsProjectiles = createdWeapon;
        }

        if (DefaultTurretWeapon)
        {
            var createdWeapon = Instantiate(DefaultTurretWeapon);
            createdWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
            EquippedTurretWeapon = createdWeapon;
        }
    }

    /// <summary>
    /// Clears the list without destroying earlier instances and routes each loadout entry's Value
    /// through AddWeaponToArsenal. A fresh turret instance is created on every call.
    /// </summary>
    public void AssignWeaponLoadOut(WeaponLoadout loadOut)
    {
        EquippedWeapons.Clear();
        foreach (var loadOutWeapon in loadOut)
        {
            AddWeaponToArsenal(loadOutWeapon.Value);
        }
        
        if (DefaultTurretWeapon)
        {
            var createdWeapon = Instantiate(DefaultTurretWeapon);
            createdWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
            EquippedTurretWeapon = createdWeapon;
        }
    }

    /// <summary>
    /// Every instance is owned with slot 0. The category decides where it is stored, and a
    /// physics-projectile weapon also loads its saved ammo. A null prefab is ignored.
    /// </summary>
    public void AddWeaponToArsenal(Weapon weaponPrefab)
    {
        if (!weaponPrefab)
        {
            return;
        }
        var createdWeapon = Instantiate(weaponPrefab);
        createdWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
        if (createdWeapon.Category == WeaponCategory.Melee)
        {
            EquippedMeleeWeapon = createdWeapon;
        }
        else if (createdWeapon.Category == WeaponCategory.PhysicsProjectile)
        {
            EquippedPhysicsProjectiles = createdWeapon;
            LoadGrenadeAmmo();
        }
        else
        {
            EquippedWeapons.Add(createdWeapon);
        }
    }

    /// <summary>
    /// The save key is suffixed with the owner's local player index, so each local player keeps a
    /// separate count. When no key exists, the global starting grenade amount is used.
    /// </summary>
    protected void LoadGrenadeAmmo()
    {
        if (!EquippedPhysicsProjectiles)
        {
            return;
        }

        if (SaveData.HasKey(SaveDataDefines.SavedStikkBombAmmoRemaining + Owner.LocalPlayerIndex))
        {
            EquippedPhysicsProjectiles.SetAmmoInClip(SaveData.GetInt(SaveDataDefines.SavedStikkBombAmmoRemaining + Owner.LocalPlayerIndex, 0));
        }
        else
        {
            EquippedPhysicsProjectiles.SetAmmoInClip(ZENMERENGlobalSettings.AmountOfStartGrenades);
        }
    }

    /// <summary>
    /// With an owner, InstantiationData[2] is read as a bool. True reloads grenade ammo from the
    /// save; false applies the loadout's cached count when it is 0 or more. The initial weapon is
    /// equipped after that. Without an owner, existing weapons are re-equipped into their own
    /// WeaponSlot, or defaults are created when there are none.
    /// </summary>
    protected override void StartAuthority()
    {
        base.StartAuthority();
        if (HasOwner)
        {
            var canResetAmmo = (bool) photonView.InstantiationData[2];
            if (canResetAmmo)
            {
                LoadGrenadeAmmo();
            }
            else if(Owner.Loadout.CachedStikkBombAmmo >= 0 && EquippedPhysicsProjectiles)
            {
                EquippedPhysicsProjectiles.SetAmmoInClip(Owner.Loadout.CachedStikkBombAmmo);
            }
            EquipInitialWeapon();
        }
        else
        {
            if (EquippedWeapons.Count > 0)
            {
                foreach (var equippedWeapon in EquippedWeapons)
                {
                    if (equippedWeapon)
                    {
                        EquipWeapon(equippedWeapon, equippedWeapon.WeaponSlot);
                    }
                }
            }
            else
            {
                Debug.Log("Still have to instantiate weapons for character " + gameObject.name);
                InstantiateAndEquipDefaultWeapons();
            }
        }
    }

    /// <summary>
    /// The cached loadout category wins unless it is None. FindIndex returns -1 on no match, and
    /// the clamp turns that into 0. For example, a list [A, B] with no match equips A. Only an
    /// empty list reaches the melee and projectile branches, which need a matching or None
    /// category. The last step instantiates DefaultWeapons[0] without adding it to any list.
    /// </summary>
    public void EquipInitialWeapon()
    {
        var savedCategory = DefaultSelectedWeaponCategory;
        
        if (Owner.Loadout.CachedEquippedWeapon != WeaponCategory.None)
        {
            savedCategory = Owner.Loadout.CachedEquippedWeapon;
        }
        
        _weaponIndex = Mathf.Clamp(EquippedWeapons.FindIndex(weapon => weapon.Category == savedCategory), 0, EquippedWeapons.Count);
        if (EquippedWeapons.Count > _weaponIndex && _weaponIndex >= 0)
        {
            EquipWeapon(EquippedWeapons[_weaponIndex]);
            return;
        }

        if (EquippedMeleeWeapon != null)
        {
            if (savedCategory == WeaponCategory.Melee || savedCategory == WeaponCategory.None)
            {
                EquipWeapon(EquippedMeleeWeapon);
                return;
            }
        }

        if (EquippedPhysicsProjectiles != null) 
        {
            if (savedCategory == WeaponCategory.PhysicsProjectile || savedCategory == WeaponCategory.None)
            {
                EquipWeapon(EquippedPhysicsProjectiles);
                return;
            }
        }

        if (DefaultWeapons[0] != null) //This should only happen if the client equipped nothing. Costly function but additional crash protection
        {
            var startWeapon = Instantiate(DefaultWeapons[0]);
            startWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
            EquipWeapon(startWeapon);
            Debug.LogWarning("No weapons found to equip! Check the loadOut.");
        }
    }
    
    /// <summary>
    /// Tries the current base weapon, then the melee weapon, then a fresh DefaultWeapons[0]
    /// instance that is not stored anywhere, and finally returns null.
    /// </summary>
    public Weapon FallBackToEquippedWeapon()
    {
        if (_weaponIndex < EquippedWeapons.Count)
        {
            return EquippedWeapons[_weaponIndex];
        }

        if (EquippedMeleeWeapon)
        {
            return EquippedMeleeWeapon;
        }

        if (DefaultWeapons[0])
        {
            var startWeapon = Instantiate(DefaultWeapons[0]);
            startWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
            return startWeapon;
        }
        
        return  null;
    }
    
    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();
        for (int i = 0; i < MAX_ACTIVE_WEAPONS; i++)
        {
            ActiveWeapons[i]?.UpdateAuthority();
        }
    }

    /// <summary>
    /// On copies not owned locally, a StopFiring at the head of the queue is discarded without
    /// running once its slot is empty or its weapon no longer wants to fire. The rest of the queue
    /// is then drained.
    /// </summary>
    protected override void UpdateClient()
    {
        base.UpdateClient();
        if ((!HasOwner || !Owner.IsLocal) && GetNextIncomingWeaponActionType() == WeaponActionType.StopFiring)
        {
            var weapon = GetActiveWeapon(_incomingWeaponActions.Peek().Slot);
            //Dummy clients should only respect StopFiring action if the weapon isnt really firing. Sometimes they are when people are doing HSR and sometimes they fail the melee action.
            if (!weapon || !weapon.WantsToFire)
            {
                _incomingWeaponActions.Dequeue();
                HandleNextIncomingWeaponAction();
            }
        }

        for (int i = 0; i < MAX_ACTIVE_WEAPONS; i++)
        {
            ActiveWeapons[i]?.UpdateClient();
        }
    }
    
    /// <summary>
    /// Only the local copy acts. A missing or disabled weapon does nothing. With ammo in the clip
    /// or an infinite clip, firing is broadcast; otherwise a reload starts unless one is already
    /// running.
    /// </summary>
    public void StartFiringWeapon(int slot)
    {
        var activeWeapon = GetActiveWeapon(slot);
        if (!activeWeapon || activeWeapon.Disabled)
        {
            return;
        }

        if (!IsLocal)
        {
            return;
        }

        if (activeWeapon.AmmoInClip > 0 || activeWeapon.InfiniteClipSize)
        {
            RPC(nameof(RPCStartFiring), slot);
        }
        else
        {
            if (!IsReloading(slot) && !activeWeapon.InfiniteClipSize)
            {
                StartReloadingActiveWeapon(slot);
            }
        }
    }

    /// <summary>
    /// The local owner fires at once. Other copies fire at once only when nothing is queued, and
    /// otherwise append the request so it runs after earlier actions.
    /// </summary>
    [PunRPC]
    protected void RPCStartFiring(int slot)
    {
        if (HasOwner && Owner.IsLocal || _incomingWeaponActions.Count <= 0)
        {
            StartFiringAction(slot);
        }
        else
        {
            _incomingWeaponActions.Enqueue(new WeaponAction(WeaponActionType.Firing, slot));
        }
    }

    /// <summary>
    /// If slot 0 holds the melee weapon, the base weapon (or the fallback) is equipped before
    /// firing.
    /// </summary>
    public virtual void TryRangedAttack(int slot)
    {
        if (TriggerIsLocked)
        {
            return;
        }

        var weapon = GetActiveWeapon(slot);
        if (!weapon)
        {
            return;
        }
        
        if (weapon == EquippedMeleeWeapon)
        {
            if (_weaponIndex < EquippedWeapons.Count)
            {
                EquipWeapon(EquippedWeapons[_weaponIndex], slot);
            }
            else
            {
                EquipWeapon(FallBackToEquippedWeapon(), slot);
            }
        }
        StartFiringWeapon(slot);
    }

    /// <summary>
    /// Equips the melee weapon into slot 0 when needed, then fires slot 0. If no melee weapon
    /// exists, EquipWeapon only logs and whatever is in slot 0 fires.
    /// </summary>
    public virtual void TryMeleeAttack()
    {
        if (LockWeaponSwap || TriggerIsLocked)
        {
            return;
        }

        if (GetActiveWeapon(DEFAULT_WEAPON_SLOT) != EquippedMeleeWeapon)
        {
            EquipWeapon(EquippedMeleeWeapon);
        }

        StartFiringWeapon(0);
    }

    public virtual void TryThrowAttack()
    {
        TryOverrideWeapon(EquippedPhysicsProjectiles);
    }

    /// <summary>
    /// Only equips; nothing is fired. A weapon with an empty clip is refused, so a throw needs at
    /// least one grenade.
    /// </summary>
    public virtual void TryOverrideWeapon(Weapon weapon)
    {
        if (weapon == null)
        {
            return;
        }

        if (LockWeaponSwap || TriggerIsLocked || weapon.AmmoInClip <= 0)
        {
            return;
        }

        if (GetActiveWeapon(DEFAULT_WEAPON_SLOT) != weapon)
        {
            EquipWeapon(weapon);
        }
    }

    /// <summary>
    /// Firing happens one frame after the equip request.
    /// </summary>
    protected IEnumerator QuickFireWeapon(Weapon weapon)
    {
        if (GetActiveWeapon(DEFAULT_WEAPON_SLOT) != weapon)
        {
            EquipWeapon(weapon);
        }

        yield return null;
        StartFiringWeapon(0);
    }

    public TurretWeaponComponent CurrentTurret { get; protected set; }

    /// <summary>
    /// The turret's entity goes out by RPC so every copy binds to it, then the turret weapon is
    /// equipped into slot 0.
    /// </summary>
    public void TryControlTurret(TurretWeaponComponent turret)
    {
        if (LockWeaponSwap || !turret || TriggerIsLocked)
        {
            return;
        }

        RPCBuffered(nameof(RPCTryControlTurret), turret.CoreEntity);
        EquipWeapon(EquippedTurretWeapon);
    }

    [PunRPC]
    protected void RPCTryControlTurret(CoreEntity turretEntity)
    {
        if (!turretEntity)
        {
            return;
        }
        
        CurrentTurret = turretEntity.TurretWeaponComponent;
        if (CurrentTurret)
        {
            CurrentTurret.Control(this);
        }
    }

    /// <summary>
    /// Releases locally only, with no RPC, then returns to the base weapon.
    /// </summary>
    public void TryReleaseTurret()
    {
        if (!CurrentTurret)
        {
            return;
        }

        CurrentTurret.Release();
        CurrentTurret = null;
        EquipDefaultWeapon();
    }

    public void FinishAttackOverride()
    {
        StartCoroutine(FinishAttackOverrideRoutine());
    }

    /// <summary>
    /// Ends the override only while grenades remain in the clip.
    /// </summary>
    public void FinishAttackOverrideGrenade()
    {
        if (EquippedPhysicsProjectiles != null && EquippedPhysicsProjectiles.AmmoInClip > 0)
        {
            FinishAttackOverride();
        }
    }

    /// <summary>
    /// Ends at once if slot 0 is empty or already holds the base weapon. Otherwise it makes sure
    /// the override weapon fires, waits until it is firing, locks swaps, requests a non-forced stop
    /// and waits until firing ends. It restores the base weapon only if slot 0 still holds the same
    /// weapon, so a swap made during the wait is kept.
    /// </summary>
    protected IEnumerator FinishAttackOverrideRoutine()
    {
        if (DefaultActiveWeapon == null || (EquippedWeapons.Count > 0 && DefaultActiveWeapon == EquippedWeapons[_weaponIndex]))
        {
            yield break;
        }

        var startWeapon = GetActiveWeapon(DEFAULT_WEAPON_SLOT);
        if (!DefaultActiveWeapon.IsFiring)
        {
            StartFiringWeapon(DEFAULT_WEAPON_SLOT);
        }
        yield return new WaitUntil(() => DefaultActiveWeapon.IsFiring);

        LockWeaponSwap = true;
        StopFiringWeapon(DEFAULT_WEAPON_SLOT, false);
        yield return new WaitUntil(() => DefaultActiveWeapon.IsFiring == false);
        
        LockWeaponSwap = false;
        if (startWeapon == GetActiveWeapon(DEFAULT_WEAPON_SLOT))
        {
            EquipDefaultWeapon();
        }
    }

    /// <summary>
    /// Needs a non-empty list; it equips the base weapon when it is not already in slot 0.
    /// </summary>
    public void EquipDefaultWeapon()
    {
        if (EquippedWeapons.Count > 0 && GetActiveWeapon(DEFAULT_WEAPON_SLOT) != EquippedWeapons[_weaponIndex])
        {
            EquipWeapon(EquippedWeapons[_weaponIndex]);
        }
    }
        
    /// <summary>
    /// While a turret is controlled, the call goes to the turret's own manager. The sender's shot
    /// count travels with the RPC so receivers can wait until they have seen that many shots. An
    /// auto-reload weapon starts reloading straight after.
    /// </summary>
    public void StopFiringWeapon(int slot, bool force)
    {
        if (!IsLocal)
        {
            return;
        }
        
        if (CurrentTurret)
        {
            CurrentTurret.WeaponManagerComponent.StopFiringWeapon(slot, force);
            return;
        }
        
        var weapon = GetActiveWeapon(slot);
        if (!weapon)
        {
            return;
        }

        if (!TriggerIsLocked)
        {
            RPC(nameof(RPCStopFiring), slot, force, _currentWeaponAction.ShotsFired);
            if (weapon.AutoReload)
            {
                StartReloadingActiveWeapon(slot);
            }
        }
    }
    
    /// <summary>
    /// Runs at once for the local owner, or when nothing is queued and any of these hold: no shots
    /// intended, no action in progress, or this copy has already counted that many shots. For
    /// example, if the sender fired 3 and this copy counted 2, the stop is queued and
    /// CheckAndExecuteStopAction runs it on the third fire event.
    /// </summary>
    [PunRPC]
    protected void RPCStopFiring(int slot, bool force, int intendedShotsFired)
    {
        if (HasOwner && Owner.IsLocal ||
            _incomingWeaponActions.Count <= 0 && (intendedShotsFired <= 0 ||
                                                  _currentWeaponAction.ActionType == WeaponActionType.Invalid ||
                                                  intendedShotsFired <= _currentWeaponAction.ShotsFired))
        {
            StopFiringAction(slot, force);
        }
        else
        {
            _incomingWeaponActions.Enqueue(new WeaponAction(WeaponActionType.StopFiring, slot, intendedShotsFired, force));
        }
    }

    /// <summary>
    /// Disabling also forces a stop on the same slot.
    /// </summary>
    public void DisableWeapon(bool disable, int slot)
    {
        if (!TriggerIsLocked)
        {
            RPC(nameof(RPCDisableWeapon), disable, slot);
            if (disable)
            {
                StopFiringWeapon(slot, force: true);
            }
        }
    }
    
    /// <summary>
    /// A queued entry stores the disable flag in its Forced field, and
    /// HandleNextIncomingWeaponAction passes Forced back as that flag.
    /// </summary>
    [PunRPC]
    protected void RPCDisableWeapon(bool disable, int slot)
    {
        if (HasOwner && Owner.IsLocal || _incomingWeaponActions.Count <= 0)
        {
            DisableWeaponAction(slot, disable);
        }
        else
        {
            _incomingWeaponActions.Enqueue(new WeaponAction(WeaponActionType.DisableWeapon, disable, slot));
        }
    }

    /// <summary>
    /// Returns to the base weapon, or to the fallback when _weaponIndex is past the end of the
    /// list.
    /// </summary>
    public void ReEquipCurrentWeapon()
    {
        if (_weaponIndex >= EquippedWeapons.Count)
        {
            EquipWeapon(FallBackToEquippedWeapon());
        }
        else if (GetActiveWeapon(DEFAULT_WEAPON_SLOT) != EquippedWeapons[_weaponIndex])
        {
            EquipWeapon(EquippedWeapons[_weaponIndex]);
        }
    }

    /// <summary>
    /// Needs at least two weapons and wraps around, so index 2 of 3 goes to 0.
    /// </summary>
    public virtual void NextWeapon()
    {
        if (LockWeaponSwap || TriggerIsLocked || EquippedWeapons.Count <= 1)
        {
            return;
        }

        _weaponIndex++;
        _weaponIndex %= EquippedWeapons.Count;
        EquipWeapon(EquippedWeapons[_weaponIndex]);
    }

    /// <summary>
    /// Wraps the other way, so index 0 of 3 goes to 2.
    /// </summary>
    public virtual void PreviousWeapon()
    {
        if (LockWeaponSwap || TriggerIsLocked || EquippedWeapons.Count <= 1)
        {
            return;
        }

        _weaponIndex--;
        _weaponIndex = _weaponIndex < 0 ? EquippedWeapons.Count - 1 : _weaponIndex;
        EquipWeapon(EquippedWeapons[_weaponIndex]);
    }
    
    /// <summary>
    /// Only weapons in the list move the index, so equipping melee, a grenade or a turret keeps the
    /// base weapon remembered.
    /// </summary>
    public void UpdateWeaponIndex(int slot)
    {
        if (EquippedWeapons.Contains(ActiveWeapons[slot]))
        {
            _weaponIndex = EquippedWeapons.IndexOf(ActiveWeapons[slot]);
        }
    }
    
    /// <summary>
    /// Does nothing on copies with a non-local owner. Weapons are compared by UniqueHash, and a
    /// locked trigger refuses the swap. The equip effect plays with the weapon's AudioCategory when
    /// it is 0 or more. The real swap happens in EquipWeaponAction when the slot-named RPC carrying
    /// the hash arrives.
    /// </summary>
    public void EquipWeapon(Weapon newWeapon, int slot = DEFAULT_WEAPON_SLOT)
    {
        if (HasOwner && !IsLocal)
        {
            return;
        }
        if (newWeapon == null)
        {
            LogWarningVerbose("Tried to equip null as weapon", true);
            return;
        }

        var oldWeapon = GetActiveWeapon(slot);
        if (oldWeapon && oldWeapon.UniqueHash == newWeapon.UniqueHash)
        {
            LogVerbose("Early out of weapon equip because it was already equipped: " + (oldWeapon == null ? "" : oldWeapon.name));
            return;
        } 

        if (TriggerIsLocked)
        {
            LogVerbose("No swapping weapons while the trigger is locked (should be because WAAAGH is triggered)");
            return;
        }

        if (OnEquipFX != null && OnEquipFX.HasContent())
        {
            int audioCategory = (int)newWeapon.AudioCategory;
            if (audioCategory >= 0)
            {
                OnEquipFX.SpawnFX(transform.position, transform.rotation, WeaponParameter, audioCategory);
            }
        }
        if (IsLocal)
        {
            RPCBuffered("RPCEquipWeapon_Slot_" + slot, newWeapon.UniqueHash);
        }
    }
    /// <summary>
    /// Sends only the hash; receivers resolve and instantiate the prefab themselves.
    /// </summary>
    public void InstantiateClassWeapon(Weapon weapon)
    {
        RPCBuffered(nameof(RPCEquipClassWeapon), weapon.UniqueHash);
    }
    //Makes sure this weapon can be unequipped only upon class swapping
    [PunRPC]
    protected void RPCEquipClassWeapon(int weaponHash)
    {
        var prefab = GGWPUNWeaponReferenceManager.GetWeaponObjectForHash(weaponHash);
        if (!prefab)
        {
            return;
        }
        EquippedClassWeapon =  Instantiate(prefab);
        EquippedClassWeapon.SetOwner(CoreEntity, DEFAULT_WEAPON_SLOT);
    }
    
    /// <summary>
    /// One receiver per slot, because the slot is carried in the RPC name rather than as an
    /// argument.
    /// </summary>
    [PunRPC]
    protected void RPCEquipWeapon_Slot_0(int weaponHash)
    {
        EquipWeapon_Internal(weaponHash, 0);
    }
    
    [PunRPC]
    protected void RPCEquipWeapon_Slot_1(int weaponHash)
    {
        EquipWeapon_Internal(weaponHash, 1);
    }
    
    [PunRPC]
    protected void RPCEquipWeapon_Slot_2(int weaponHash)
    {
        EquipWeapon_Internal(weaponHash, 2);
    }
    
    [PunRPC]
    protected void RPCEquipWeapon_Slot_3(int weaponHash)
    {
        EquipWeapon_Internal(weaponHash, 3);
    }
    
    [PunRPC]
    protected void RPCEquipWeapon_Slot_4(int weaponHash)
    {
        EquipWeapon_Internal(weaponHash, 4);
    }
    
    [PunRPC]
    protected void RPCEquipWeapon_Slot_5(int weaponHash)
    {
        EquipWeapon_Internal(weaponHash, 5);
    }

    /// <summary>
    /// Same rule as the other receivers. A queued entry carries the hash in its ShotsFired field,
    /// which HandleNextIncomingWeaponAction passes back as the hash.
    /// </summary>
    protected void EquipWeapon_Internal(int weaponHash, int slot)
    {
        if (HasOwner && Owner.IsLocal || _incomingWeaponActions.Count <= 0)
        {
            EquipWeaponAction(slot, weaponHash);
        }
        else
        {
            _incomingWeaponActions.Enqueue(new WeaponAction(WeaponActionType.EquipWeapon, slot, weaponHash));
        }
    }

    /// <summary>
    /// The ammo handler is only hooked on unowned or locally owned copies, since that handler can
    /// start reloads and end attack overrides.
    /// </summary>
    protected void LinkWeaponDelegates(Weapon weapon, int slot)
    {
        weapon.OnStartFiring += Internal_StartFireEvent;
        weapon.OnStopFiring += Internal_StopFireEvent;
        weapon.OnStartWantToFire += Internal_WantStartFireEvent;
        weapon.OnStopWantToFire += Internal_WantStopFireEvent;
        weapon.OnFire += Internal_FireEvent;
        if (!HasOwner || Owner.IsLocal)
        {
            weapon.OnChangeAmmoInClip += Internal_AmmoChangeEvent;
        }

        if (weapon is MeleeWeapon)
        {
            (weapon as MeleeWeapon).OnMeleeStart += Internal_MeleeStartedevent;
            (weapon as MeleeWeapon).OnMeleeStop += Internal_MeleeEndedevent;
        }

        weapon.OnStartReloading += Internal_StartReloadEvent;
        weapon.OnStopReloading += Internal_StopReloadEvent;
        weapon.OnLoopReloading += Internal_LoopReloadEvent;
        weapon.OnInterupt += Internal_InteruptReload;
        weapon.OnStartWantReload += Internal_StartWantReloadEvent;
        weapon.OnStopWantReload += Internal_StopWantReloadEvent;
        weapon.EquipWeapon(slot);
    }
    
    /// <summary>
    /// Mirrors LinkWeaponDelegates, with the same ammo condition so that subscriptions and removals
    /// match. The weapon is unequipped first.
    /// </summary>
    protected void UnlinkWeaponDelegates(Weapon weapon)
    {
        weapon.UnequipWeapon();
        weapon.OnStartFiring -= Internal_StartFireEvent;
        weapon.OnStopFiring -= Internal_StopFireEvent;
        weapon.OnStartWantToFire -= Internal_WantStartFireEvent;
        weapon.OnStopWantToFire -= Internal_WantStopFireEvent;
        weapon.OnFire -= Internal_FireEvent;
        if (!HasOwner || Owner.IsLocal)
        {
            weapon.OnChangeAmmoInClip -= Internal_AmmoChangeEvent;
        }

        if (weapon is MeleeWeapon)
        {
            (weapon as MeleeWeapon).OnMeleeStart -= Internal_MeleeStartedevent;
            (weapon as MeleeWeapon).OnMeleeStop -= Internal_MeleeEndedevent;
        }

        weapon.OnStartReloading -= Internal_StartReloadEvent;
        weapon.OnStopReloading -= Internal_StopReloadEvent;
        weapon.OnLoopReloading -= Internal_LoopReloadEvent;
        weapon.OnInterupt -= Internal_InteruptReload;
        weapon.OnStartWantReload -= Internal_StartWantReloadEvent;
        weapon.OnStopWantReload -= Internal_StopWantReloadEvent;
    }

    protected WeaponActionType GetNextIncomingWeaponActionType()
    {
        // Invalid stands for an empty queue.
        return _incomingWeaponActions.Count > 0 ? _incomingWeaponActions.Peek().ActionType : WeaponActionType.Invalid;
    }

    /// <summary>
    /// Drains the queue recursively and resets the current action to NullAction once it is empty.
    /// After starting a Firing action it stops draining when the queue is empty or the next entry
    /// is a StopFiring with a non-zero shot count, leaving that stop for CheckAndExecuteStopAction.
    /// </summary>
    protected void HandleNextIncomingWeaponAction()
    {
        if (_incomingWeaponActions.Count == 0)
        {
            _currentWeaponAction = WeaponAction.NullAction;
            return;
        }
        var nextAction = _incomingWeaponActions.Dequeue();
        switch (nextAction.ActionType)
        {
            case WeaponActionType.Firing:
                StartFiringAction(nextAction.Slot);
                if (_incomingWeaponActions.Count <= 0 || (_incomingWeaponActions.Peek().ActionType == WeaponActionType.StopFiring && _incomingWeaponActions.Peek().ShotsFired != 0))
                {
                    return;
                }
                break;
            case WeaponActionType.StopFiring:
                StopFiringAction(nextAction.Slot, nextAction.Forced);
                break;
            case WeaponActionType.DisableWeapon:
                DisableWeaponAction(nextAction.Slot, nextAction.Forced);
                break;
            case WeaponActionType.EquipWeapon:
                EquipWeaponAction(nextAction.Slot, nextAction.ShotsFired);
                break;
            case WeaponActionType.StartReloading:
                ReloadWeaponAction(nextAction.Slot);
                break;
            case WeaponActionType.UpdateWeaponModifier:
                UpdateWeaponModifierAction(nextAction.Slot, nextAction.FireRateMultiplier, nextAction.ReloadTimeMultiplier);
                break;
            case WeaponActionType.Invalid:
            default:
                break;
        }
        
        HandleNextIncomingWeaponAction();
    }

    /// <summary>
    /// Ignored while the weapon already wants to fire. Otherwise a new Firing action restarts the
    /// shot count.
    /// </summary>
    protected void StartFiringAction(int slot)
    {
        var activeWeapon = GetActiveWeapon(slot);
        if (activeWeapon && !WantsToFire(slot))
        {
            _currentWeaponAction = new WeaponAction(WeaponActionType.Firing, slot);
            activeWeapon.WantToStartFiring();
        }
    }

    protected void StopFiringAction(int slot, bool force)
    {
        var activeWeapon = GetActiveWeapon(slot);
        if (activeWeapon)
        {
            _currentWeaponAction = WeaponAction.NullAction;
            activeWeapon.WantToStopFiring(force);
        }
    }

    protected void DisableWeaponAction(int slot, bool disable)
    {
        var activeWeapon = GetActiveWeapon(slot);
        if (activeWeapon)
        {
            activeWeapon.SetWeaponDisabled(disable);
        }
    }

    /// <summary>
    /// Looks the hash up in the list, then the melee, projectile and class fields, and finally
    /// instantiates from the hash registry, returning on an unknown hash. A weapon locked while
    /// firing blocks the swap unless the new weapon's name contains "Waaagh". The swap unlinks and
    /// untags the old weapon, links and tags the new one, notifies subscribers, updates the index
    /// and reloads an empty auto-reload weapon.
    /// </summary>
    protected void EquipWeaponAction(int slot, int weaponHash)
    {
        var weaponToEquip = EquippedWeapons.Find(weapon => weapon.UniqueHash == weaponHash);
        if (weaponToEquip == null)
        {
            if (EquippedMeleeWeapon != null && weaponHash == EquippedMeleeWeapon.UniqueHash)
            {
                weaponToEquip = EquippedMeleeWeapon;
            }
            else if (EquippedPhysicsProjectiles != null && weaponHash == EquippedPhysicsProjectiles.UniqueHash)
            {
                weaponToEquip = EquippedPhysicsProjectiles;
            }
            else if (EquippedClassWeapon != null && weaponHash == EquippedClassWeapon.UniqueHash)
            {
                weaponToEquip = EquippedClassWeapon;
            } else
            {
                //This usually doesn't happen and is used for configuring weapons at runtime
                var prefab = GGWPUNWeaponReferenceManager.GetWeaponObjectForHash(weaponHash);
                if (!prefab)
                {
                    return;
                }
                weaponToEquip = Instantiate(prefab);
                weaponToEquip.SetOwner(CoreEntity, slot);
            }
        }


        var currentWeapon = GetActiveWeapon(slot);
        var oldWeapon = currentWeapon;
        if (currentWeapon)
        {
            if (currentWeapon.LockWeaponChangeWhileFiring && currentWeapon.IsFiring && !weaponToEquip.name.Contains("Waaagh"))
            {
                return;
            }
                
            UnlinkWeaponDelegates(currentWeapon);
            RemoveTag(currentWeapon.TagsToAddOnEquip);
        }
        
        ActiveWeapons[slot] = weaponToEquip;
        LinkWeaponDelegates(weaponToEquip, slot);
        AddTag(weaponToEquip.TagsToAddOnEquip);
        //Send a signal when we switch weapons. Used for updating weapon slots for mutant and character
        if (OnSwitchWeapons[slot] != null)
        {
            OnSwitchWeapons[slot](oldWeapon, weaponToEquip, slot);
        }
        
        UpdateWeaponIndex(slot);
     
        if (weaponToEquip.AutoReload && weaponToEquip.AmmoInClip == 0)
        {
            StartReloadingActiveWeapon(slot);
        }
    }

    protected void ReloadWeaponAction(int slot)
    {
        if (GetActiveWeapon(slot))
        {
            _currentWeaponAction = WeaponAction.NullAction;
            GetActiveWeapon(slot).WantToStartReload();
        }
    }

    /// <summary>
    /// Out-of-range slots and unbuilt modifiers are skipped, and negative multipliers are raised to
    /// 0.
    /// </summary>
    protected void UpdateWeaponModifierAction(int slot, float fireRateMultiplier, float reloadTimeMultiplier)
    {
        if (slot < 0 || slot >= CombinedWeaponModifiers.Length)
        {
            return;
        }

        if (CombinedWeaponModifiers[slot] != null)
        {
            CombinedWeaponModifiers[slot].FireRateMultiplier = Mathf.Clamp(fireRateMultiplier, 0, float.MaxValue);
            CombinedWeaponModifiers[slot].ReloadTimeMultiplier = Mathf.Clamp(reloadTimeMultiplier, 0, float.MaxValue);
        }
    }

    /// <summary>
    /// Called after each fire event. A StopFiring or StartReloading at the head of the queue runs
    /// once the counted shots reach its intended count, or when no action is in progress, and then
    /// the rest of the queue drains.
    /// </summary>
    protected void CheckAndExecuteStopAction()
    {
        var nextAction = GetNextIncomingWeaponActionType();
        if (nextAction == WeaponActionType.StopFiring || nextAction == WeaponActionType.StartReloading)
        {
            if (_currentWeaponAction.ShotsFired >= _incomingWeaponActions.Peek().ShotsFired || _currentWeaponAction.ActionType == WeaponActionType.Invalid)
            {
                var shootingAction =  _incomingWeaponActions.Dequeue();
                switch (shootingAction.ActionType)
                {
                    case WeaponActionType.StopFiring:
                    {
                        StopFiringAction(shootingAction.Slot, shootingAction.Forced);
                        break;
                    }
                    case WeaponActionType.StartReloading:
                    {
                        ReloadWeaponAction(shootingAction.Slot);
                        break;
                    }
                }
                HandleNextIncomingWeaponAction();
            }
        }
    }

    protected void Internal_StartFireEvent(int slot)
    {
        if (OnStartFiring[slot] != null)
        {
            OnStartFiring[slot]();
        }
    }

    /// <summary>
    /// After notifying, an empty weapon with a reserve value of 0 or more sends the slot back to
    /// the base weapon; a negative MaxAmmoOutsideOfClip skips this.
    /// </summary>
    protected void Internal_StopFireEvent(int slot)
    {
        if (OnStopFiring[slot] != null)
        {
            OnStopFiring[slot]();
        }
   
        var weapon = GetActiveWeapon(slot);
        if (weapon.TotalAmmoRemaining <= 0 && weapon.MaxAmmoOutsideOfClip >= 0)
        {
            EquipDefaultWeapon();
        }
    }

    /// <summary>
    /// The shot is counted before the check, so a queued stop intended after 3 shots runs on the
    /// third fire event.
    /// </summary>
    protected void Internal_FireEvent(int slot)
    {
        _currentWeaponAction.ShotsFired++;
        if (OnFire[slot] != null)
        {
            OnFire[slot]();
        }
        CheckAndExecuteStopAction();
    }

    protected void Internal_MeleeStartedevent(int slot)
    {
        if (OnMeleeStarted[slot] != null)
        {
            OnMeleeStarted[slot]();
        }
    }

    protected void Internal_MeleeEndedevent(int slot)
    {
        if (OnMeleeEnded[slot] != null)
        {
            OnMeleeEnded[slot]();
        }
    }

    protected void Internal_WantStartFireEvent(int slot)
    {
        if (OnStartWantFiring[slot] != null)
        {
            OnStartWantFiring[slot]();
        }
    }

    protected void Internal_WantStopFireEvent(int slot)
    {
        if (OnStopWantFiring[slot] != null)
        {
            OnStopWantFiring[slot]();
        }
    }

    protected void Internal_StartWantReloadEvent(int slot)
    {
        if (OnStartWantReload[slot] != null)
        {
            OnStartWantReload[slot]();
        }
    }

    protected void Internal_StopWantReloadEvent(int slot)
    {
        if (OnStopWantReload[slot] != null)
        {
            OnStopWantReload[slot]();
        }
    }

    protected void Internal_StartReloadEvent(int slot)
    {
        if (OnReloadStarted[slot] != null)
        {
            OnReloadStarted[slot]();
        }
    }

    protected void Internal_StopReloadEvent(int slot)
    {
        if (OnReloadStopped[slot] != null)
        {
            OnReloadStopped[slot]();
        }
    }

    protected void Internal_LoopReloadEvent(int slot)
    {
        if (OnReloadLooped[slot] != null)
        {
            OnReloadLooped[slot]();
        }
    }

    protected void Internal_InteruptReload(int slot)
    {
        if (OnInterupt[slot] != null)
        {
            OnInterupt[slot]();
        }
    }

    /// <summary>
    /// When ammo dropped or stayed the same and the clip is empty, a finite clip that gains ammo on
    /// reload starts reloading. Anything else, such as a weapon with AmmoGainPerReload of 0, ends
    /// the attack override instead.
    /// </summary>
    protected void Internal_AmmoChangeEvent(int ammoChange, int slot)
    {
        var weapon = GetActiveWeapon(slot);
        
        if (!weapon)
        {
            return;
        }
        
        if (OnAmmoChanged[slot] != null)
        {
            OnAmmoChanged[slot](ammoChange, slot);
        }

        if (ammoChange <= 0 && weapon.AmmoInClip <= 0)
        {
            if (!weapon.InfiniteClipSize && weapon.AmmoGainPerReload != 0)
            {
                StartReloadingActiveWeapon(slot);
            }
            else
            {
                FinishAttackOverride();
            }
        }
    }

    /// <summary>
    /// While firing, the intended count is the current shots plus one if the clip is empty. For
    /// example, 5 shots with an empty clip send 6, and 5 shots with ammo left send 5. When not
    /// firing it sends 0, which receivers run at once.
    /// </summary>
    public void StartReloadingActiveWeapon(int slot = 0)
    {
        var weapon = GetActiveWeapon(slot);
        
        if (!weapon)
        {
            return;
        }
        
        if (!IsReloading(slot) && !weapon.InfiniteClipSize && weapon.AmmoInClip < weapon.ClipSize && weapon.AmmoGainPerReload != 0)
        {
            var intendedShotsFired = _currentWeaponAction.ActionType == WeaponActionType.Firing ? _currentWeaponAction.ShotsFired + (weapon.AmmoInClip > 0 ? 0 : 1) : 0;
            RPC(nameof(RPCStartReload), slot, intendedShotsFired);
        }
    }

    /// <summary>
    /// Uses the same run-now-or-queue rule as RPCStopFiring.
    /// </summary>
    [PunRPC]
    protected void RPCStartReload(int slot, int intendedShotsFired)
    {
        if (HasOwner && Owner.IsLocal || (_incomingWeaponActions.Count <= 0 && (intendedShotsFired <= 0 || _currentWeaponAction.ActionType == WeaponActionType.Invalid || intendedShotsFired <= _currentWeaponAction.ShotsFired)))
        {
            ReloadWeaponAction(slot);
        }
        else
        {
            _incomingWeaponActions.Enqueue(new WeaponAction(WeaponActionType.StartReloading, slot, intendedShotsFired));
        }
    }

    /// <summary>
    /// A reload on slot 0 fires the interrupt delegate on every copy. The local copy then equips
    /// the base weapon's alternate weapon if it has one, or else the base weapon or the fallback,
    /// and fires. The trigger is locked last because EquipWeapon refuses swaps while it is locked.
    /// </summary>
    public virtual void StartWaaagh()
    {
        var currentWeapon = GetActiveWeapon(DEFAULT_WEAPON_SLOT);
        if (currentWeapon.IsReloading)
        {
            Internal_InteruptReload(DEFAULT_WEAPON_SLOT);
        }

        if (!IsLocal)
        {
            return;
        }

        if (_weaponIndex < EquippedWeapons.Count)
        {
            //Equip the weapon that was used to trigger WAAAGH
            if (EquippedWeapons[_weaponIndex].WAAAGHModeAlternateWeapon)
            {
                EquipWeapon(EquippedWeapons[_weaponIndex].WAAAGHModeAlternateWeapon);
            }
            else if (currentWeapon != EquippedWeapons[_weaponIndex])
            {
                EquipWeapon(EquippedWeapons[_weaponIndex]);
            }
        }
        else
        {
            EquipWeapon(FallBackToEquippedWeapon());
        }
        StartFiringWeapon(DEFAULT_WEAPON_SLOT);
        TriggerIsLocked = true;
    }

    /// <summary>
    /// Forces a stop directly on the slot 0 weapon without an RPC; reloading takes priority over
    /// firing.
    /// </summary>
    public void InterruptCurrentWeaponAction()
    {
        var activeWeapon = GetActiveWeapon(DEFAULT_WEAPON_SLOT);
        if (activeWeapon.IsReloading)
        {
            activeWeapon.WantToStopReload(true);
        }
        else if (activeWeapon.IsFiring)
        {
            activeWeapon.WantToStopFiring(true);
        }
    }
    
    /// <summary>
    /// The lock is cleared before equipping because EquipWeapon refuses swaps while it is locked.
    /// </summary>
    public void StopWaaagh()
    {
        TriggerIsLocked = false;
        if (IsLocal)
        {
            EquipWeapon(FallBackToEquippedWeapon());
        }
    }

    /// <summary>
    /// Each slot's set is emptied and recalculated, which sends one RPC per slot.
    /// </summary>
    public void ClearAllWeaponModifiers()
    {
        if (_currentWeaponModifiers == null)
        {
            Debug.LogWarning("There's no weapon modifier list to clear");
            return;
        }

        InitCurrentWeaponModifiers();
        for (var i = 0; i < MAX_ACTIVE_WEAPONS; i++)
        {
            // The six sets are created above if no add or remove has made them yet.
            _currentWeaponModifiers[i].Clear();
            RecalculateWeaponModifier(i);
        }
    }

    /// <summary>
    /// The HashSet ignores a modifier that is already present, but the slot is recalculated either
    /// way.
    /// </summary>
    public void AddWeaponModifier(WeaponModifier mod, int slot)
    {
        InitCurrentWeaponModifiers();
        
        _currentWeaponModifiers[slot].Add(mod);
        RecalculateWeaponModifier(slot);
    }

    /// <summary>
    /// Builds the six sets only while the list is still empty.
    /// </summary>
    protected void InitCurrentWeaponModifiers()
    {
        if (_currentWeaponModifiers.Count <= 0)
        {
            for (var i = 0; i < MAX_ACTIVE_WEAPONS; i++)
            {
                _currentWeaponModifiers.Add(new HashSet<WeaponModifier>());
            }
        }
    }

    public void RemoveWeaponModifier(WeaponModifier mod, int slot)
    {
        InitCurrentWeaponModifiers();
        if (_currentWeaponModifiers[slot].Remove(mod))
        {
            RecalculateWeaponModifier(slot);
        }
        else
        {
            Debug.LogWarning("Tried to remove a weapon modifier but it failed");
        }
    }
    
    /// <summary>
    /// Totals are additive: each modifier adds its offset from 1 to whatever Reset leaves. For
    /// example, fire-rate modifiers of 1.2 and 1.3 add 0.5 rather than multiplying. The result is
    /// then broadcast.
    /// </summary>
    public void RecalculateWeaponModifier(int slot)
    {
        CombinedWeaponModifiers[slot].Reset();
        foreach (var weaponModifier in _currentWeaponModifiers[slot])
        {
            CombinedWeaponModifiers[slot].FireRateMultiplier += (weaponModifier.FireRateMultiplier - 1.0f);
            CombinedWeaponModifiers[slot].ReloadTimeMultiplier += (weaponModifier.ReloadTimeMultiplier - 1.0f);
        }
        RPC(nameof(RPCUpdateCombinedWeaponModifier), CombinedWeaponModifiers[slot].FireRateMultiplier, CombinedWeaponModifiers[slot].ReloadTimeMultiplier, slot);
    }

    /// <summary>
    /// Queued entries carry both floats so they apply in order with the other actions.
    /// </summary>
    [PunRPC]
    protected void RPCUpdateCombinedWeaponModifier(float fireRateMultiplier, float reloadTimeMultiplier, int slot)
    {
        if (HasOwner && Owner.IsLocal || _incomingWeaponActions.Count <= 0)
        {
            UpdateWeaponModifierAction(slot, fireRateMultiplier, reloadTimeMultiplier);
        }
        else
        {
            _incomingWeaponActions.Enqueue(new WeaponAction(WeaponActionType.UpdateWeaponModifier, fireRateMultiplier, reloadTimeMultiplier, slot));
        }
    }

    #endregion

    /// <summary>
    /// OnDestroy clears the buffered equip RPCs. Then the slots, lock, index, modifier sets, queue,
    /// current action and every delegate array are reset. EquippedWeapons and the dedicated weapon
    /// fields stay, and melee weapons in the list get their collision proxies set again a frame
    /// later.
    /// </summary>
    public override void ResetForReuse()
    {
        base.ResetForReuse();
        OnDestroy();
        ActiveWeapons = new Weapon[MAX_ACTIVE_WEAPONS];
        TriggerIsLocked = false;
        _weaponIndex = 0;
        _currentWeaponModifiers = new List<HashSet<WeaponModifier>>(MAX_ACTIVE_WEAPONS);
        _incomingWeaponActions = new Queue<WeaponAction>();
        _currentWeaponAction = WeaponAction.NullAction;

        OnAmmoChanged = new Weapon.OnChangeAmmoEvent[MAX_ACTIVE_WEAPONS];
        OnSwitchWeapons = new OnSwitchWeaponsEvent[MAX_ACTIVE_WEAPONS];

        //These ones are used to set the weapon manager in its own state
        OnStartWantReload = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnStopWantReload = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnReloadStarted = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnReloadStopped = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnReloadLooped = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnInterupt = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];

        OnStartFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnStopFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnStartWantFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnStopWantFiring = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnFire = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];

        OnMeleeStarted = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];
        OnMeleeEnded = new OnWeaponEvent[MAX_ACTIVE_WEAPONS];

        for (var i = 0; i < EquippedWeapons.Count; i++)
        {
            if (EquippedWeapons[i] is MeleeWeapon)
            {
                CoroutineAssistant.AssistCoroutine(DelayedSpawnProxies(i));                    
            }
        }
    }
    
    /// <summary>
    /// Waits one frame, then re-initialises the child MeleeCollisionHandler and swaps in the list
    /// weapon at this index.
    /// </summary>
    private IEnumerator DelayedSpawnProxies(int slot)
    {
        yield return null;
        var meleeCollisionHandler = GetComponentInChildren<MeleeCollisionHandler>();
        if (meleeCollisionHandler)
        {
            meleeCollisionHandler.ForceInit();
            meleeCollisionHandler.ForceSwap(EquippedWeapons[slot], slot);
        }
    }

    
    /// <summary>
    /// Clears the buffered RPCs whose names EquipWeapon builds for each slot.
    /// </summary>
    protected virtual void OnDestroy()
    {
        for (int i = 0; i < MAX_ACTIVE_WEAPONS; ++i)
        {
            ClearBufferedRPC("RPCEquipWeapon_Slot_" + i);
        }
    }

    protected void OnDrawGizmos()
    {
        GetActiveWeapon(DEFAULT_WEAPON_SLOT)?.OnDrawGizmos();
    }
}
