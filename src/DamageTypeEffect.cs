/*
 * Base ScriptableObject for a damage-type status effect on a CoreEntity, with hooks that
 * subclasses override. Initialize binds the owner and subscribes to its death. IncomingDamage then
 * feeds BuildEffect, which sums hits inside a sliding TimeStartThreshold window and calls
 * StartEffect once the sum reaches DamageStartThreshold. StartEffect adds the tags and spawns the
 * visual effect on the owner. EndEffect, also reached through OnDeath, removes the visual effect
 * with a delay, clears the tags, unsubscribes, raises EffectEnded and destroys this instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One recorded hit, holding its Time.time and its absolute damage, kept for the build-up window.
/// </summary>
public struct DamageOnTime
{
    public float TimeStamp;
    public float Damage;

    public DamageOnTime(float time, float damage)
    {
        TimeStamp = time;
        Damage = damage;
    }
}

// Example:
// https://forum.unity.com/threads/simple-c-event-system-game-events.864029/
public class DamageTypeEffect : ScriptableObject
{
    public delegate void EffectEvent(DamageTypeEffect effect);
    /// <summary>
    /// EffectEnded fires from EndEffect; EffectSwitchedState is raised by subclasses when the
    /// effect changes mode.
    /// </summary>
    public EffectEvent EffectEnded;
    public EffectEvent EffectSwitchedState;
    
    public float TimeToKeepVFXAfterDeath = 3f;
    [Tooltip("DamageStartTreshold (damage) done within TimeStartTreshold (time in seconds) will initiate damage over time")]
    public float DamageStartThreshold = 10f;
    [Tooltip("DamageStartTreshold (damage) done within TimeStartTreshold (time in seconds) will initiate damage over time")]
    public float TimeStartThreshold = 2f;
    public EDamageType DamageType;
    public FXDescription VisualEffect;
    public EntityTag TagsToAddOnEffectStart;

    /// <summary>
    /// When set, BuildEffect ignores damage, so the effect can only begin through a direct
    /// StartEffect call.
    /// </summary>
    [SerializeField] protected bool _immune;
    [HideInInspector] public bool EffectStarted = false;
    /// <summary>
    /// Set only in OnDeath, before EffectEnded is raised, so listeners can tell a death from a
    /// normal end.
    /// </summary>
    public bool EndedByDeath { get; protected set; } = false;
    
    protected float _damageDuringBuild = -1f;
    protected List<DamageOnTime> _damageOverTime = new List<DamageOnTime>();
    protected GameObject _activeVisualEffect;
    protected CoreEntity _owner;
    /// <summary>
    /// Weapon hash of the most recent hit; subclasses pass it on when they deal their own damage.
    /// </summary>
    protected int _lastDamageWeaponHash = -1;

    public virtual void Initialize(CoreEntity owner)
    {
        _owner = owner;
        // Subscribing here lets a death end the effect even before it has started building.
        _owner.HealthComponent.OnDeathEvent += OnDeath;
    }

    public virtual void StartEffect()
    {
        EffectStarted = true;
        // The effect is placed at the aiming sense position when the owner aims, and otherwise at
        // its pivot.
        Vector2 pos = _owner.HasAimingComponent ? _owner.AimingComponent.SensePosition : _owner.PivotPosition;
        if (_activeVisualEffect)
        {
            Debug.LogWarning("Tried to init new vfx in an object that still exists, destroying the old one + creating a new one");
            Destroy(_activeVisualEffect);
        }

        _owner.EntityTag.AddTag(TagsToAddOnEffectStart);
        
        // Parented to the owner so it moves with it; the handle is kept for later removal.
        VisualEffect.SpawnFX(pos, Quaternion.identity, out _activeVisualEffect, _owner.transform);
    }

    public virtual void UpdateEffect()
    {
    }

    public virtual void SwitchEffectState()
    {
    }

    public virtual void IncomingDamage(TakeDamageDescription description)
    {
        _lastDamageWeaponHash = description.Damage.DamageWeaponHash;
        // Once the effect has started, damage no longer builds; subclasses decide what further
        // hits do.
        if (!EffectStarted)
        {
            BuildEffect(description.Damage.Damage);
        }
    }

    public virtual void BuildEffect(float damage)
    {
        if (_immune)
        {
            return;
        }

        // Abs counts negative amounts the same as positive ones toward the threshold.
        damage = Mathf.Abs(damage);
        _damageOverTime.Add(new DamageOnTime(Time.time, damage));

        // Drops hits older than TimeStartThreshold seconds.
        int count = _damageOverTime.RemoveAll(damageOnTime => (damageOnTime.TimeStamp + TimeStartThreshold) < Time.time);
        // If anything expired, the sum is rebuilt from what remains; otherwise the new hit is
        // simply added. Example: with thresholds 10 and 2, hits of 6 at t=0 and 6 at t=3 expire
        // the first, so the sum is 6 and nothing starts.
        if (count > 0)
        {
            _damageDuringBuild = 0;
            foreach (DamageOnTime dOT in _damageOverTime)
            {
                _damageDuringBuild += dOT.Damage;
            }
        }
        else
        {
            _damageDuringBuild += damage;
        }

        if (_damageDuringBuild >= DamageStartThreshold)
        {
            StartEffect();
        }
    }

    public virtual void OnDeath(HealthComponent healthComp, CoreEntity source = null, EDamageType killingDamageType = EDamageType.EDT_Physical)
    {
        if (_activeVisualEffect)
        {
            // The lingering effect follows the ragdoll's first bone; with no ragdoll,
            // SetParent(null) moves it to the scene root.
            _activeVisualEffect.transform.SetParent(GetRagdollConnectionTransform());
        }

        EndedByDeath = true;
        EndEffect();
    }

    public virtual void EndEffect()
    {
        RemoveVisualEffect();
        EffectStarted = false;
        EffectEnded?.Invoke(this);
        _owner.EntityTag.RemoveTag(TagsToAddOnEffectStart);
            
        _owner.HealthComponent.OnDeathEvent -= OnDeath;
        
        // Destroying the asset runs OnDestroy, which leaves the VFX to the delay set in
        // RemoveVisualEffect.
        Destroy(this);
    }

    #region End Scenarios

    protected void RemoveVisualEffect()
    {
        //FX can live longer than effect, if killed. I.E. effect already removed (scriptableobject), but particles linger a bit after death
        //This is intentional by design: The last hit killed them, which should keep the particles alive after death
        if (_activeVisualEffect)
        {
            Destroy(_activeVisualEffect, TimeToKeepVFXAfterDeath);
            _activeVisualEffect = null;
        }
    }

    protected Transform GetRagdollConnectionTransform()
    {
        // Returns the first child of the ragdoll root, or null when there is no ragdoll or its
        // root has no children.
        CustomSkeletonRagdoll ragdoll = _owner.GetComponentInChildren<CustomSkeletonRagdoll>();
        if (ragdoll && ragdoll.RagdollRoot && ragdoll.RagdollRoot.childCount > 0)
        {
            return ragdoll.RagdollRoot.GetChild(0);
        }

        return null;
    }

    #endregion

    public void OnDestroy()
    {
        Destroy(_activeVisualEffect);
    }
}
