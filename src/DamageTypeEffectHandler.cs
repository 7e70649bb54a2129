using Photon.Pun;
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Handles per-entity status effects, one instance per damage type, created from the template
/// assets in TypeEffectDictionary and kept in sync across owners by RPC.
/// </summary>
[RequireComponent(typeof(HealthComponent))]
[DisallowMultipleComponent]
public class DamageTypeEffectHandler : EntitySubComponent
{
    [Serializable]
    public class DamageTypeEffectDictionary : SerializableEnumDictionary<EDamageType, DamageTypeEffect>
    { }
    public delegate void OnInitializeTypeEffect(DamageTypeEffect effect);
    public OnInitializeTypeEffect OnEffectStart = null;

    public DamageTypeEffectDictionary TypeEffectDictionary = DamageTypeEffectDictionary.New<DamageTypeEffectDictionary>();

    public PlayMakerFSM TargetFSMtoReplaceTemplate = null;

    public PlayMakerFSM FSMToReplace { get; set; }
    public PlayMakerFSM PanicFSM { get; set; }

    protected List<DamageTypeEffect> _activeEffects = new List<DamageTypeEffect>();

    /// <summary>
    /// Pools the visual effects and, for entities without an owner, adds one disabled panic FSM
    /// from the first damage-over-time template that has one.
    /// </summary>
    protected override void PreStartClient()
    {
        base.PreStartClient();
        foreach (KeyValuePair<EDamageType, DamageTypeEffect> entry in TypeEffectDictionary)
        {
            if (entry.Value)
            {
                if (entry.Value.VisualEffect != null)
                {
                    entry.Value.VisualEffect.PregenerateVFX(20);
                }

                if (PanicFSM == null && !CoreEntity.HasOwner)
                {
                    DamageOverTimeEffect dotEffect = entry.Value as DamageOverTimeEffect;
                    if (dotEffect != null && dotEffect.PanicTemplate != null)
                    {
                        PanicFSM = gameObject.AddComponent<PlayMakerFSM>();
                        PanicFSM.enabled = false;
                        PanicFSM.SetFsmTemplate(dotEffect.PanicTemplate);
                        // Returns after the first panic FSM is added, so any later entries are not
                        // pregenerated.
                        return;
                    }
                }
            }
        }
    }

