/*
 * Singleton that owns the VideoPlayer used for cutscenes; its static wrappers forward to Instance,
 * so callers never hold a reference. Prepare loads a clip, turns off the scene's post-processing
 * Volume and creates the FMOD sound. The prepareCompleted callback shows the black background and
 * the skip image, and Play starts video and sound and raises VideoStarted. Holding any button for
 * _skipTime real seconds skips: offline at once, online only once every player in the room has
 * voted. VideoFinished tears everything down, whether the clip ended, EndCutscene was called or a
 * skip completed, and raises VideoEnded for the subtitle and skip UI.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;

public class Cutscenes : MonoBehaviour
{
    public static Cutscenes Instance;
    /// <summary>
    /// False when there is no instance; CutsceneNetworkManager polls it to know a cutscene has
    /// finished.
    /// </summary>
    public static bool IsPlaying => Instance && Instance._player.isPlaying;
    public static VideoPlayer Player => Instance?._player;

    public VideoEvent VideoStarted;
    public VideoEvent VideoPaused;
    public VideoEvent VideoEnded;
    /// <summary>
    /// Carries the realtimeSinceStartup value at which the hold completes, so listeners can draw
    /// its progress.
    /// </summary>
    public SkipEvent SkipStarted;
    public VideoEvent SkipEnded;
    /// <summary>
    /// Raised online once the local hold completes and this player's vote is cast, before the other
    /// votes are in.
    /// </summary>
    public VideoEvent Skip;

    [SerializeField, Header("VideoPlayer")] protected VideoPlayer _player;
    [SerializeField, Header("Skip")] protected float _skipTime = 2;
    [SerializeField] protected GameObject _skipImage;
    protected GameObject _skipImageInstance;

    [SerializeField, Header("Blacked out Background")] protected GameObject _cinematicBlackBG;

    protected bool _isSkipping = false;
    protected float _skipCompleteTimestamp = -1;
    protected Cutscene _currentlyPlaying;
    /// <summary>
    /// Only started when isValid holds after Prepare; stopped and released in VideoFinished.
    /// </summary>
    protected FMOD.Studio.EventInstance _soundInstance;
    protected Volume _postProcessingVolume;
    
    protected void Awake()
    {
        // A second Cutscenes removes only its own component and keeps the first Instance.
        if(Instance)
        {
            Destroy(this);
            return;
        }   
        
        Instance = this;

        if(_player == null)
        {
            _player = GetComponent<VideoPlayer>();
        }

        if(_player == null)
        {
            Debug.LogWarning("No VideoPlayer linked in Cutscenes, unable to play cutscenes");
        }

        // loopPointReached sends a clip that runs to its end through the same teardown as a skip.
        _player.prepareCompleted += VideoReady;
        _player.loopPointReached += VideoFinished;
        // Game time is the unscaled clock, so the video plays on while the level is paused with
        // timeScale 0; skipping and subtitles measure with unscaled or real time as well.
        _player.timeSource = VideoTimeSource.GameTimeSource;

        // Created once under the canvas, then only toggled by VideoReady and VideoFinished.
        _skipImageInstance = Instantiate(_skipImage, CanvasManager.GetCanvasTransform());
    }

    protected void Update()
    {
        // Completion is checked before the button checks, so a hold that expires this frame still
        // skips even if the button is released on the same frame.
        if(_isSkipping && _skipCompleteTimestamp < Time.realtimeSinceStartup)
        {
            Skip_Internal();
        }

        // Buttons count only while the video plays: any button down starts a hold and any button
        // up cancels it.
        if (IsPlaying && ReInput.controllers.GetAnyButtonDown())
        {
            StartSkip();
        }

        if (IsPlaying && ReInput.controllers.GetAnyButtonUp())
        {
            EndSkip();
        }
    }

    public static void Play()
    {
        Instance?.Play_Internal();
    }

    protected void Play_Internal()
    {
        // Clears this player's vote from an earlier cutscene, so each online cutscene starts with
        // no skip votes from this player.
        if (!PhotonNetwork.OfflineMode)
        {
            GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.SKIP_CUTSCENE_VOTE, false);
        }
        
        if(_player)
        {
            _player.Play();
        }

        VideoStarted?.Invoke();

        if (_soundInstance.isValid())
        {
            _soundInstance.start();
        }
    }

    public static void Prepare(Cutscene cutscene)
    {
        Instance?.Prepare_Internal(cutscene);
    }

    protected void Prepare_Internal(Cutscene cutscene)
    {
        if(_player == null)
        {
            Debug.LogWarning("No VideoPlayer linked in Cutscenes, unable to play cutscenes");
            // Without a player the cutscene ends at once: VideoEnded lets listeners reset, and
            // IsPrepared stays false.
            VideoEnded?.Invoke();
            return;
        }
        
        // Post-processing is switched off for the video and switched back on in VideoFinished.
        _postProcessingVolume = FindObjectOfType<Volume>();
        _postProcessingVolume?.gameObject.SetActive(false);

        _currentlyPlaying = cutscene;

        _player.clip = cutscene.Clip;
        _player.Prepare();

        // The sound is only created here and started in Play, so audio waits for the synchronized
        // start.
        if (AudioManager.IsValidEvent(cutscene.EventReference))
        {
            _soundInstance = FMODUnity.RuntimeManager.CreateInstance(_currentlyPlaying.EventReference);
        }
    }

    public static bool IsPrepared()
    {
        if(!Instance)
        {
            return false;
        }

        return Instance.IsPrepared_Internal();
    }

    protected bool IsPrepared_Internal()
    {
        return _player != null && _player.isPrepared;
    }
        
    protected void VideoReady(VideoPlayer source)
    {
        _cinematicBlackBG.SetActive(true);
        _skipImageInstance.SetActive(true);
    }

    public static void EndCutscene()
    {
        // Forces the same teardown as a finished clip; with no player the source is null and Stop
        // is skipped.
        Instance?.VideoFinished(Instance?._player);
    }

    protected void VideoFinished(VideoPlayer source)
    {
        // Listeners run before the state below is reset, while _currentlyPlaying still names the
        // ending cutscene.
        VideoEnded?.Invoke();
        // Stopping makes IsPlaying false, which releases the wait in CutsceneNetworkManager.
        source?.Stop();
        _isSkipping = false;
        _cinematicBlackBG.SetActive(false);
        _skipImageInstance.SetActive(false);
        _currentlyPlaying = null;
        _postProcessingVolume?.gameObject.SetActive(true);

        if (_soundInstance.isValid())
        {
            _soundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _soundInstance.release();
        }
    }

    public static void StartSkip()
    {
        Instance?.StartSkip_Internal();
    }

    protected void StartSkip_Internal()
    {
        // Once this player's vote reads true, a new hold is ignored; online the vote is set when a
        // hold completes and cleared again in Play.
        if (GGWPUNCustomPlayerProperties.GetProperty<bool>(CustomPlayerProperty.SKIP_CUTSCENE_VOTE, true))
        {
            return;
        }

        _isSkipping = true;
        // Example: with _skipTime 2 and realtimeSinceStartup 100, the skip fires on the first
        // Update after 102.
        _skipCompleteTimestamp = Time.realtimeSinceStartup + _skipTime;

        SkipStarted?.Invoke(_skipCompleteTimestamp);
    }

    public static void EndSkip()
    {
        // Cancels only a hold still in progress; a vote already cast stays.
        if (Instance)
        {
            Instance._isSkipping = false;
            Instance.SkipEnded?.Invoke();
        }
    }

    protected void Skip_Internal()
    {    
        _isSkipping = false;

        // Offline there is no one to wait for, so the video ends on the spot.
        if (PhotonNetwork.OfflineMode)
        {
            VideoFinished(_player);
            return;
        }

        // StartCoroutine runs WaitForOtherVotes up to its first yield at once, so this player's
        // vote is already set when Skip is raised.
        StartCoroutine(WaitForOtherVotes());
        Skip?.Invoke();
    }
    
    protected IEnumerator WaitForOtherVotes()
    {
        GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.SKIP_CUTSCENE_VOTE, true);
        // Finishes when the true votes equal the room's player count, for example 3 of 3, or when
        // the video stops by itself.
        yield return new WaitUntil(() => GGWPUNCustomPlayerProperties.GetPropertyCount(CustomPlayerProperty.SKIP_CUTSCENE_VOTE, true) == PhotonNetwork.CurrentRoom.PlayerCount || !IsPlaying);
        // Checked so that a clip which already ended does not go through VideoFinished a second
        // time.
        if (IsPlaying)
        {
            VideoFinished(_player);
        }
    }

    public TextAsset GetSubtitleFileForCurrentScene()
    {
        // Valid between Prepare and VideoFinished; SubtitleDisplay reads it when VideoStarted
        // fires.
        return _currentlyPlaying.Subtitles;
    }

    public delegate void VideoEvent();

    public delegate void SkipEvent(float skipEnd);
}
