/*
 * Runs the boot sequence as one coroutine. It first animates a pre-loading bar until the loading
 * screen exists and the splash screen ends. Then it sets up platform, save data, input, profile,
 * settings and options in turn, and each group is followed by a progress value and message on the
 * loading screen. Single-frame yields between steps let the screen redraw. It finishes by
 * returning to the main menu, starting the menu music, joining any room from a launch invite and
 * destroying its own object.
 */
using I2.Loc;
using Rewired;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class InitGame : MonoBehaviour
{
    [SerializeField]
    protected LocalizedString _loadingPlatform;
    [SerializeField]
    protected LocalizedString _initializingInput;
    [SerializeField]
    protected LocalizedString _loadingProfile;
    [SerializeField]
    protected LocalizedString _loadingOptions;
    /// <summary>
    /// This is the simulated loading length: the pre-loading bar reaches PRELOADINGBAR_MAXFILL only
    /// after 180 s, so it never shows full.
    /// </summary>
    protected const float FAKE_MAXTIME_IN_SECONDS = 180;
    protected const float PRELOADINGBAR_MAXFILL = 0.95f;
    [SerializeField]
    protected GameObject _loadingScreenInfo;
    [SerializeField]
    protected AssetReferenceGameObject LoadingScreenReference;
    /// <summary>
    /// Progress shown after each stage rises 0.27, 0.5, 0.75, 0.9 in the order the stages run.
    /// </summary>
    protected const float LOADING_SCREEN_PROGRESS_PLATFORMCONTEXT = 0.27f;
    protected const float LOADING_SCREEN_PROGRESS_INPUT = 0.5f;
    protected const float LOADING_SCREEN_PROGRESS_PROFILE = 0.75f;
    protected const float LOADING_SCREEN_PROGRESS_OPTIONS = 0.9f;
    [SerializeField]
    protected SlicedFilledImage PreLoadingBar;
    [SerializeField] private int _musicIndex;
    protected void Start()
    {
        StartCoroutine(Initialize());
    }

    public IEnumerator Initialize()
    {
        // Instantiation starts now and runs alongside the sequence; its result is only checked at
        // the end to start the menu music.
        AsyncOperationHandle<GameObject> loadingOp = LoadingScreenReference.InstantiateAsync(null, false);
        if (PreLoadingBar)
            PreLoadingBar.FillAmount = 0;

        float minResetTime = 10;
        float maxResetTime = 40;
        float timeFill = 0;

        float minStaggerDelay = 0.25f; //From an active position
        float maxStaggerDelay = 5;

        // The bar grows until timeFill reaches staggerTimestamp, then stalls for staggerDuration
        // seconds, so progress looks uneven.
        float staggerTimestamp = Random.Range(minStaggerDelay, maxStaggerDelay);

        float staggerMaintainFactor = LOADING_SCREEN_PROGRESS_PROFILE;
        
        float minStaggerDuration = 0.25f; //From an active position
        float maxStaggerDuration = 3.5f;

        float staggerDuration = Random.Range(minStaggerDuration, maxStaggerDuration);
        float staggeredDuration = staggerDuration;

        // Waits frame by frame until the loading screen instance exists and the splash screen is
        // done; the bar moves on unscaled time, and only after the splash screen.
        while (!LoadingScreen.Instance || !UnityEngine.Rendering.SplashScreen.isFinished)
        {
            if (PreLoadingBar && UnityEngine.Rendering.SplashScreen.isFinished)
            {
                if (timeFill < staggerTimestamp)
                {
                    timeFill += Time.unscaledDeltaTime;
                    // Fill is 0.95 times timeFill/180; for example, 36 s gives 0.19.
                    PreLoadingBar.FillAmount = Mathf.Lerp(0, PRELOADINGBAR_MAXFILL, timeFill / FAKE_MAXTIME_IN_SECONDS);

                    // Past 180 s, timeFill is wound back to a random 10 to 40 s, about 0.05 to
                    // 0.21 fill, with a new stall scheduled after it.
                    if (timeFill > FAKE_MAXTIME_IN_SECONDS)
                    {
                        timeFill = Random.Range(minResetTime, maxResetTime);
                        staggerTimestamp = timeFill + Random.Range(minStaggerDelay, maxStaggerDelay);
                    }    
                }
                else
                {
                    staggerDuration -= Time.unscaledDeltaTime;

                    if(staggerDuration <= 0)
                    {
                        // A finished stall adds three quarters of its length to timeFill, the
                        // factor being LOADING_SCREEN_PROGRESS_PROFILE. For example, a 2 s stall
                        // adds 1.5 s, so the bar jumps ahead before the next stall point and
                        // length are drawn.
                        timeFill += staggeredDuration * staggerMaintainFactor;
                        staggerTimestamp += Random.Range(minStaggerDelay, maxStaggerDelay);
                        staggerDuration = Random.Range(minStaggerDuration, maxStaggerDuration);
                        staggeredDuration = staggerDuration;
                    }
                }
            }

            yield return null;
        }

        LoadingScreen.Open(LoadingType.LoadingScene, _loadingScreenInfo);

        LoadingScreen.SetLoadingMessage(_loadingPlatform);

        GameObject log = new GameObject("Logger");
        log.AddComponent<Logger>();
        Debug.Log("Initializing Game");

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        GogGalaxyManager.Init();

        // The value is discarded; only reading Instance matters.
        _ = GenericOverlayEvents.Instance;

        Debug.Log("Started platform based context");
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_PLATFORMCONTEXT);

        LoadingScreen.SetLoadingMessage(_initializingInput);
        yield return null;

        SaveData.Init();
        Debug.Log("Initialized Save Data");

        yield return null;
        Instantiate(GlobalReferences.InputManagerPrefab).gameObject.AddComponent<ControllerManager>();
        Debug.Log("Created Rewired input");

        // Keeps this object, and so this coroutine, alive through any scene load done by the later
        // main-menu return.
        DontDestroyOnLoad(gameObject);
        yield return null;

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_INPUT);

        LoadingScreen.SetLoadingMessage(_loadingProfile);
        ProfileManager.LoadProfileProgress();
        Debug.Log("Loaded Profile");
        yield return null;

        GameSettings.LoadGameSettings();
        Debug.Log("Loaded Game Settings");
        yield return null;

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_PROFILE);

        LoadingScreen.SetLoadingMessage(_loadingOptions);
        yield return Options.LoadAndApplyAsync();
        Debug.Log("Loaded and applied options");
        yield return null;

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_OPTIONS);

        if (PlayMakerGUI.Instance)
        {
            PlayMakerGUI.Instance.controlMouseCursor = false; //Reset PlayMakerGUI behavior
        }
        yield return null;

        Cursor.SetCursor(GlobalReferences.MenuCursor, GlobalReferences.MenuCursorHotspot, CursorMode.Auto);

        Debug.Log("Returning to main menu");
        yield return GGWPUNLevelLoadManager.ReturnToMainMenuAndOpenWindow(null, new MessageBoxDescriptionOneOption());
        Debug.Log("Opened Main Menu");

        //We activate the main menu music after the game is already running to sync better
        if (loadingOp.IsDone && loadingOp.Result != null)
        {
            // _musicIndex must be a valid child index of the loading screen root; if instantiation
            // is not done or has no result, the music stays off.
            GameObject child = loadingOp.Result.transform.GetChild(_musicIndex).gameObject;
            child.SetActive(true);
        }

        //For entry from a room invite
        System.String roomCode = GenericRichPresenceImplementation.ConsumeLaunchRoomCode();
        // The code is consumed, so an invite is acted on once; a null or empty code means a normal
        // start.
        if (string.IsNullOrEmpty(roomCode) == false)
        {
            Debug.Log("Trying to join room from invite " + roomCode);
            GGWPUNRoomManager.TryJoinRoomFromInvite(roomCode);
        }
        Debug.Log("Finished and destroying this object");
        Destroy(gameObject);
        yield break;
    }

    private IEnumerator StartSteam()
    {
        yield return null;
    }
}
