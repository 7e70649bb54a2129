/*
 * Singleton network component that owns the level's music emitter and looping ambient event,
 * drives FMOD mixer buses for volume, pause and mute, and loads FMOD banks from a streaming-assets
 * bundle. PreStartClient registers the first instance and picks the level description. StartClient
 * then configures the emitter, creates the ambient instance, plays music at level start and hooks
 * pause and resume to the level manager. Combat entities add weight; once the weight crosses a
 * threshold, a delayed coroutine re-checks the condition and sends each player an RPC that
 * crossfades the music through the "ToWaaagh" parameter. Static helpers that need the instance
 * return early or return defaults when no Instance exists.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(StudioEventEmitter))]
public class AudioManager : ZENMERENNetworkBehaviour
{
    /// <summary>
    /// Seconds the combat-enter coroutine waits before it re-checks the weight and switches to
    /// Intense.
    /// </summary>
    [Header("Delays")]
    [Tooltip("This is an additional delay on top of the fmod transition")]
    [SerializeField]
    protected float _combatEnterDelay;

    /// <summary>
    /// Threshold for the summed CombatWeight of entities in combat; for example, weights 2 and 3
    /// reach the default of 5.
    /// </summary>
    [Header("Trigger Conditions")]
    [SerializeField]
    protected float _combatTriggerWeight = 5f;

    /// <summary>
    /// Seconds EndCombat waits before reverting to Neutral, if combat has not resumed by then.
    /// </summary>
    [SerializeField]
    protected float _combatExitDelay = 2;

    protected MusicState _musicState;

    protected StudioEventEmitter _activeSource;

    /// <summary>
    /// Set in PreStartClient by the first manager; later managers destroy their own component
    /// instead.
    /// </summary>
    public static AudioManager Instance { get; protected set; } = null;

    public static DateTime EligibleForVoiceTime;
    /// <summary>
    /// Push and Pop must be balanced, because Stack.Pop throws on an empty stack.
    /// </summary>
    public static Stack<bool> VoiceLockedStack = new Stack<bool>();

    /// <summary>
    /// Sent as the global "System_TestBeepActive" parameter (1 or 0) by SetTestBeep; the cached
    /// field records the last value sent.
    /// </summary>
    public bool UseTestBeep = false;
    protected bool _cachedTestBeepState = false;

    /// <summary>
    /// Static, so the bundle is loaded once and shared by every bank load; FmodAssetsLoaded reports
    /// whether it is set.
    /// </summary>
    protected static AssetBundle _fmodAssets = null;

    /// <summary>
    /// While true, only state changes that pass overrideState are accepted, until EndOverride
    /// clears it.
    /// </summary>
    protected bool _overridden = false;

    /// <summary>
    /// Sum of CombatWeight for entities flagged InCombat; RemoveFromCombat keeps it at zero or
    /// above.
    /// </summary>
    protected float _cumulativeCombatWeight = 0;

    /// <summary>
    /// Count of overlapping WAAAGH phases; EndCombat does not revert to Neutral while it is above
    /// zero.
    /// </summary>
    protected int _amtInWaaagh = 0;

    /// <summary>
    /// Created in StartClient, started in PlayMusic, stopped and released in OnDestroy;
    /// AmbientParameterBounds reads and writes its parameters.
    /// </summary>
    protected EventInstance _ambientInstance;

    /// <summary>
    /// Stays null until PreStartClient; while it is null, no music or ambient is set up and state
    /// changes are ignored.
    /// </summary>
    protected LevelDescription _currentLevel = null;

    public static MusicState CurrentState
    {
        get
        {
            // Returns Neutral when no manager exists, so callers never need a null check.
            if (!Instance)
                return MusicState.Neutral;
            else
                return Instance._musicState;
        }
    }

    public static StudioEventEmitter MusicSource => Instance?._activeSource;

    public static bool FmodAssetsLoaded => _fmodAssets != null;

    protected override void PreStartClient()
    {
        base.PreStartClient();
        // The duplicate check comes before Instance is assigned, so the existing manager keeps
        // running; Destroy(this) removes only this component.
        if (Instance)
        {
            Debug.LogError("There is already an audio manager present, destroying this one", this);
            Destroy(this);
            return;
        }

        if (!GameSettings.IsVersus)
            _currentLevel = LevelCollection.GetCurrentCampaignLevelDescription();
        else
        {
            _currentLevel = LevelCollection.GetCurrentVersusLevelDescription();
        }

        Instance = this;
    }

    /// <summary>
    /// Volumes are applied before any sound is created, and the emitter only gets its event here;
    /// playback waits for the level-start event.
    /// </summary>
    protected override void StartClient()
    {
        base.StartClient();

        ApplyVolumes();

        SetTestBeep();

        _activeSource = GetComponent<StudioEventEmitter>();
        if (_currentLevel != null)
        {
            _activeSource.EventReference = _currentLevel.MusicEventReference;

            // The ambient event is created at the origin but not started here.
            CreateAudioInstanceAtPos(_currentLevel.LoopingAmbientReference, Vector2.zero, out _ambientInstance);

            GGWPUNLevelLoadManager.OnLevelStart += PlayMusic;
        }

        // Players who get a character later are wired through OnAssignedPlayerCharacter; the next
        // call wires the characters that already exist.
        foreach(ZENMERENPlayer player in GameManager.Players)
        {
            if(player != null)
            {
                player.OnAssignedPlayerCharacter += UpdateWaaaghConnection;
            }
        }
        UpdateWaaaghConnection(LevelManager.PlayerCharacters);

        // Pausing leaves the Music bus running, while resuming also resumes Music.
        LevelManager.Instance.OnPause += PauseAudio;
        LevelManager.Instance.OnResume += ResumeAudio;
    }

    protected void SetTestBeep()
    {
        FMOD.Studio.System system = RuntimeManager.StudioSystem;
        system.setParameterByName("System_TestBeepActive", UseTestBeep ? 1f : 0f);
        _cachedTestBeepState = UseTestBeep;
    }

    /// <summary>
    /// Each bus is looked up by path and skipped if the lookup fails; "bus:/" is the master bus.
    /// </summary>
    public static void ApplyVolumes()
    {
        FMOD.Studio.Bus bus;
        if(RuntimeManager.StudioSystem.getBus("bus:/", out bus) == FMOD.RESULT.OK)
        {
            bus.setVolume(Options.GetAudioVolume(AudioTypes.Master));
        }

        if(RuntimeManager.StudioSystem.getBus("bus:/Music", out bus) == FMOD.RESULT.OK)
        {
            bus.setVolume(Options.GetAudioVolume(AudioTypes.Music));
        }

        if(RuntimeManager.StudioSystem.getBus("bus:/SFX", out bus) == FMOD.RESULT.OK)
        {
            bus.setVolume(Options.GetAudioVolume(AudioTypes.Effects));
        }

        if(RuntimeManager.StudioSystem.getBus("bus:/Background", out bus) == FMOD.RESULT.OK)
        {
            bus.setVolume(Options.GetAudioVolume(AudioTypes.Background));
        }

        if(RuntimeManager.StudioSystem.getBus("bus:/Voice", out bus) == FMOD.RESULT.OK)
        {
            bus.setVolume(Options.GetAudioVolume(AudioTypes.Voice));
        }
    }

    public static void SetVolume(AudioTypes type, float value)
    {
        // Master, and any type not listed below, falls through to the master bus path.
        string path = "bus:/";
        switch(type)
        {
            case AudioTypes.Music:
                path = "bus:/Music";
                break;
            case AudioTypes.Effects:
                path = "bus:/SFX";
                break;
            case AudioTypes.Background:
                path = "bus:/Background";
                break;
            case AudioTypes.Voice:
                path = "bus:/Voice";
                break;
        }

        if(RuntimeManager.StudioSystem.getBus(path, out var bus) == FMOD.RESULT.OK)
        {
            bus.setVolume(value);
        }
    }

    /// <summary>
    /// On success the event is created but not started, and the caller must start and release it.
    /// With a parent, its 3D position follows that transform, using the parent's Rigidbody2D for
    /// velocity when one is present.
    /// </summary>
    public static bool CreateAudioInstanceAtPos(EventReference eventRef, Vector2 pos, out EventInstance outInstance, Transform parent = null, AudioSettings settings = null)
    {
        if (!Instance)
        {
            outInstance = default;
            return false;
        }
        bool success = Instance.Internal_CreateAudioInstanceAtPos(eventRef, pos, settings, out outInstance);
        if (success && parent)
        {
            RuntimeManager.AttachInstanceToGameObject(outInstance, parent, parent.GetComponent<Rigidbody2D>());
        }
        return success;
    }

    protected bool Internal_CreateAudioInstanceAtPos(EventReference eventRef, Vector2 pos, AudioSettings settings, out EventInstance outInstance)
    {
        if (!IsValidEvent(eventRef))
        {
            outInstance = default;
            return false;
        }

        outInstance = RuntimeManager.CreateInstance(eventRef);
        if (outInstance.isValid())
        {
            outInstance.set3DAttributes(RuntimeUtils.To3DAttributes(pos));
            return true;
        }

        return false;
    }

    /// <summary>
    /// The returned handle is already released, so it is valid only until the event finishes
    /// playing.
    /// </summary>
    public static void PlayOneShot(EventReference eventRef, AudioSettings settings, Vector2 pos, out EventInstance outInstance)
    {
        if (!Instance)
        {
            outInstance = default;
            return;
        }
        Instance.Internal_PlayOneShot(eventRef, settings, pos, out outInstance);
    }

    public static void PlayOneShot(EventReference eventRef, AudioSettings settings, Vector2 pos)
    {
        if (!Instance)
        {
            return;
        }

        Instance.Internal_PlayOneShot(eventRef, settings, pos, out _);
    }

    protected void Internal_PlayOneShot(EventReference eventRef, AudioSettings settings, Vector2 pos, out EventInstance outInstance)
    {
        if (Internal_CreateAudioInstanceAtPos(eventRef, pos, settings, out outInstance))
        {
            // Releasing right after start lets FMOD free the instance when playback ends, so
            // one-shots need no cleanup.
            outInstance.start();
            outInstance.release();
        }
    }

    public static void PauseAudio(params string[] buses)
    {
        foreach (string bus in buses)
        {
            PauseBus(bus);
        }
    }

    public static void ResumeAudio(params string[] buses)
    {
        foreach (string bus in buses)
        {
            ResumeBus(bus);
        }
    }

    public static void PauseAudio()
    {
        PauseSFX();
        PauseVoice();
        PauseBackground();
    }

    public static void ResumeAudio()
    {
        ResumeMusic();
        ResumeSFX();
        ResumeVoice();
        ResumeBackground();
    }

    /// <summary>
    /// Mutes SFX, Voice and Background; ResumeAudio undoes this because ResumeBus clears mute as
    /// well as pause.
    /// </summary>
    public static void MuteAudio()
    {
        MuteSFX();
        MuteVoice();
        MuteBackground();
    }

    /// <summary>
    /// Pauses only the emitter's event, not the Music bus.
    /// </summary>
    public void PauseMusicInstance(bool paused)
    {
        _activeSource.EventInstance.setPaused(paused);
    }

    public static void PauseMusic()
    {
        PauseBus("bus:/Music");
    }

    public static void PauseSFX()
    {
        PauseBus("bus:/SFX");
    }

    public static void PauseVoice()
    {
        PauseBus("bus:/Voice");
    }

    public static void PauseBackground()
    {
        PauseBus("bus:/Background");
    }

    public static void ResumeMusic()
    {
        ResumeBus("bus:/Music");
    }

    public static void ResumeSFX()
    {
        ResumeBus("bus:/SFX");
    }

    public static void ResumeVoice()
    {
        ResumeBus("bus:/Voice");
    }

    public static void ResumeBackground()
    {
        ResumeBus("bus:/Background");
    }

    public static void MuteVoice()
    {
        MuteBus("bus:/Voice");
    }

    public static void MuteSFX()
    {
        MuteBus("bus:/SFX");
    }

    public static void MuteBackground()
    {
        MuteBus("bus:/Background");
    }

    public static void MuteMusic()
    {
        MuteBus("bus:/Music");
    }

    /// <summary>
    /// Offline, the bus is paused and its events freeze; online, it is only muted, so its events
    /// keep playing silently.
    /// </summary>
    protected static void PauseBus(string bus)
    {
        // The lookup result is ignored; the validity check covers a failed lookup.
        RuntimeManager.StudioSystem.getBus(bus, out var out_bus);
        if (!out_bus.isValid()) return;
        if (GGWPUNConnectionManager.IsInOfflineMode)
        {
            out_bus.setPaused(true);
        }
        else
        {
            out_bus.setMute(true);
        }
    }

    /// <summary>
    /// Clears both pause and mute, so it undoes either branch of PauseBus and also MuteBus.
    /// </summary>
    protected static void ResumeBus(string bus)
    {
        RuntimeManager.StudioSystem.getBus(bus, out var out_bus);
        if (!out_bus.isValid()) return;
        out_bus.setPaused(false);
        out_bus.setMute(false);
    }

    protected static void MuteBus(string bus)
    {
        RuntimeManager.StudioSystem.getBus(bus, out var out_bus);
        if (!out_bus.isValid()) return;
        out_bus.setMute(true);
    }

    /// <summary>
    /// Runs at level start. It re-sends the current state's crossfade value, because a change made
    /// before the emitter's instance existed was skipped by StartCrossfade.
    /// </summary>
    public void PlayMusic()
    {
        _activeSource.Play();

        StartCrossfade("ToWaaagh", _musicState == MusicState.Intense ? 1 : 0);

        if(_ambientInstance.isValid())
            _ambientInstance.start();

        ResumeAudio();
    }

    /// <summary>
    /// Changes state only on this client; combat transitions go through UpdateMusicStateNetworked
    /// instead.
    /// </summary>
    public static void ChangeMusicState(MusicState newState, bool overrideState = false)
    {
        Instance?.Internal_ChangeMusicState(newState, overrideState);
    }

    public void EndOverride()
    {
        _overridden = false;
    }

    /// <summary>
    /// The same-state check runs before the override is recorded, so an override request for the
    /// current state does not set _overridden.
    /// </summary>
    protected void Internal_ChangeMusicState(MusicState state, bool overrideState)
    {
        if (state == _musicState)
        {
            return;
        }

        if (_overridden && !overrideState)
        {
            return;
        }

        // Levels without a music event never leave their current state.
        if (_currentLevel == null || string.IsNullOrEmpty(_currentLevel.MusicEvent))
        {
            return;
        }

        // A non-override call reaches this line only when _overridden is already false, so only
        // override calls can set it.
        _overridden = overrideState;

        _musicState = state;

        // ToWaaagh is 1 for Intense and 0 for every other state.
        StartCrossfade("ToWaaagh", state == MusicState.Intense ? 1 : 0);
    }

    /// <summary>
    /// Runs on each client through TargetRPC. It follows the same rules as
    /// Internal_ChangeMusicState, but checks that the music event reference resolves in the loaded
    /// banks.
    /// </summary>
    [PunRPC]
    protected void RPCInternal_ChangeMusicState(MusicState state, bool overrideState)
    {
        if (state == _musicState)
        {
            return;
        }

        if (_overridden && !overrideState)
        {
            return;
        }

        if (_currentLevel == null || !IsValidEvent(_currentLevel.MusicEventReference))
        {
            return;
        }

        _overridden = overrideState;

        _musicState = state;

        StartCrossfade("ToWaaagh", state == MusicState.Intense ? 1 : 0);
    }

    /// <summary>
    /// If the emitter has no live instance, the value is dropped while _musicState still changes;
    /// PlayMusic reapplies it later.
    /// </summary>
    protected void StartCrossfade(string parameterName, float targetValue)
    {
        if (_activeSource != null &&
            _activeSource.EventInstance.isValid())
        {
            _activeSource.SetParameter(parameterName, targetValue);
        }
    }

    public void SetMusicParameter(string param, float value)
    {
        _activeSource.SetParameter(param, value);
    }

    /// <summary>
    /// The InCombat flag stops an entity from being counted twice. Example: with the default
    /// threshold of 5, weights of 2, 2 and then 1 reach 5 on the third call and schedule a switch
    /// after _combatEnterDelay. The lambda re-checks after the wait, so if the weight has dropped
    /// below 5 by then, nothing is sent.
    /// </summary>
    public void AddEntityToCombat(CoreEntity entity, bool removeOnDeath)
    {
        if (entity.InCombat)
            return;

        entity.InCombat = true;
        _cumulativeCombatWeight += entity.CombatWeight;
        if (removeOnDeath)
        {
            entity.HealthComponent.OnDeathEvent += RemoveFromCombat;
        }

        if (_musicState != MusicState.Intense && _cumulativeCombatWeight >= _combatTriggerWeight)
        {
            StartCoroutine(ChangeMusicState(_combatEnterDelay, MusicState.Intense, false, () => _musicState != MusicState.Intense && _cumulativeCombatWeight >= _combatTriggerWeight));
        }
    }

    /// <summary>
    /// Sends the state to every non-null player, not only to remote ones.
    /// </summary>
    private void UpdateMusicStateNetworked(MusicState state, bool overrideState)
    {
        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            if (player)
            {
                TargetRPC(nameof(RPCInternal_ChangeMusicState), player, state, overrideState);
            }
        }
    }

    /// <summary>
    /// The state is sent only when a check is supplied and returns true; a null check sends
    /// nothing.
    /// </summary>
    IEnumerator ChangeMusicState(float delay, MusicState state, bool overrideState = false,  Func<bool> CheckAfterDelay = null)
    {
        yield return new WaitForSeconds(delay);

        if (CheckAfterDelay != null && CheckAfterDelay.Invoke())
        {
            UpdateMusicStateNetworked(state, overrideState);
        }
    }

    /// <summary>
    /// Adapter from the death event's signature to the entity overload.
    /// </summary>
    private void RemoveFromCombat(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        RemoveFromCombat(context.CoreEntity);
    }

    public void RemoveFromCombat(CoreEntity entity)
    {
        if (!entity.InCombat)
            return;

        entity.InCombat = false;
        _cumulativeCombatWeight -= entity.CombatWeight;
        // Clamps the lower bound only. Example: a weight of 3 minus an entity of weight 5 gives
        // -2, which becomes 0 and triggers EndCombat if the music is Intense.
        _cumulativeCombatWeight = Mathf.Clamp(_cumulativeCombatWeight, 0, _cumulativeCombatWeight);
        if (_cumulativeCombatWeight <= 0 && _musicState == MusicState.Intense)
        {
            EndCombat();
        }
    }

    /// <summary>
    /// Switches immediately on this client, with no delay, RPC or override.
    /// </summary>
    public void StartCombat()
    {
        Internal_ChangeMusicState(MusicState.Intense, false);
    }

    /// <summary>
    /// The revert is scheduled only when no WAAAGH is active. After _combatExitDelay it is sent
    /// only if the weight is still zero, the music is still Intense and no WAAAGH has started.
    /// </summary>
    public void EndCombat()
    {
        _cumulativeCombatWeight = 0;

        if (_amtInWaaagh == 0)
        {
            StartCoroutine(ChangeMusicState(_combatExitDelay, MusicState.Neutral, false, () => _cumulativeCombatWeight <= 0 && _musicState == MusicState.Intense && _amtInWaaagh == 0));
        }
    }

    protected void UpdateWaaaghConnection(List<CoreEntity> entities)
    {
        foreach(var entity in entities)
        {
            UpdateWaaaghConnection(entity);
        }
    }

    /// <summary>
    /// Removing before adding keeps one subscription per entity, even when a character is wired
    /// both at start and on assignment.
    /// </summary>
    protected void UpdateWaaaghConnection(CoreEntity entity)
    {
        entity.HealthComponent.OnDeathEvent -= RemoveWaaaghConnection;
        entity.HealthComponent.OnDeathEvent += RemoveWaaaghConnection;
    }

    /// <summary>
    /// On death, unhooks the dead entity's health and WAAAGH-start events from this manager.
    /// </summary>
    protected void RemoveWaaaghConnection(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        if (source)
        {
            if (source.HealthComponent != null)
            {
                source.HealthComponent.OnDeathEvent -= RemoveWaaaghConnection;
            }
            if (source.WaaaghComponent != null)
            {
                source.WaaaghComponent.OnWaaaghStart -= StartWaaaghMusic;
            }
        }
    }

    /// <summary>
    /// Forces Intense with override, so a combat revert cannot end the music while any WAAAGH is
    /// active.
    /// </summary>
    public void StartWaaaghMusic(WAAAGHComponent comp)
    {
        _amtInWaaagh++;
        ChangeMusicState(MusicState.Intense, true);
    }

    /// <summary>
    /// Example: with two active, the first end leaves 1 and changes nothing; the second end reaches
    /// 0, clears the override and picks Intense if combat weight remains, otherwise Neutral.
    /// </summary>
    public void EndWaaaghMusic(WAAAGHComponent comp)
    {
        _amtInWaaagh--;

        if (_amtInWaaagh <= 0)
        {
            _amtInWaaagh = 0;
            EndOverride();
            ChangeMusicState(_cumulativeCombatWeight > 0 ? MusicState.Intense : MusicState.Neutral, false);
        }
    }

    public static void SetVoiceTime(DateTime time)
    {
        EligibleForVoiceTime = time;
    }

    public static void PushVoiceLockStack()
    {
        VoiceLockedStack.Push(true);
    }

    public static void PopVoiceLockStack()
    {
        VoiceLockedStack.Pop();
    }

    public EventInstance GetAmbientInstance()
    {
        return _ambientInstance;
    }

    /// <summary>
    /// FMOD reports event length in milliseconds.
    /// </summary>
    public static int GetEventLength(EventReference eventReference)
    {
        RuntimeManager.GetEventDescription(eventReference).getLength(out var length);
        return length;
    }

    /// <summary>
    /// STARTING counts as playing, so an instance that was just started is reported as playing.
    /// </summary>
    public static bool GetIsEventInstancePlaying(EventInstance instance)
    {
        PLAYBACK_STATE state;
        instance.getPlaybackState(out state);
        return state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING;
    }

    /// <summary>
    /// A non-null reference is valid only if its GUID resolves in the currently loaded banks.
    /// </summary>
    public static bool IsValidEvent(EventReference eventReference)
    {
        if (eventReference.IsNull)
            return false;

        RuntimeManager.StudioSystem.getEventByID(eventReference.Guid, out var invalidEvent);
        return invalidEvent.isValid();
    }

    /// <summary>
    /// The bundle and the two Global banks, which are loaded with sample data, are set up only on
    /// the first call. The requested banks are loaded without samples, empty names are skipped, and
    /// the first failure stops the loop with false, leaving earlier banks loaded.
    /// </summary>
    public static bool LoadBanks(params string[] banks)
    {
        if (_fmodAssets == null)
        {
            _fmodAssets = AssetBundle.LoadFromFile(System.IO.Path.Combine(Application.streamingAssetsPath, "fmod"));
            if (_fmodAssets == null)
            {
                Debug.LogError("Failed to load fmod banks");
                return false;
            }
            try
            {
                RuntimeManager.LoadBank(_fmodAssets.LoadAsset<TextAsset>("Global.strings"), true);
                RuntimeManager.LoadBank(_fmodAssets.LoadAsset<TextAsset>("Global"), true);
            }
            catch (BankLoadException e)
            {
                Debug.LogError("Failed to load master banks: " + e.Message);
                return false;
            }
        }

        bool allFine = true;
        foreach (string bank in banks)
        {
            if (!string.IsNullOrEmpty(bank))
            {
                try
                {
                    RuntimeManager.LoadBank(_fmodAssets.LoadAsset<TextAsset>(bank), false);
                }
                catch (BankLoadException)
                {
                    allFine = false;
                    break;
                }
            }
        }

        return allFine;
    }

    /// <summary>
    /// Runs the loader through CoroutineAssistant and reports success through the callback.
    /// </summary>
    public static void LoadBanksAsync(UnityAction<bool> resultCallback, params string[] banks)
    {
        CoroutineAssistant.AssistCoroutine(LoadBanksAsyncEnumerator(resultCallback, banks));
    }

    /// <summary>
    /// Yields a frame after each load to spread the work across frames. Every failure path invokes
    /// the callback with false and stops; a null callback is allowed.
    /// </summary>
    protected static IEnumerator LoadBanksAsyncEnumerator(UnityAction<bool> result, params string[] banks)
    {
        if (_fmodAssets == null)
        {
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(System.IO.Path.Combine(Application.streamingAssetsPath, "fmod"));
            while (!request.isDone)
                yield return null;

            _fmodAssets = request.assetBundle;
            if (_fmodAssets == null)
            {
                Debug.LogError("Failed to load fmod banks");
                result?.Invoke(false);
                yield break;
            }

            yield return null;

            try
            {
                RuntimeManager.LoadBank(_fmodAssets.LoadAsset<TextAsset>("Global.strings"), true);
            }
            catch (BankLoadException e)
            {
                Debug.LogError("Failed to load Global.strings.bank: " + e.Message);
                result?.Invoke(false);
                yield break;
            }

            yield return null;

            try
            {
                RuntimeManager.LoadBank(_fmodAssets.LoadAsset<TextAsset>("Global"), true);
            }
            catch (BankLoadException e)
            {
                Debug.LogError("Failed to load Global.bank: " + e.Message);
                result?.Invoke(false);
                yield break;
            }

            yield return null;
        }

        bool success = true;
        foreach (string bank in banks)
        {
            if (!string.IsNullOrEmpty(bank))
            {
                try
                {
                    RuntimeManager.LoadBank(_fmodAssets.LoadAsset<TextAsset>(bank), false);
                }
                catch (BankLoadException)
                {
                    success = false;
                    break;
                }

                yield return null;
            }
        }

        result?.Invoke(success);
    }

    /// <summary>
    /// Unloads by bank name and skips empty entries.
    /// </summary>
    public static void UnloadBanks(params string[] banks)
    {
        foreach (string bank in banks)
        {
            if (!string.IsNullOrEmpty(bank))
            {
                RuntimeManager.UnloadBank(bank);
            }
        }
    }

    /// <summary>
    /// Stops the emitter and stops the ambient event immediately, then releases it. It finishes by
    /// resuming the Music bus so it is not left paused or muted after this manager is gone.
    /// </summary>
    protected void OnDestroy()
    {
        if (_activeSource)
        {
            _activeSource.Stop();
        }

        if (_ambientInstance.isValid())
        {
            _ambientInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _ambientInstance.release();
        }

        GGWPUNLevelLoadManager.OnLevelStart -= PlayMusic;
        if (LevelManager.Instance)
        {
            LevelManager.Instance.OnPause -= PauseMusic;
            LevelManager.Instance.OnResume -= ResumeMusic;
        }
        ResumeMusic();
    }
}
