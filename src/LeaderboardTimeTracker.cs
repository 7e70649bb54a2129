/*
 * Measures play time for one playthrough on a single static instance, which Initialize must create
 * before any static call. Start reads the accumulated length and whether a playthrough is active
 * from SaveData, and only StopTimer writes them back. Time is measured with scaled Time.time by
 * back-dating a start time, and pausing freezes the length. The level-load helpers start the timer
 * once, on the next OnLevelLoaded event.
 */
using UnityEngine;

//Sets the timer for the game
public class LeaderboardTimeTracker : MonoBehaviour
{
    private const string CURRENT_PLAY_TIME_KEY = "CurrentPlayTime";
    private const string ACTIVE_PLAY_KEY = "ActivePlaythrough";

    private float _startTime;
    private float _playLength;
    private bool _paused;
    private bool _activePlaythrough;
    

    private static LeaderboardTimeTracker _instance;

    /// <summary>
    /// Each call makes a new tracker object and points _instance at it.
    /// </summary>
    public static void Initialize()
    {
        GameObject trackerObject = new GameObject();
        _instance = trackerObject.AddComponent<LeaderboardTimeTracker>();
    }
    private void Start()
    {
        _playLength = SaveData.GetFloat(CURRENT_PLAY_TIME_KEY, 0);
        _activePlaythrough = SaveData.GetBool(ACTIVE_PLAY_KEY, false);
        DontDestroyOnLoad(gameObject);
    }

    public static void StartTimer(bool reset)
    {
        _instance.StartTimer_Internal(reset);
    }

    private void StartTimer_Internal(bool reset)
    {
        if(reset)
        {
            _playLength = 0;
            _activePlaythrough = true; //Start if we have reset
        }

        
        Debug.Log("Timer started with current playLength of: " + _playLength);
        // Back-dating keeps the saved length: with 30 s stored and Time.time at 100, _startTime
        // becomes 70, so elapsed time continues from 30.
        _startTime = Time.time - _playLength; //How long since we started
        _paused = false; //Turn on if stopped
    }

    //You should call this everytime you game is quitting
    public static void PauseTimer()
    {
        _instance.PauseTimer_Internal();
    }

    private void PauseTimer_Internal()
    {
        _playLength = Time.time - _startTime; //How long since we started

        _paused = true;
        Debug.Log("Timer paused with current playLength of: " + _playLength);
    }

    public static void StopTimer(bool complete)
    {
        _instance.StopTimer_Internal(complete);
    }

    private void StopTimer_Internal(bool complete)
    {
        // While paused, the length stored by the pause is kept, so time spent paused is not added.
        if(_paused == false) //So we don't overwrite our time every time we close the game
        {
            _playLength = Time.time - _startTime; //How long since we started
        }
        
        Debug.Log("Timer stopped with current playLength of: " + _playLength);
        // A completed active playthrough resets the length and clears the active flag; either way,
        // both values are saved below.
        if (complete && _activePlaythrough)
        {
            Debug.Log("Timer upload");

            _playLength = 0; //Reset this length
            _paused = true; //We are okay --> this should/will probably never be used
            _activePlaythrough = false;
        }

        SaveData.SetFloat(CURRENT_PLAY_TIME_KEY, _playLength);
        SaveData.SetBool(ACTIVE_PLAY_KEY, _activePlaythrough);
    }

    public static void DiscardTimer()
    {
        _instance.DiscardTimer_Internal();
    }

    private void DiscardTimer_Internal()
    {
        // Only the active flag changes; nothing is saved until StopTimer.
        _activePlaythrough = false;
    }
    
    public static void ListenToLevelLoad()
    {
        _instance.ListenToLevelLoad_Internal();
    }

    private void ListenToLevelLoad_Internal()
    {
        GGWPUNLevelLoadManager.OnLevelLoaded += StartLevelTimer;
    }

    public static void ListenToLevelLoadWithReset()
    {
        _instance.ListenToLevelLoadWithReset_Internal();
    }

    private void ListenToLevelLoadWithReset_Internal()
    {
        GGWPUNLevelLoadManager.OnLevelLoaded += StartLevelTimerReset;
    }

    private void StartLevelTimer()
    {
        StartTimer_Internal(false);
        // Each handler unsubscribes itself, so it fires for just the next level load.
        GGWPUNLevelLoadManager.OnLevelLoaded -= StartLevelTimer;
    }

    private void StartLevelTimerReset()
    {
        StartTimer_Internal(true);
        GGWPUNLevelLoadManager.OnLevelLoaded -= StartLevelTimerReset;
    }
}