    protected override void StartClient()
    {
        base.StartClient();

        // Falls back to the first PlayMakerFSM on this object when none is assigned.
        if (!TargetFSMtoReplaceTemplate)
        {
            TargetFSMtoReplaceTemplate = GetComponent<PlayMakerFSM>();
        }
        FSMToReplace = TargetFSMtoReplaceTemplate;

        // Only the local copy listens to damage, and other copies follow through the RPCs below.
        if (IsLocal)
        {
            HealthComponent.OnTakeDamageEvent += HandleDamageTypeEffects;
        }
    }

    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();
        // UpdateEffect can end an effect and remove it from this list, which would break the
        // enumeration.
        foreach (DamageTypeEffect effect in _activeEffects)
        {
            effect.UpdateEffect();
            if (!_activeEffects.Contains(effect))
            {
                //This effects list was modified. Break and wait until next update to update the next effect
                break;
            }
        }
    }
    /// <summary>
    /// Sends damage to the active effect of the same type, or creates one if none exists yet.
    /// </summary>
    protected void HandleDamageTypeEffects(TakeDamageDescription description)
    {
        EDamageType damageType = description.Damage.DamageType;

        foreach (DamageTypeEffect effect in _activeEffects)
        {
            if (effect.DamageType == damageType)
            {
                bool preStartState = effect.EffectStarted;
                effect.IncomingDamage(description);

                if (effect.EffectStarted != preStartState) //Effect changed states
                {
                    OnEffectStart?.Invoke(effect);
                    // Only a change in started state is broadcast, so repeated hits on a running
                    // effect send no RPC.
                    RPCOther("RPCStartEffect", damageType);
                }

                //We would rather have an entity go back to their original state, than have one where they can still be in an effect
                //So, if a valid effect is found to apply the damage to, just quit here
                return;
            }
        }

        //If DamageDesc is None, CreateEffect will add the effect to active effects, but it won't start
        CreateEffect(damageType, description);
    }

    /// <summary>
    /// Creates an effect from the template, adds it to the active list, and applies the damage when
    /// the description is not None.
    /// </summary>
    public DamageTypeEffect CreateEffect(EDamageType damageType, TakeDamageDescription damageDesc)
    {
        if (TypeEffectDictionary[damageType] != null)
        {
            // Instantiate gives each entity its own copy, so runtime fields are not written into
            // the shared asset.
            DamageTypeEffect newEffect = Instantiate(TypeEffectDictionary[damageType]);
            newEffect.Initialize(CoreEntity);

            newEffect.EffectEnded += CleanUpEffect;
            newEffect.EffectSwitchedState += SwitchEffectState;

            _activeEffects.Add(newEffect);
            if (!damageDesc.IsNone)
            {
                bool preStartState = newEffect.EffectStarted;
                newEffect.IncomingDamage(damageDesc);

                if (newEffect.EffectStarted != preStartState) //Effect changed states
                {
                    OnEffectStart?.Invoke(newEffect);
                    RPCOther("RPCStartEffect", damageType);
                }
            }

            return newEffect;
        }

        return null;
    }

    /// <summary>
    /// This overload is used by RPC receivers. It does not subscribe to EffectSwitchedState, so
    /// remote copies never send the switch RPC back.
    /// </summary>
    public DamageTypeEffect CreateEffect(EDamageType damageType)
    {
        if (TypeEffectDictionary[damageType] != null)
        {
            DamageTypeEffect newEffect = Instantiate(TypeEffectDictionary[damageType]);
            newEffect.Initialize(CoreEntity);

            newEffect.EffectEnded += CleanUpEffect;

            _activeEffects.Add(newEffect);

            return newEffect;
        }

        return null;
    }

    protected void CleanUpEffect(DamageTypeEffect effect)
    {
        if (effect)
        {
            // Effects ended by death are skipped here, and remote copies are not IsLocal, so no
            // RPC echoes back.
            if (IsLocal && !effect.EndedByDeath) //Taken care of
            {
                //Send an RPC to other owners to destroy this effect as well
                RPCOther("RPCEndEffect", effect.DamageType);
            }

            _activeEffects.Remove(effect);
        }
    }

    /// <summary>
    /// Get whether an effect with the given type is active
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool IsEffectActive(EDamageType type)
    {
        DamageTypeEffect effect = _activeEffects.Find((DamageTypeEffect effect) => { return effect.DamageType == type; });
        return effect && effect.EffectStarted;
    }

    public void EndAllStatusEffects()
    {
        // A copy is iterated because EndEffect fires EffectEnded, which removes the effect from
        // _activeEffects.
        List<DamageTypeEffect> allEffectsToEnd = new List<DamageTypeEffect>(_activeEffects);
        foreach(DamageTypeEffect effect in allEffectsToEnd)
        {
            if(effect)
            {
                effect.EndEffect();
            }
        }

        _activeEffects.Clear();
    }

    public void SwitchEffectState(DamageTypeEffect effect)
    {
        if (effect)
        {
            //Send an RPC to other owners to switch this effect's state on their side as well
            RPCOther("RPCSwitchEffectState", effect.DamageType);
        }
    }

    #region RPC Methods

    /// <summary>
    /// RPC Method for switching an effect state started somewhere else
    /// </summary>
    /// <param name="damageType"></param>
    [PunRPC]
    public void RPCSwitchEffectState(EDamageType damageType)
    {
        foreach (DamageTypeEffect effect in _activeEffects)
        {
            if (effect.DamageType == damageType)
            {
                effect.SwitchEffectState();
                return;
            }
        }
    }

    /// <summary>
    /// RPC Method for starting an effect that was started somewhere else
    /// </summary>
    /// <param name="damageType"></param>
    [PunRPC]
    public void RPCStartEffect(EDamageType damageType)
    {
        DamageTypeEffect effect = null;
        // Reuses an existing effect of this type, or creates an unstarted one, so a remote start
        // always has something to start.
        foreach (DamageTypeEffect e in _activeEffects)
        {
            if (e.DamageType == damageType)
            {
                effect = e;
                break;
            }
        }

        if (effect == null)
        {
            effect = CreateEffect(damageType);
        }

        if (effect != null)
        {
            effect.StartEffect();
        }
    }

    /// <summary>
    /// RPC Method for ending an effect that has ended on another owner
    /// </summary>
    /// <param name="damageType"></param>
    [PunRPC]
    public void RPCEndEffect(EDamageType damageType)
    {
        foreach (DamageTypeEffect effect in _activeEffects)
        {
            if (effect.DamageType == damageType)
            {
                //Only do something if this owner still doesn't agree it's dead
                effect.EndEffect();
                return;
            }
        }
    }

    #endregion

    /// <summary>
    /// Pooled entities drop subscribers and effects, and get their original FSM back if a panic FSM
    /// took its place.
    /// </summary>
    public override void ResetForReuse()
    {
        base.ResetForReuse();

        OnEffectStart = null;

        _activeEffects.Clear();

        if (PanicFSM)
        {
            PanicFSM.enabled = false;
            if (TargetFSMtoReplaceTemplate)
            {
                TargetFSMtoReplaceTemplate.enabled = true;
            }
            FSMToReplace = TargetFSMtoReplaceTemplate;
        }
    }

    protected void OnValidate()
    {
        if (!TargetFSMtoReplaceTemplate)
        {
            TargetFSMtoReplaceTemplate = GetComponent<PlayMakerFSM>();
        }
    }

    private void OnDestroy()
    {
        if (HealthComponent)
        {
            HealthComponent.OnTakeDamageEvent -= HandleDamageTypeEffects;
        }
    }
}
