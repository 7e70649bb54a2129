/*
 * Picks the main-menu music from the campaign levels the player's profile has unlocked and plays
 * it through the attached emitter. Awake chooses a level at random and starts an async bank load,
 * and OnMusicAudioBanksLoaded then starts the event and hooks the loading screen's events. Those
 * hooks stop the music when the loading screen opens and resume it when it closes. OnDestroy
 * removes the hooks.
 */
using System.Collections.Generic;
using FMODUnity;
using static ProfileManager;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Music handler for the main menu. Checks to see if any of the optional level slots are available, then plays music based off of that.
/// </summary>
[RequireComponent(typeof(StudioEventEmitter))]
public class MenuMusicHandler : MonoBehaviour
{
    [SerializeField] protected bool LogVerbose = false;
    [SerializeField] protected bool _highIntensity = true;
    protected List<LevelDescription> _unlockedLevels = new List<LevelDescription>();

    protected LevelDescription _currentlyPlaying;
    protected StudioEventEmitter _emitter;

    protected void Awake()
    {
        // Grabbing the list of all unlocked levels from the player's profile
        foreach (LevelProgressCollection.LevelProgressDescription levelProgress in LevelProgress.LevelProgress)
        {
            // Progress entries are matched to campaign levels by id, and entries with no matching
            // campaign level are skipped.
            LevelDescription level = LevelCollection.CampaignLevels.Find((level) => level.UniqueID == levelProgress.CampaignLevelId);
            if (levelProgress.Unlocked && level != null)
            {
                _unlockedLevels.Add(level);
            }
        }

        // Finding the one to play
        if (_unlockedLevels.Count > 0)
        {
            // The int overload of Random.Range excludes the upper bound, so with three unlocked
            // levels the index is 0, 1 or 2.
            int ChosenIndex = UnityEngine.Random.Range(0, _unlockedLevels.Count);
            _currentlyPlaying = _unlockedLevels[ChosenIndex];
            // A level without music falls back to the first campaign level rather than drawing
            // again.
            if(_currentlyPlaying.MusicEventReference.IsNull)
            {
                _currentlyPlaying = LevelCollection.CampaignLevels[0];
            }
        }
        else
        {
            _currentlyPlaying = LevelCollection.CampaignLevels[0];
        }

        _emitter = GetComponent<StudioEventEmitter>();
        if ((_emitter) && (_currentlyPlaying != null))
        {
            // Nothing plays until the bank for the chosen level's music has loaded and the
            // callback runs.
            AudioManager.LoadBanksAsync(OnMusicAudioBanksLoaded, _currentlyPlaying.MusicBank);
        }
    }
    protected void OnMusicAudioBanksLoaded(bool loadResult)
    {
        if (!loadResult)
        {
            Debug.LogError("Failed to load bank from memory");
        }
        else
        {
            _emitter.EventReference = _currentlyPlaying.MusicEventReference;
            _emitter.Play();
            if(_highIntensity)
            {
                _emitter.SetParameter("ToWaaagh", 1, false);
            }
        }

        // These hooks are added even when the load failed, so the loading screen can still stop
        // and restart the emitter.
        LoadingScreen.OnOpenLoadingScreen += StopMusic;
        LoadingScreen.OnCloseLoadingScreen += ContinueMusic;

        // Volumes are applied again because playback starts here, not in Start.
        AudioManager.ApplyVolumes();
    }
    private void StopMusic(LoadingType loadingType, GameObject additionalInfo)
    {
        if(_emitter != null)
        {
            _emitter.Stop();
        }
    }
    private void ContinueMusic()
    {
        if (_emitter != null)
        {
            _emitter.Play();
        }
    }

    protected void Start()
    {
        AudioManager.ApplyVolumes();
    }
    protected void OnDestroy()
    {
        LoadingScreen.OnOpenLoadingScreen -= StopMusic;
        LoadingScreen.OnCloseLoadingScreen -= ContinueMusic;
    }
    protected void Log(string log)
    {
        if(LogVerbose)
        {
            Debug.Log(name + " -- " + log);
        }
    }
}
