/*
 * Tracks an entity's health, energy shield and armor, and keeps them in step across the network
 * through Photon RPCs. Damage usually arrives from a proxy through TakeDamage, which scales it and
 * passes RPCDealDamage to Command. On the local instance, armor and then shield absorb the hit
 * before RPCHandleDamage lowers health. When health drops from positive to zero locally, OnDeath
 * either spends a spare health bar by refilling health, or waits to the end of the frame and sends
 * RPCDeath. A coroutine refills the shield in chunks after a delay that restarts on each hit or
 * shield loss, and registered proxies are shown or hidden with the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Serialization;

public class HealthComponent : EntitySubComponent
{
    public delegate void OnArmorValueChanged(HealthComponent context, CoreEntity source, int previousArmor, int newArmor);

    public delegate void OnDepletedHealthBarEvent(HealthComponent context, int barsRemaining);

    public delegate void OnEntityDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType);

    public delegate void OnHealthValueChanged(HealthComponent context, CoreEntity source, float previousHealth,
        float newHealth);

    public delegate void OnInitEvent();

    public delegate void OnShieldValueChanged(HealthComponent context, CoreEntity source, float previousShield,
        float newShield);

    public delegate void OnTakeDamage(TakeDamageDescription takeDamageDescription);

    /// <summary>
    /// Per-damage-type multiplier applied in TakeDamage, with every type starting at 1.
    /// </summary>
    public DamageTypeModifierDictionary DamageTakenMultipliers =
        SerializableEnumDictionary<EDamageType, float>.New<DamageTypeModifierDictionary>(1f);


    /// <summary>
    ///     Serialized fields
    /// </summary>
    [Header("Health settings")] [FormerlySerializedAs("MaxHealth")]
    public float _baseMaxHealth = 100f;

    /// <summary>
    /// Each bar beyond the first refills health to maximum once when health is depleted: with 3,
    /// the entity dies on the third depletion.
    /// </summary>
    public int HealthBarCount = 1;

    /// <summary>
    /// Fraction added per extra player. With base 100, three players and 1.4, MaxHealth becomes 100
    /// + 100 * 2 * 0.4 = 180.
    /// </summary>
    [HideInInspectorIfNot("ScaleMaxHealthBasedOnPlayers")]
    public float MaxHealthScalePerAdditionalPlayer = 1.4f;

    public float DamageMultiplier = 1f;
    public bool TargetableByPlayerTesla = true;

    /// <summary>
    /// Seconds of no hits before the shield starts refilling; ResetEnergyShieldRegenTimer restarts
    /// this wait.
    /// </summary>
    [Header("Shield settings")] public float TimeUntilShieldRegenStartsAfterHit = 5f;

    /// <summary>
    /// Seconds between chunks; zero or less, like a chunk size of zero or less, stops regeneration
    /// from starting.
    /// </summary>
    public float ShieldChunkRegenTime = 1f;

    public float ShieldChunkSize = 20f;

    [FormerlySerializedAs("MaxShieldHealth")]
    public float _baseMaxShieldHealth = 100f;

    /// <summary>
    /// While this cooldown runs after armor is hit, ConsumeArmor absorbs every hit whole, even once
    /// armor has reached zero.
    /// </summary>
    public float TimeBetweenArmorDamage = 2f;

    [Header("Prototype settings")] public bool DestroyOnDeath = false;

    /// <summary>
    /// Makes RPCDeath ignore normal deaths; only a Kill still raises the death event.
    /// </summary>
    public bool DoNotDieWhenHealthDepleted = false;

    [Header("Settings")] public bool IsInvincible;

    /// <summary>
    /// TakeDamage drops any hit that arrives without a proxy.
    /// </summary>
    public bool OnlyTakeDamageThroughProxys;


    /// <summary>
    ///     Events
    /// </summary>
    [Header("Events")] public OnHealthValueChanged OnHealthChangedEvent;

    public OnTakeDamage OnTakeDamageEvent;

    public OnShieldValueChanged OnShieldChangedEvent;

    public OnArmorValueChanged OnArmorValueChangedEvent;

    public OnEntityDeath OnDeathEvent;
    /// <summary>
    /// Raised with the number of bars left after one is spent and health is refilled.
    /// </summary>
    public OnDepletedHealthBarEvent OnDepletedHealthBar;

    /// <summary>
    /// Raised at the end of PreStartClient; proxies that wake earlier subscribe here to set up
    /// their shield state.
    /// </summary>
    public OnInitEvent OnInit;

    /// <summary>
    /// Fraction of MaxHealth at or below which ManageTags adds LowHealthTag; 0.2 of 100 gives a
    /// threshold of 20.
    /// </summary>
    [RangeAttribute(0f, 1f)] [Tooltip("Below this portion will trigger the LowHealthTag")]
    public float LowHealthPortion = 0.2f;

    public bool ScaleMaxHealthBasedOnPlayers = false;

    public bool OverrideStartingShieldHealth = false;
    /// <summary>
    /// Scaled by player count in the same way as the maximum shield, but not clamped to it here.
    /// </summary>
    public float StartingShieldHealth = 100f;

    /// <summary>
    /// While above zero, each hit that does not ignore armor removes its ArmorDamage and is
    /// absorbed entirely.
    /// </summary>
    [Header("Armor settings")] public int ArmorValue = 0;

    [Header("Tags")]
    /// <summary>
    ///     Tags Management variables
    /// </summary>
    [Tooltip("Tag to apply when health is lower than LowHealthPortion")]
    public EntityTag LowHealthTag;

    [Tooltip("Tag to apply when health is full")]
    public EntityTag FullHealthTag;

    /// <summary>
    /// Filled by RegisterProxy and emptied by UnregisterProxy; OnHide and OnReveal toggle every
    /// entry.
    /// </summary>
    [NonSerialized] public HashSet<HealthComponentProxy> HealthComponentProxies = new HashSet<HealthComponentProxy>();

    /// <summary>
    ///     properties
    /// </summary>
    public float MaxHealth { get; protected set; }

    public float MaxShieldHealth { get; protected set; }

    public bool Initialized { get; protected set; }

    public float CurrentHealth { get; protected set; }

    public float CurrentShieldHealth { get; protected set; }

    /// <summary>
    /// Owner of the latest damage source whose owner differs from this component's owner.
    /// </summary>
    public ZENMERENPlayer LastPlayerHit { get; protected set; }

    public Vector2 LastDamageForce { get; protected set; }

    public HealthComponentProxy LastDamagedProxy { get; protected set; }

    /// <summary>
    ///     used variables
    /// </summary>
    protected float _timeTillShieldRegen;

    /// <summary>
    /// Time.time until which ConsumeArmor absorbs hits without touching armor.
    /// </summary>
    protected float _timeTillNextArmorDamage = 0f;

    /// <summary>
    /// Held so that a new regeneration run can stop the previous one first.
    /// </summary>
    protected Coroutine _shieldHealthRegenerationRoutine;

    /// <summary>
    /// Spare bars left; starts at HealthBarCount - 1.
    /// </summary>
    protected int _healthBarsRemaining;

    public bool CanTakeDamage => !IsInvincible;

    protected override void PreStartClient()
    {
        // Works out maxima and starting values, then tags, then marks itself initialized and
        // raises OnInit, so OnInit subscribers see final values.
        base.PreStartClient();

        /// Setup Health
        MaxHealth = _baseMaxHealth;

        /// Scale health based on number of players
        if (ScaleMaxHealthBasedOnPlayers)
            MaxHealth += (_baseMaxHealth * (GameManager.PlayerCount - 1)) * (MaxHealthScalePerAdditionalPlayer - 1f);

        /// Setup starting percentile
        CurrentHealth = MaxHealth;

        /// Setup Shield
        MaxShieldHealth = _baseMaxShieldHealth;

        /// Scale shield based on number of players
        if (ScaleMaxHealthBasedOnPlayers)
            MaxShieldHealth += (_baseMaxShieldHealth * (GameManager.PlayerCount - 1)) * (MaxHealthScalePerAdditionalPlayer - 1f);

        // Starting shield gets the same player scaling as the maximum, for example 50 with three
        // players at 1.4 becomes 50 + 50 * 2 * 0.4 = 90.
        if (OverrideStartingShieldHealth)
            CurrentShieldHealth = StartingShieldHealth + (ScaleMaxHealthBasedOnPlayers ? (StartingShieldHealth * (GameManager.PlayerCount - 1)) * (MaxHealthScalePerAdditionalPlayer - 1f) : 0f);
        else
            CurrentShieldHealth = MaxShieldHealth;

        _healthBarsRemaining = HealthBarCount-1;

        // Proxies follow the entity's visibility through these hooks.
        CoreEntity.OnEntityHide += (_) => OnHide();
        CoreEntity.OnEntityReveal += (_) => OnReveal();

        // Initial call for any states within a level layout that has a default tag before deploy is instantiated
        ManageTags(0f);

        // Set before OnInit runs so handlers and late proxies can rely on it.
        Initialized = true;

        OnInit?.Invoke();
    }

    protected override void PreStartAuthority()
    {
        // Only the authority restarts regeneration: any damage, or any drop in shield, resets the
        // wait; a rise, such as a regenerated chunk, does not.
        base.PreStartAuthority();

        OnTakeDamageEvent += _ => ResetEnergyShieldRegenTimer();
        OnShieldChangedEvent += (_, __, previousShield, newShield) =>
        {
            if (newShield < previousShield)
                ResetEnergyShieldRegenTimer();
        };
    }

    protected void ResetEnergyShieldRegenTimer()
    {
        // Stopping first means the delay always counts from the latest hit rather than the first.
        if (_shieldHealthRegenerationRoutine != null)
            StopCoroutine(_shieldHealthRegenerationRoutine);

        if (ShieldChunkRegenTime > 0f && ShieldChunkSize > 0f)
            _shieldHealthRegenerationRoutine = StartCoroutine(GenerateShieldHealth());
    }

    private IEnumerator GenerateShieldHealth()
    {
        // Only the local instance sends shield changes, so remote copies stop here.
        if (!IsLocal)
            yield break;

        yield return new WaitForSeconds(TimeUntilShieldRegenStartsAfterHit);

        // Adds one chunk per interval until full; RPCChangeShieldValue clamps the last chunk. With
        // max 100, shield 30, chunk 20 and interval 1, shield reaches 50, 70, 90, then 100.
        while (CurrentShieldHealth < MaxShieldHealth)
        {
            RegenerateShield(ShieldChunkSize);

            yield return new WaitForSeconds(ShieldChunkRegenTime);
        }
    }


    public void TakeDamage(DamageDescription damage, CoreEntity source, HealthComponentProxy hitProxy, Vector2 force)
    {
        /// Dont damage if already zero, can happen when shooting with multi bullets
        if (CurrentHealth <= 0f)
            return;

        /// We only want to take damage through proxys (a healthbar collider), no direct contact with the main collider.
        if (OnlyTakeDamageThroughProxys && !hitProxy)
            return;

        DamageDescription damageDescription = new DamageDescription(damage);

        // Type and component multipliers apply first, so 10 damage with a type multiplier of 1.5
        // and DamageMultiplier 2 becomes 30.
        damageDescription.Damage = damageDescription.Damage *
                                   HealthComponent.DamageTakenMultipliers[damage.DamageType] * DamageMultiplier;

        /// Damage multipliers
        if (source != null)
        {
            // The dealt-damage broadcast gets the incoming amount, before any multiplier here.
            source.BroadcastOnDealtDamage(CoreEntity, damage.DamageType, damage.DamageWeaponHash, damage.Damage);

            /// Don't apply difficulty based multipliers if damage is owned by a player
            if (!source.HasOwner)
            {
                damageDescription.Damage *=
                    ZENMERENGlobalSettings.GetTeamDamageMultiplier(source.EntityTeam, this.CoreEntity.EntityTeam);
                damageDescription.Damage *=
                    ZENMERENGlobalSettings.GetDifficultyMultiplier(source.EntityTeam, this.CoreEntity.EntityTeam);
            }
        }

        Command("RPCDealDamage", damageDescription, source, hitProxy, force);
    }

    [PunRPC]
    private void RPCDealDamage(DamageDescription damage, CoreEntity damageSource, HealthComponentProxy hitProxy, Vector2 force)
    {
        // Only the local, vulnerable instance resolves the hit; armor is checked before shield,
        // and either one absorbing the hit ends processing.
        if (!(CanTakeDamage) || !IsLocal)
            return;

        if (ConsumeArmor(ref damage, damageSource))
            return;

        if (ConsumeEnergyShield(ref damage, damageSource))
            return;

        /// Do not use a command here as the damage is already broadcasted before
        RPC("RPCHandleDamage", damage, damageSource, hitProxy, force);
    }

    protected bool ConsumeArmor(ref DamageDescription damage, CoreEntity source)
    {
        // Returns true when the hit is fully absorbed; IgnoreArmor skips both the cooldown and the
        // armor.
        if (damage.IgnoreArmor)
            return false;

        /// Cant consume armor
        if (_timeTillNextArmorDamage > Time.time)
            return true;

        if (ArmorValue > 0)
        {
            // Starts the cooldown. With ArmorValue 1 and a 2 second cooldown, a hit at time 0
            // removes the armor, hits before time 2 are absorbed, and later hits pass through.
            _timeTillNextArmorDamage = Time.time + TimeBetweenArmorDamage;

            /// Change armor
            RPC("RPCChangeArmorValue", -damage.ArmorDamage, source);

            return true;
        }

        return false;
    }

    protected bool ConsumeEnergyShield(ref DamageDescription damage, CoreEntity source)
    {
        if (CurrentShieldHealth <= 0f || damage.IgnoreEnergyShield)
            return false;

        // The shield takes at most what it has. With shield 30, 50 damage leaves 20 for health and
        // returns false; 20 damage empties into the shield and returns true.
        float damageToShield = Mathf.Min(CurrentShieldHealth, Mathf.Abs(damage.Damage));

        /// Do not use a command here as the damage is already broadcasted before
        RPC("RPCChangeShieldValue", -damageToShield, source);

        damage.Damage -= damageToShield;

        return damage.Damage <= 0f;
    }

    public void ChangeHealth(float delta)
    {
        // Pass null as source so is treated as system damage
        RPC("RPCChangeHealthValue", delta, null);
    }

    /// <summary>
    /// The delta is taken from this instance's CurrentHealth when the call is made.
    /// </summary>
    public void SetHealth(float newHealth)
    {
        // Pass null as source so is treated as system damage
        RPC("RPCChangeHealthValue", newHealth - CurrentHealth, null);
    }

    public void RegenerateHealth(float value, CoreEntity entity = null)
    {
        RPC("RPCChangeHealthValue", value, entity);
    }

    public void HealToFull()
    {
        // Clamping in RPCChangeHealthValue turns any positive amount of this size into full
        // health.
        RegenerateHealth(MaxHealth);
    }

    public void RegenerateShield(float value)
    {
        RPC("RPCChangeShieldValue", value, null);
    }

    public void RegenerateArmor(int amount)
    {
        RPC("RPCChangeArmorValue", amount, null);
    }

    /// <summary>
    /// Kill the entity
    /// </summary>
    /// <param name="killingDamagetype"></param>
    public void Kill(EDamageType killingDamagetype = EDamageType.EDT_Physical) => RPC(nameof(RPCKill), killingDamagetype);
    [PunRPC]
    protected void RPCKill(EDamageType killingDamagetype)
    {
        /// 'Kill' the health component
        float previousHealth = CurrentHealth;
        CurrentHealth = 0f;

        /// Inform systems that health was changed
        OnTakeDamageEvent?.Invoke(new TakeDamageDescription()
        {
            Context = this,
            PreviousHealth = previousHealth,
            NewHealth = CurrentHealth,
            Damage = new DamageDescription()
            {
                DamageType = killingDamagetype
            }
        });
        OnHealthChangedEvent?.Invoke(this, null, previousHealth, CurrentHealth);

        /// Only authority will process death
        if (!IsLocal || !(MaxHealth <= 0f || previousHealth > 0f || DoNotDieWhenHealthDepleted))
            return;

        if (CurrentHealth <= 0f)
        {
            // Reset remaining health bars count to zero
            _healthBarsRemaining = 0;
            OnDeath(null, true, killingDamagetype);
        }
    }

    protected void OnHide()
    {
        foreach(var proxy in HealthComponentProxies)
        {
            // Skips proxies whose objects were destroyed but are still in the set.
            if(proxy)
            {
                proxy.gameObject.SetActive(false);
            }
        }

    }

    protected void OnReveal()
    {
        foreach (var proxy in HealthComponentProxies)
        {
            if (proxy)
            {
                proxy.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Ids start at 1, and each new proxy takes the highest registered id + 1. Removing a proxy
    /// other than the one with the highest id leaves a gap in the ids.
    /// </summary>
    public void RegisterProxy(HealthComponentProxy newProxy)
    {
        if (HealthComponentProxies.Count > 0)
        {
            // With ids 1, 2 and 3 registered and 2 removed, the next proxy gets 4.
            newProxy.ProxyId = HealthComponentProxies.Max(proxy => proxy.ProxyId) + 1;
        }
        else
        {
            newProxy.ProxyId = 1;
        }

        HealthComponentProxies.Add(newProxy);
    }

    public void UnregisterProxy(HealthComponentProxy newProxy)
    {
        HealthComponentProxies.Remove(newProxy);
    }

    public HealthComponentProxy GetHealthProxyById(int id)
    {
        // Returns null when no registered proxy has the id.
        return HealthComponentProxies.FirstOrDefault(proxy => proxy.ProxyId == id);
    }

    public override void ResetForReuse()
    {
        // Clears every event subscriber, including proxy handlers and the authority's regeneration
        // hooks, so they must subscribe again. Health and shield stay at zero; PreStartClient is
        // what sets them to their maxima.
        base.ResetForReuse();

        OnHealthChangedEvent = null;
        OnTakeDamageEvent = null;
        OnShieldChangedEvent = null;
        OnArmorValueChangedEvent = null;
        OnDeathEvent = null;
        OnDepletedHealthBar = null;

        CurrentHealth = 0f;
        CurrentShieldHealth = 0f;
        LastPlayerHit = null;
        LastDamageForce = Vector2.zero;
        LastDamagedProxy = null;

        _timeTillShieldRegen = 0f;
        _timeTillNextArmorDamage = 0f;

        _healthBarsRemaining = 0;

        if (_shieldHealthRegenerationRoutine != null)
        {
            StopCoroutine(_shieldHealthRegenerationRoutine);
            _shieldHealthRegenerationRoutine = null;
        }
    }
    protected void OnDeath(CoreEntity deathSource = null, bool killCommand = false, EDamageType killingDamageType = EDamageType.EDT_Physical, int killingWeaponHash = -1)
    {
        // A spare bar refills health instead of dying: SetHealth sends MaxHealth minus the current
        // zero.
        if (_healthBarsRemaining > 0)
        {
            _healthBarsRemaining--;
            OnDepletedHealthBar?.Invoke(this, _healthBarsRemaining);
            SetHealth(MaxHealth);
            return;
        }

        // While a cutscene plays, death is not sent at all.
        if (!Cutscenes.IsPlaying)
        {
            StartCoroutine(DelayDeathToEndOfFrame(deathSource, killCommand, killingDamageType, killingWeaponHash));
        }
        
    }

    private IEnumerator DelayDeathToEndOfFrame(CoreEntity deathSource,bool killCommand,EDamageType killingDamageType, int killingWeaponHash)
    {
        // Waiting lets the rest of this frame's processing finish before death is broadcast.
        yield return new WaitForEndOfFrame();
        RPC("RPCDeath", deathSource, killCommand,killingDamageType, killingWeaponHash);
    }

    [PunRPC]
    private void RPCDeath(CoreEntity deathSource, bool kill, EDamageType killingDamageType, int killingWeaponHash)
    {
        // Kill requests pass this check; normal deaths stop here when the entity must not die.
        if (DoNotDieWhenHealthDepleted && !kill)
            return;

        OnDeathEvent?.Invoke(this, deathSource, killingDamageType);

        // Only the source's local instance reports the kill, so it is counted once.
        if (deathSource && deathSource.IsLocal)
            deathSource.BroadcastOnKill(CoreEntity, killingWeaponHash);

        if (DestroyOnDeath && IsLocal)
            /// Destroy by either the pool or by Photon
            NetworkedDestroy();
    }

    [PunRPC]
    private void RPCChangeHealthValue(float diff, CoreEntity changeSource)
    {
        float previousHealth = CurrentHealth;
        // Clamped to 0..MaxHealth: 90 + 30 with maximum 100 gives 100.
        CurrentHealth = Mathf.Clamp(CurrentHealth + diff, 0f, MaxHealth);

        ManageTags(previousHealth);
        OnHealthChangedEvent?.Invoke(this, changeSource, previousHealth, CurrentHealth);

        // Death fires only on the drop from positive to zero, so further changes at zero do not
        // repeat it.
        if (IsLocal && previousHealth > 0f && CurrentHealth <= 0f)
            OnDeath(changeSource);
    }

    [PunRPC]
    private void RPCHandleDamage(DamageDescription damage, CoreEntity damageSource, HealthComponentProxy hitComponentProxy, Vector2 force)
    {
        float previousHealth = CurrentHealth;
        // Negating the absolute value means any damage amount lowers health.
        float diff = -Mathf.Abs(damage.Damage);

        CurrentHealth = Mathf.Clamp(CurrentHealth + diff, 0f, MaxHealth);
        LastDamageForce = force;
        LastDamagedProxy = hitComponentProxy;

        TakeDamageDescription takeDamageDescription = new TakeDamageDescription()
        {
            Context = this,
            Source = damageSource,
            PreviousHealth = previousHealth,
            NewHealth = CurrentHealth,
            Damage = damage,
            Proxy = hitComponentProxy,
            Force = force
        };

        ManageTags(previousHealth);
        OnTakeDamageEvent?.Invoke(takeDamageDescription);
        OnHealthChangedEvent?.Invoke(this, damageSource, previousHealth, CurrentHealth);

        // Hits from sources with the same owner leave LastPlayerHit unchanged.
        if (damageSource && damageSource.Owner && damageSource.Owner != Owner)
            LastPlayerHit = damageSource.Owner;

        if (IsLocal && previousHealth > 0f && CurrentHealth <= 0f)
            OnDeath(damageSource, false, damage.DamageType, damage.DamageWeaponHash);
    }

    [PunRPC]
    private void RPCChangeShieldValue(float diff, CoreEntity damageSource)
    {
        float previousShield = (CurrentShieldHealth);
        // Clamped to 0..MaxShieldHealth.
        CurrentShieldHealth = Mathf.Clamp(CurrentShieldHealth + diff, 0f, MaxShieldHealth);

        OnShieldChangedEvent?.Invoke(this, damageSource, previousShield, CurrentShieldHealth);
    }

    [PunRPC]
    private void RPCChangeArmorValue(int diff, CoreEntity damageSource)
    {
        int previousArmor = (ArmorValue);
        // Armor has a floor of zero and no upper bound.
        ArmorValue = Mathf.Max(ArmorValue + diff, 0);

        OnArmorValueChangedEvent?.Invoke(this, damageSource, previousArmor, ArmorValue);
    }

    /// <summary>
    ///     Changes all tags that need it
    /// </summary>
    /// <param name="oldHealth"></param>
    private void ManageTags(float oldHealth)
    {
        // Tags change only when health crosses a threshold. With max 100 and portion 0.2, going
        // from 25 to 15 adds LowHealthTag and going from 15 to 25 removes it. The first call from
        // PreStartClient, with old health 0, removes LowHealthTag and adds FullHealthTag.
        var lowHealthValue = MaxHealth * LowHealthPortion;

        if (CurrentHealth <= lowHealthValue && oldHealth > lowHealthValue)
            CoreEntity.EntityTag.AddTag(LowHealthTag);
        else if (oldHealth <= lowHealthValue && CurrentHealth > lowHealthValue)
            CoreEntity.EntityTag.RemoveTag(LowHealthTag);

        if (Mathf.Approximately(CurrentHealth, MaxHealth) && oldHealth < MaxHealth)
            CoreEntity.EntityTag.AddTag(FullHealthTag);
        else if (Mathf.Approximately(oldHealth, MaxHealth) && CurrentHealth < MaxHealth)
            CoreEntity.EntityTag.RemoveTag(FullHealthTag);
    }

    public virtual void SetInvincibility(bool invincible)
    {
        IsInvincible = invincible;
    }

    /// make health component invulnerable for a certain amount of time
    public virtual void BeInvulnerable(float time)
    {
        StartCoroutine(DoInvincibleForTime(time));
    }

    protected IEnumerator DoInvincibleForTime(float time)
    {
        SetInvincibility(true);
        yield return new WaitForSeconds(time);
        SetInvincibility(false);
    }
}
