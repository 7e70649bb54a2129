/*
 * Chooses and plays character voice lines in response to gameplay events. StartClient subscribes
 * handlers on the weapon, health, damage-effect, entity, WAAAGH and movement components, and each
 * handler calls TryPlayVoiceLine with an event and entity tags. FillVoiceLineList filters
 * VoiceLines by event, key-group tags, the shared wait time and chance; a weighted roll then picks
 * one line and GetKey picks a key from it. RPCPlayVoiceLine runs over the network or locally and
 * creates an FMOD event instance, whose programmer sound VoiceEventCallback resolves from that
 * key. The static AudioManager voice time and lock stack throttle lines across all components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AOT;
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Sound = FMOD.Sound;

public class VoiceComponent : EntitySubComponent
{
    [Header("Voice information")]
    public float MinTimeBetweenRandomVoiceLine = 15;
    public float MaxTimeBetweenRandomVoiceLine = 75;
    /// <summary>
    /// This is the pool searched for every event. SwapWeapon appends and removes weapon-specific
    /// lines here, and networked plays address lines by their index in this list, so the receiving
    /// peer resolves that index against its own copy.
    /// </summary>
    public List<VoiceLine> VoiceLines = new List<VoiceLine>();
    [HideInInspector]
    public List<VoiceLine> TempVoiceLines = new List<VoiceLine>();
    /// <summary>
    /// -1 means there is no previous key group. GetKey steers away from this id so the same group
    /// doesn't play twice in a row.
    /// </summary>
    protected int _prevKeyGroup = -1;
    protected float _eligibleTimeForNextRandomVoiceLine;
    /// <summary>
    /// Each FillVoiceLineList call rebuilds this list, and the weighted roll in TryPlayVoiceLine
    /// reads it right away. _sumOfWeights holds the total Weight of these lines.
    /// </summary>
    private List<VoiceLine> _currentValidVoiceLines;
    private float _sumOfWeights;
    protected VoiceLine _activeVoiceLine;
    /// <summary>
    /// Handle to the most recently started instance. It is kept after release() so that a later
    /// line or a death can still stop it.
    /// </summary>
    private FMOD.Studio.EventInstance _activeInstance;
    protected VoiceLine _prevVoiceLine;
    /// <summary>
    /// Held in a field so the delegate passed to FMOD through setCallback stays referenced for as
    /// long as the component lives.
    /// </summary>
    protected FMOD.Studio.EVENT_CALLBACK _voiceCallback;
    /// <summary>
    /// The weapon whose specific lines are currently merged into VoiceLines. ResetForReuse uses it
    /// to remove them again.
    /// </summary>
    private Weapon _voiceLinesWeapon;

    protected override void StartClient()
    {
        base.StartClient();
        
        // The delegate is created only once and then reused across pool reuse cycles.
        if (_voiceCallback == null)
        {
            _voiceCallback = VoiceEventCallback;
        }
        
        // The list must exist before any handler fires. ResetForReuse sets it to null, so
        // StartClient has to run again before the component is reused.
        _currentValidVoiceLines = new List<VoiceLine>();

        if (HasWeaponManagerComponent)
        {
            // Merges the current weapon's lines at start. Because oldWeapon is null here, no
            // weapon-swap line plays.
            SwapWeapon(null,WeaponManagerComponent.GetActiveWeapon(0),0);
            WeaponManagerComponent.OnSwitchWeapons[0] += SwapWeapon;
            WeaponManagerComponent.OnReloadStarted[0] += ReloadWeapon;
        }

        if (HasHealthComponent)
        {
            HealthComponent.OnTakeDamageEvent += TakeDamageEvent;
            HealthComponent.OnDeathEvent += OnDeathEvent;
        }

        if (HasDamageEffectHandler)
        {
            DamageEffectHandlerComponent.OnEffectStart += TypeEffectCreation;
        }

        CoreEntity.OnKill += OnKillEvent;
        CoreEntity.OnDealtDamage += OnDealDamageEvent;
        CoreEntity.OnEnteredEntityTrigger += OnPickup;
        
        
        if (HasWaaaghComponent)
        {
            WaaaghComponent.OnWaaaghStart += OnWaaaghEvent;
        }

        if (HasMovementController)
        {
            MovementController.OnShoulderBash += OnDash;
        }
    }
    
    protected bool IsTimeToPlayVoiceLine(VoiceLine line)
    {
        // True once the shared eligibility time has passed, or during the wait if the line has
        // IgnoreWaitTime set. Example: a line with WaitTimeAfterEffect 2 starts and sets
        // eligibility 2 s ahead, and within those 2 s only IgnoreWaitTime lines pass.
        return AudioManager.EligibleForVoiceTime < DateTime.Now || (AudioManager.EligibleForVoiceTime > DateTime.Now
            && line.IgnoreWaitTime);
    }
    /// <summary>
    /// Collects every line that may answer the event into _currentValidVoiceLines and returns
    /// whether any qualified. Forced calls skip the lock-stack check and the wait time. They also
    /// skip the chance roll when the line allows it.
    /// </summary>
    protected bool FillVoiceLineList(VoiceEvents voiceEvent, bool force,
        EntityTag sourceTag, EntityTag targetTag, EntityTag contextTag)
    {
        _currentValidVoiceLines.Clear();
        _sumOfWeights = 0;

        if (!force)
        {
            // The lock stack is pushed while a programmer sound exists, so an unforced event stays
            // silent while any voice sound is loaded.
            if (AudioManager.VoiceLockedStack.Count > 0)
            {
                return false;
            }
        }
        
        foreach (VoiceLine line in VoiceLines)
        {

            if (line == null)
            {
                continue;
            }
            
            if (!line.SelectedEvents.Contains((int) voiceEvent))
            {
                continue;
            }
            
            // Besides filtering, this call fills the line's cached valid key groups, which GetKey
            // reads later in TryPlayVoiceLine. The same tags must therefore reach both.
            if (!line.HasValidKeyGroup(sourceTag, targetTag, contextTag))
            {
                continue;
            }

            // Only networked lines honour the shared wait time; local lines ignore it.
            if (!force && line.Networked)
            {
                if (!IsTimeToPlayVoiceLine(line))
                {
                    continue;
                }
            }
            
            if (!(line.ForceOverridesChance && force))
            {
                // Chance runs from 0 to 1. With 0.1, a roll above 10 on the 0 to 100 range drops
                // the line, so it survives roughly one time in ten.
                if((Random.Range(0f, 100f) > line.Chance * 100))
                {
                    continue;
                }

            }
            
            _currentValidVoiceLines.Add(line);
            _sumOfWeights += line.Weight;
        }

        if (_currentValidVoiceLines.Count <= 0)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Picks one valid line by weight and a key from it. A networked line is then played on every
    /// client through an RPC, and a local line only on this object.
    /// </summary>
    protected void TryPlayVoiceLine(VoiceEvents voiceEvent, bool force, bool stopPrevInstance, EntityTag sourceTag = null, EntityTag targetTag = null, EntityTag contextTag = null)
    {
        if (!FillVoiceLineList(voiceEvent, force, sourceTag, targetTag, contextTag))
        {
            return;
        }
        
        VoiceLine selection = null;
        // The int overload excludes its upper bound, and the cast drops fractional weight.
        // Example: weights 1, 1 and 2 give a sum of 4 and a roll from 0 to 3. A roll of 2 fails
        // 2<1 and becomes 1, fails 1<1 and becomes 0, then selects the third line because 0<2.
        float chosen = Random.Range(0, (int)_sumOfWeights);
        foreach (VoiceLine line in _currentValidVoiceLines)
        {
            if (chosen < line.Weight)
            {
                // On a remote copy, a networked line is passed over but its weight is still
                // subtracted. The roll can then run past every line and leave selection null.
                if (line.Networked && IsLocal || !line.Networked)
                {
                    selection = line;
                    break;
                }
            }
            chosen -= line.Weight;
        }
        
        if(selection == null)
        {
            LogErrorVerbose("No voice lines was selected, when " + _currentValidVoiceLines.Count + " were valid, out of " + VoiceLines.Count + " total voicelines");
            return;
        }

        if (selection.KeyGroupList.Count <= 0 && selection.Networked)
        {
            LogErrorVerbose("No keys assigned to selected voice line: " + selection.ClipReference);
            return;
        }

        if (selection.Networked && !IsLocal)
        {
            LogVerbose("Tried to play a networked line from a non local source");
            return;
        }

        int keyGroupId = -1;
        // Skips the key group played last. keyGroupId comes back as -1 when every valid group has
        // that id.
        string key = selection.GetKey(_prevKeyGroup, out keyGroupId);
        if (keyGroupId < 0)
        {
            LogVerbose("No free key to use");
            return;
        }
        
        if (selection.Networked)
        {
            // The RPC target is called by name, so this string must match the PunRPC method. Peers
            // receive the list index and key group rather than the line itself.
            RPC("RPCPlayVoiceLine", key, stopPrevInstance, VoiceLines.IndexOf(selection), keyGroupId);
        }
        else
        {
            RPCPlayVoiceLine(key, stopPrevInstance, VoiceLines.IndexOf(selection), keyGroupId);
        }       
    }

    private void ForceStopPreviousVoiceline()
    {
        // Stops only a real, non-virtual instance; a virtual or invalid handle is left alone.
        if(_activeInstance.isVirtual(out bool isVirtual) == FMOD.RESULT.OK && !isVirtual && _activeInstance.isValid())
        {
            _activeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            // Releasing after the stop lets FMOD free the instance once its fade-out ends.
            _activeInstance.release();
        }
    }

    /// <summary>
    /// Plays a line given its index and key. The arguments may come from a remote peer, so the
    /// index and key are checked against this component's own VoiceLines before anything is
    /// created.
    /// </summary>
    [PunRPC]
    protected void RPCPlayVoiceLine(string key, bool stopPrevInstance, int voiceLineId, int keyGroupId)
    {
        if (voiceLineId < 0 || voiceLineId >= VoiceLines.Count)
        {
            return;
        }

        VoiceLine selection = VoiceLines[voiceLineId];

        if (selection == null || !IsKeyOfVoiceLine(selection, key, keyGroupId))
        {
            return;
        }

        if (!AudioManager.IsValidEvent(selection.ClipReference))
        {
            return;
        }
        bool isVirtual = true;
        FMOD.RESULT virtualResult = _activeInstance.isVirtual(out isVirtual);

        // Networked lines leave the previous instance playing unless the caller asked to stop it.
        // Local lines always cut it off.
        if(stopPrevInstance || !selection.Networked)
        {
            if (virtualResult == FMOD.RESULT.OK && !isVirtual)
            {
                _activeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _activeInstance.release();
            }
        }

        FMOD.Studio.EventInstance newInstance = FMODUnity.RuntimeManager.CreateInstance(selection.ClipReference);

        // The key is pinned and its handle stored as user data so the static callback can read it.
        // The handle is freed when the instance reports DESTROYED.
        GCHandle stringHandle = GCHandle.Alloc(key, GCHandleType.Pinned);
        newInstance.setUserData(GCHandle.ToIntPtr(stringHandle));
        // Registering for ALL callback types makes the callback receive programmer-sound creation
        // and destruction as well as the final DESTROYED.
        newInstance.setCallback(_voiceCallback, FMOD.Studio.EVENT_CALLBACK_TYPE.ALL);

        CustomSkeletonRagdoll ragdoll = AnimationComponent?.SkeletonRagdoll;
        Transform transformToAttach;
        
        // When a ragdoll root exists, the sound attaches to it so it follows the ragdoll;
        // otherwise it attaches to this transform.
        if (ragdoll)
        {
            Transform ragdollroot = ragdoll.RagdollRoot;
            
            transformToAttach = ragdollroot ? ragdollroot : transform;
        }
        else
        {
            transformToAttach = transform;
        }
        
        newInstance.set3DAttributes(transformToAttach.To3DAttributes());
        RuntimeManager.AttachInstanceToGameObject(newInstance, transformToAttach,
            transformToAttach.GetComponent<Rigidbody2D>());
        
        newInstance.start();
        // Releasing right after start lets FMOD destroy the instance once it finishes. The handle
        // can still be used to stop it until then.
        newInstance.release();
        _activeInstance = newInstance;
        _prevVoiceLine = selection;
        _prevKeyGroup = keyGroupId;
        // Sets the shared eligibility time for every component, measured from the start of this
        // line. For example, WaitTimeAfterEffect 2 blocks unforced networked lines without
        // IgnoreWaitTime for 2 s.
        AudioManager.SetVoiceTime(DateTime.Now.AddSeconds(selection.WaitTimeAfterEffect));
    }

    /// <summary>
    /// Accepts a key only if it is Prefix followed by an integer inside one of the line's groups
    /// with the given id. Example: with Prefix Vox_ and key Vox_12, a group with id 3 spanning 10
    /// to 15 matches for keyGroupId 3. The separate StartNumber test lets a group whose EndNumber
    /// is still -1 accept its StartNumber.
    /// </summary>
    private static bool IsKeyOfVoiceLine(VoiceLine line, string key, int keyGroupId)
    {
        string prefix = line.Prefix ?? "";
        if (key == null || !key.StartsWith(prefix, StringComparison.Ordinal))
        {
            return false;
        }

        if (!int.TryParse(key.Substring(prefix.Length), out int keyId))
        {
            return false;
        }

        foreach (VoiceLineKeyGroup group in line.KeyGroupList)
        {
            if (group != null && group.KeyGroupID == keyGroupId &&
                (keyId == group.StartNumber || (keyId >= group.StartNumber && keyId <= group.EndNumber)))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Replaces the previous weapon's specific lines in VoiceLines with the new weapon's and
    /// records the new weapon. No swap line plays on the first equip or when switching into the old
    /// weapon's WAAAGH alternate.
    /// </summary>
    protected void SwapWeapon(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        if (oldWeapon != null)
        {
            // Lines are matched by reference, so only the exact entries the old weapon added are
            // removed.
            VoiceLines.RemoveAll((voiceLine) =>
                oldWeapon.WeaponAnimations.WeaponSpecificVoiceLines.Contains(voiceLine)
            );
        }

        if (newWeapon != null)
        {
            VoiceLines.AddRange(newWeapon.WeaponAnimations.WeaponSpecificVoiceLines);

            if (oldWeapon != null && newWeapon.WAAAGHModeAlternateWeapon != oldWeapon)
            {
                LogEvent(VoiceEvents.WeaponSwap);
                TryPlayVoiceLine(VoiceEvents.WeaponSwap, false, false, newWeapon.Owner.EntityTag);
            }
        }
        _voiceLinesWeapon = newWeapon;
    }
    
    protected void ReloadWeapon()
    {
        LogEvent(VoiceEvents.Reload);
        TryPlayVoiceLine(VoiceEvents.Reload, false, false, CoreEntity.EntityTag);
    }
    
    public void TypeEffectCreation(DamageTypeEffect effect)
    {
        // Only fire effects trigger a voice line.
        if (effect.DamageType == EDamageType.EDT_Fire)
        {
            LogEvent(VoiceEvents.ActiveTypeEffect);
            TryPlayVoiceLine(VoiceEvents.ActiveTypeEffect, false, false, CoreEntity.EntityTag);
        }
    }
    
    public void TakeDamageEvent(TakeDamageDescription description)
    {
        LogEvent(VoiceEvents.TakeDamage);
        TryPlayVoiceLine(VoiceEvents.TakeDamage, false, false, CoreEntity.EntityTag, description.Source?.EntityTag);
    }
    
    public void OnKillEvent(CoreEntity context, CoreEntity killedEntity, int killedWeaponHash)
    {
        LogEvent(VoiceEvents.Kill);
        // The killer's tag becomes the source and the victim's tag the target.
        TryPlayVoiceLine(VoiceEvents.Kill, false, false, context.EntityTag, killedEntity.EntityTag);
    }
    
    public void OnDealDamageEvent(CoreEntity sourceEntity, CoreEntity hitEntity, EDamageType damageType,
        int weaponHash, float amount)
    {
        LogEvent(VoiceEvents.DealDamage);
        TryPlayVoiceLine(VoiceEvents.DealDamage, false, false, sourceEntity.EntityTag, hitEntity.EntityTag);
    }
    
    public void OnWaaaghEvent(WAAAGHComponent waaaghComponent)
    {
        LogEvent(VoiceEvents.Waaagh);
        // Forced and stopping the previous instance, so a WAAAGH line can play even while the lock
        // stack or the wait time blocks other lines.
        TryPlayVoiceLine(VoiceEvents.Waaagh, true, true, CoreEntity.EntityTag);
    }
    
    public void OnDeathEvent(HealthComponent context, CoreEntity killer, EDamageType killingDamageType)
    {
        LogEvent(VoiceEvents.Death);
        // Stops the current line first, then forces a death line that also cuts off anything still
        // playing.
        ForceStopPreviousVoiceline();
        TryPlayVoiceLine(VoiceEvents.Death, true, true, CoreEntity.EntityTag, killer?.EntityTag);
    }
    
    public void OnAlertEvent()
    {
        LogEvent(VoiceEvents.Alert);
        TryPlayVoiceLine(VoiceEvents.Alert, false, false, CoreEntity.EntityTag);
    }
    
    public void OnDash()
    {
        LogEvent(VoiceEvents.Dash);
        TryPlayVoiceLine(VoiceEvents.Dash, false, false, CoreEntity.EntityTag);

    }
    
    public void OnPickup(CoreEntity enteredEntity, EntityTag triggerTag)
    {
        LogEvent(VoiceEvents.Pickup);
        TryPlayVoiceLine(VoiceEvents.Pickup, false, false, enteredEntity.EntityTag, triggerTag);
    }

    /// <summary>
    /// Plays any line matching the given line's OnEvents value, not necessarily the line passed in.
    /// The call is forced and cuts off the current line.
    /// </summary>
    public void PlayEvent(VoiceLine line)
    {
        LogEvent(line.OnEvents);
        ForceStopPreviousVoiceline();
        TryPlayVoiceLine(line.OnEvents,true, true, CoreEntity.EntityTag);
    }
    
    public void OnCheer()
    {
        LogEvent(VoiceEvents.Cheer);
        // The call is forced, but the current line keeps playing unless the selected line is
        // local.
        TryPlayVoiceLine(VoiceEvents.Cheer, true, false, CoreEntity.EntityTag);
    }

    /// <summary>
    /// The method is static and marked for native invocation so FMOD can call it on AOT platforms.
    /// It recovers the key from the instance's user data.
    /// </summary>
    [MonoPInvokeCallback(typeof(FMOD.Studio.EVENT_CALLBACK))]
    protected static FMOD.RESULT VoiceEventCallback(FMOD.Studio.EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
    {
        FMOD.Studio.EventInstance instance = new FMOD.Studio.EventInstance(instancePtr);
        instance.getUserData(out IntPtr stringPtr);
        System.Runtime.InteropServices.GCHandle stringHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(stringPtr);
        string key = stringHandle.Target as string;

        switch (type)
        {
            case FMOD.Studio.EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND:
                {
                    FMOD.MODE soundMode = FMOD.MODE.LOOP_NORMAL | FMOD.MODE.CREATECOMPRESSEDSAMPLE | FMOD.MODE.ACCURATETIME | FMOD.MODE.NONBLOCKING;
                    FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES parameters = (FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES));
                    // A key containing a dot is treated as a file path under StreamingAssets. Any
                    // other key is looked up in the loaded audio tables through getSoundInfo.
                    if (key.Contains("."))
                    {
                        FMOD.Sound sound;

                        FMOD.RESULT result = FMODUnity.RuntimeManager.CoreSystem.createSound
                            (Application.streamingAssetsPath + "/" + key, soundMode, out sound);

                        if (result != FMOD.RESULT.OK)
                        {
                            break;
                        }

                        parameters.sound = sound.handle;
                        // -1 means the whole sound is used rather than a subsound.
                        parameters.subsoundIndex = -1;
                        Marshal.StructureToPtr(parameters, parameterPtr, false);

                    }
                    else
                    {
                        FMOD.Studio.SOUND_INFO soundInfo;

                        FMOD.RESULT result = FMODUnity.RuntimeManager.StudioSystem.getSoundInfo(key, out soundInfo);
                        if (result != FMOD.RESULT.OK)
                        {
                            break;
                        }
                        FMOD.Sound sound;
                        result = FMODUnity.RuntimeManager.CoreSystem.createSound
                            (soundInfo.name_or_data, soundMode | soundInfo.mode, ref soundInfo.exinfo, out sound);

                        if (result != FMOD.RESULT.OK)
                        {
                            break;
                        }

                        parameters.sound = sound.handle;
                        // A table entry can point at a subsound inside a bank, so its index is
                        // passed on.
                        parameters.subsoundIndex = soundInfo.subsoundindex;
                        Marshal.StructureToPtr(parameters, parameterPtr, false);

                    }
                    // The stack is pushed only after a sound has been assigned; each failure above
                    // breaks out before reaching this line.
                    AudioManager.PushVoiceLockStack();
                    break;
                }
            case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND:
                {
                    FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES parameters = (FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES));
                    FMOD.Sound sound = new FMOD.Sound(parameters.sound);
                    sound.release();
                    // Balances the push made when the programmer sound was created.
                    AudioManager.PopVoiceLockStack();
                    break;
                }
            case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED:
                {
                    // Frees the pinned key handle allocated in RPCPlayVoiceLine; the user data
                    // must not be read after this.
                    stringHandle.Free();
                    break;
                }
        }
        return FMOD.RESULT.OK;
    }

    /// <summary>
    /// Unsubscribes through OnDestroy, removes the weapon's lines through SwapWeapon and clears the
    /// selection state. The pooled component then starts like new once StartClient runs again.
    /// </summary>
    public override void ResetForReuse()
    {
        base.ResetForReuse();
        OnDestroy();
        if (_voiceLinesWeapon != null)
        {
            SwapWeapon(_voiceLinesWeapon, null, 0);
        }
        TempVoiceLines = new List<VoiceLine>();
        _eligibleTimeForNextRandomVoiceLine = 0;
        _currentValidVoiceLines = null;
        _sumOfWeights = 0;
        _activeVoiceLine = null;
        _prevVoiceLine = null;
        _prevKeyGroup = -1;
    }
    
    /// <summary>
    /// Mirrors each subscription made in StartClient; keep the two in step when adding an event.
    /// </summary>
    protected void OnDestroy()
    {
        if (HasWeaponManagerComponent)
        {
            WeaponManagerComponent.OnSwitchWeapons[0] -= SwapWeapon;
            WeaponManagerComponent.OnReloadStarted[0] -= ReloadWeapon;
        }
        if (HasHealthComponent)
        {
            HealthComponent.OnTakeDamageEvent -= TakeDamageEvent;
            HealthComponent.OnDeathEvent -= OnDeathEvent;
        }

        if (HasDamageEffectHandler)
        {
            DamageEffectHandlerComponent.OnEffectStart -= TypeEffectCreation;
        }
        
        CoreEntity.OnKill -= OnKillEvent;
        CoreEntity.OnDealtDamage -= OnDealDamageEvent;
        CoreEntity.OnEnteredEntityTrigger -= OnPickup;
        
        if (HasWaaaghComponent)
        {
            WaaaghComponent.OnWaaaghStart -= OnWaaaghEvent;
        }

        if (HasMovementController)
        {
            MovementController.OnShoulderBash -= OnDash;
        }
    }

    protected void LogEvent(VoiceEvents currentEvent, string info = "")
    {
    }
}
