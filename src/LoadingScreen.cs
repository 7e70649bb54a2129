using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;

/// Loading screen window, used to send information to players on the progress of loading things such as levels and profiles
public class LoadingScreen : MonoBehaviour
{
    /// Holds the instanece of the object to persist between levels
    private static LoadingScreen _instance;

    /// UI shown next to the center spinner to display information
    [Header("Information"), SerializeField] protected TMP_Text _text = null;

    /// Used to send horizontal information on the loading process
    [SerializeField] protected SlicedFilledImage _loadingBar = null;

    /// UI shown after the loading screen opens that players click to open the window
    [Header("Exras"), SerializeField] protected GameObject _closePrompt = null;

    /// Transform target that spawns extra information while loading
    [SerializeField] protected Transform _additionalInformationTransformTarget = null;

    /// Prints log messages to the console when enabled
    [SerializeField] protected bool _verbose = false;

    /// Loading screen type title
    [Header("Localization"), SerializeField] protected LocalizedString _term_Default = null;
    [SerializeField] protected LocalizedString _term_JoiningRoom = null;
    [SerializeField] protected LocalizedString _term_LoadingLevel = null;
    [SerializeField] protected float _holdLoadingScreenMinimumTime = 1f;

    /// The title of the current loading type
    protected string _loadingType;

    /// Coroutine to track when the loading screen should close once it has introduced text
    protected Coroutine _waitToAllowCloseRoutine;

    /// Returns the instance of the Main Menu loading screen, used to open between inter-level loads
    public static LoadingScreen Instance { get { return _instance; } }

    /// Bool that tells us if the loading screen is opened and visible
    public static bool IsVisible;

    /// Event when the loadign screen opens
    public static OpenLoadingScreen OnOpenLoadingScreen;

    /// Holds the loading screen active until they press the button and hide it
    public static bool HoldOpen { get; protected set; }

    /// The current loading progress from 0 to 1
    public static float LoadingProgress { get; protected set; }

    /// Event when the loadign screen closes
    public static CloseLoadingScreen OnCloseLoadingScreen;

    /// <summary> Setting up the loading screen to be open and ready for loading </summary>
    protected void Awake()
    {
        // A second loading screen created after the first one, for example when the first scene
        // reloads, removes itself so only one instance ever holds the static reference.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        // The newly created LoadingScreen is the new instance
        _instance = this;

        // Making the loading screen persist between levels
        IsVisible = false;
        // The prompt and the object start hidden, so the first Open always runs from the inactive
        // state and clears any leftover additional information.
        _closePrompt.SetActive(false);
        gameObject.SetActive(false);
        DontDestroyOnLoad(gameObject);
    }

    /// <summary> Opens the loading screen with the specified information </summary>
    public static void Open(LoadingType loadingType = LoadingType.Default, GameObject additionalInfo = null)
    {
        // The text is set before the instance check, but UpdateText does nothing when no instance
        // exists yet.
        UpdateType(loadingType);
        if (_instance)
        {
            // Listeners are only told about the open after the screen is active, and never when no
            // instance exists.
            _instance.Open_Internal(additionalInfo);
            OnOpenLoadingScreen?.Invoke(loadingType, additionalInfo);
        }
        else
        {
            Debug.Log("Tried to open loading window but no instance was assigned yet");
        }
    }

    /// <summary> The internal call that opens the loading screen </summary>
    protected void Open_Internal(GameObject additionalInfo)
    {
        _loadingBar.FillAmount = 0;

        // Setting the default state of the menu
        if (_waitToAllowCloseRoutine != null)
        {
            StopCoroutine(_waitToAllowCloseRoutine);
        }
        _closePrompt.SetActive(false);
        if (_additionalInformationTransformTarget != null)
        {
            // Old extra content is cleared when the screen was closed or when new content replaces
            // it; reopening while visible with no new content keeps what is already shown.
            if (!gameObject.activeSelf || additionalInfo)
            {
                foreach (Transform child in _additionalInformationTransformTarget)
                {
                    Destroy(child.gameObject);
                }
            }
            if (additionalInfo)
            {
                Instantiate(additionalInfo, _additionalInformationTransformTarget);
                // Supplying extra content makes the screen wait for a key press once loading
                // reaches 1, and only Update clears this flag.
                HoldOpen = true;
            }
        }

        // Opening and showing the screen
        gameObject.SetActive(true);
        Cursor.visible = false;
        IsVisible = true;
        LogVerbose("Opened");
    }

    /// <summary> Updates the loading screen hold state when they're all done </summary>
    private void Update()
    {
        // Key presses only count once the close prompt is showing, so a press made during loading
        // cannot release the hold early.
        if (!_closePrompt.activeSelf)
        {
            return;
        }

        // Rewired may not be initialised yet during early loads, and querying controllers before
        // that is not possible.
        if (!Rewired.ReInput.isReady)
        {
            return;
        }

        // Closing down the scree if the controller actually pressed
        if (Rewired.ReInput.controllers.GetAnyButtonDown())
        {
            HoldOpen = false;
        }
    }

    /// <summary> Closing the loading screen via static call </summary>
    public static void Close()
    {
        // Close listeners only fire when the screen was actually visible, so a repeated Close does
        // not resume music twice.
        if (IsVisible)
        {
            OnCloseLoadingScreen?.Invoke();
        }
        _instance?.Close_Internal();
    }

    /// <summary> The internal call that closes the loading screen </summary>
    protected void Close_Internal()
    {
        gameObject.SetActive(false);
        // The cursor is only shown again when gameplay has not locked it, so closing into a
        // locked-cursor scene keeps it hidden.
        if (Cursor.lockState != CursorLockMode.Locked)
        {
            Cursor.visible = true;
        }
        IsVisible = false;
        LogVerbose("Closed");
    }

    /// <summary> Updates the type and main text on the loading screen </summary>
    public static void UpdateType(LoadingType loadingType)
    {
        UpdateText(loadingType);
    }

    /// <summary> Updates the main loading text </summary>
    public static void UpdateText(LoadingType loadingType)
    {
        _instance?.UpdateText_Internal(loadingType);
    }

    /// <summary> Sets the loading screen to output text </summary>
    protected void UpdateText_Internal(LoadingType loadingType)
    {
        // Picking the loading title for this loading type
        string usedValue = string.Empty;
        // Any loading type without a case here leaves the title empty.
        switch (loadingType)
        {
            case (LoadingType.Default):
                usedValue = _term_Default.ToString();
                break;
            case (LoadingType.JoiningRoom):
                usedValue = _term_JoiningRoom.ToString();
                break;
            case (LoadingType.LoadingScene):
                usedValue = _term_LoadingLevel.ToString();
                break;
            default:
                break;
        }
        _text.text = usedValue;
        // The title is cached so that SetLoadingMessage can put it in front of each status
        // message, for example "Loading Level - Profiles".
        _loadingType = usedValue;
    }

    /// <summary> Flags the loading screen as closed if it's dissapeared from opening and closing </summary>
    protected void OnDisable()
    {
        // OnDisable runs on SetActive(false) as well as on destruction, which keeps IsVisible
        // accurate however the object is hidden.
        if (_instance == this) IsVisible = false;
    }

    /// <summary> Flagging the loading screen as hidden when it is destroyed </summary>
    protected void OnDestroy()
    {
        if (_instance == this) IsVisible = false;
    }

    /// <summary> Setting the loading screen loading progress from 0 to 1 </summary>
    public static void SetLoadingProgress(float newProgress)
    {
        _instance?.SetLoadingProgress_Internal(newProgress);
    }

    /// <summary> Sets the loading screen loading progress from 0 to 1 </summary>
    protected void SetLoadingProgress_Internal(float newProgress)
    {
        // Adjusting the loading progress and its UI
        LoadingProgress = newProgress;
        _loadingBar.FillAmount = newProgress;

        // Closing down the loading screen to prompt for keypress if the user finished loading
        if (HoldOpen && _closePrompt && newProgress >= 1f)
        {
            if (_waitToAllowCloseRoutine != null)
            {
                StopCoroutine(_waitToAllowCloseRoutine);
            }
            _waitToAllowCloseRoutine = StartCoroutine(WaitToAllowClose());
        }
    }

    /// <summary> Sets the loading screen status message via static access </summary>
    public static void SetLoadingMessage(LocalizedString loadingMessage)
    {
        _instance?.SetLoadingMessage_Internal(loadingMessage);
    }

    /// <summary> Sets the loading screen loading status message </summary>
    protected void SetLoadingMessage_Internal(LocalizedString loadingMessage)
    {
        _text.text = _loadingType + " - " + loadingMessage;
    }

    /// <summary> Waits a few seconds before allowing the user to close the window </summary>
    public IEnumerator WaitToAllowClose()
    {
        // Displaying the loading bar animation letting the buer know we're done
        yield return new WaitForSecondsRealtime(_holdLoadingScreenMinimumTime);
        _closePrompt.SetActive(true);
    }

    /// <summary> Prints the log to the console if Verbose is true </summary>
    protected void LogVerbose(string log)
    {
        if (_verbose)
        {
            Debug.Log("LoadingScreen :: " + log);
        }
    }

    /// <summary> Delegate event telling players the loading screen has just opened </summary>
    public delegate void OpenLoadingScreen(LoadingType loadingType, GameObject additionalInfo);

    /// <summary> Delegate event telling listeners the loading screen has just closed </summary>
    public delegate void CloseLoadingScreen();
}
