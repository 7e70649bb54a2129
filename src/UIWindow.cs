/*
 * A base window class with a static stack keyed by priority. Only one window is registered at each
 * priority, opening a window replaces the one at its priority, and closing a window also closes
 * the one directly above it. OpenWindow runs a coroutine that hides the current window at that
 * priority, awaits the prefab's WaitUntillValidToOpen check, waits for the loading screen,
 * instantiates a copy and calls Open, which registers it. The game is paused whenever a window is
 * added and unpaused when the last one leaves. A window that brings its own EventSystem disables
 * the previous top window's, and closing re-enables the new top's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Events;
using EventSystem = UnityEngine.EventSystems.EventSystem;

public class UIWindow : MonoBehaviour
{
    /// <summary>
    /// Maps priority to window; the highest key is the top window.
    /// </summary>
    public static Dictionary<int, UIWindow> ActiveUIWindowStack { get; protected set; } = new Dictionary<int, UIWindow>();
    /// <summary>
    /// Also returns false when the stored window has already been destroyed as a Unity object.
    /// </summary>
    public static bool HasWindowOpen(int windowStackPriority) { return ActiveUIWindowStack.ContainsKey(windowStackPriority) && ActiveUIWindowStack[windowStackPriority]; }
    public static bool HasWindowOpen() { return ActiveUIWindowStack.Count > 0; }
    public static UIWindow WindowOnStack(int windowStackPriority) { if (ActiveUIWindowStack.TryGetValue(windowStackPriority, out UIWindow value)) { return value; } return null; }
    protected static void AddWindowToStack(UIWindow newWindow) 
    {
        ActiveUIWindowStack[newWindow.WindowStackPriority] = newWindow;
        if(ActiveUIWindowStack.Count > 0)
        {
            LevelManager.Pause();
        }
    }
    protected static void RemoveWindowFromStack(UIWindow removedWindow) 
    {
        // Ignores a window that is not the one registered at its priority, so a replaced window
        // being destroyed cannot remove its replacement.
        if (WindowOnStack(removedWindow.WindowStackPriority) != removedWindow) { return; }
        ActiveUIWindowStack.Remove(removedWindow.WindowStackPriority);
        if (ActiveUIWindowStack.Count <= 0)
        {
            LevelManager.UnPause();
        }
    }
    /// <summary>
    /// The top is the window with the highest priority key; with keys 0 and 2, the window at 2 is
    /// returned.
    /// </summary>
    public static UIWindow GetTopLevelWindow() { if (ActiveUIWindowStack.Count > 0) { return ActiveUIWindowStack[ActiveUIWindowStack.Keys.Max()]; } return null; }

    protected virtual void Awake()
    {
        LocalEventSystem = GetComponentInChildren<EventSystem>();
    }

    public EventSystem LocalEventSystem { get; protected set; }

    [Header("UI Window settings")]
    [Tooltip("When using a back button or using escape while this ui window is open, which window do we open")]
    public UIWindow BackWindow;
    [Tooltip("Automatically close this window when we press escape or back")]
    public bool CloseOnBack;

    [Tooltip("UI windows that share a stack priority close and override eachother when opened")]
    public int WindowStackPriority;
    [Tooltip("This enables the default enabling and disabling of the cursor based on the last input")]
    public bool UseDefaultCursorManagement = true;

    /// <summary>
    /// While set, every Back call returns without doing anything.
    /// </summary>
    public static bool SuspendBackInput = false;

    public bool IgnoreSafeArea;

    public FMODUnity.EventReference SFXReferenceOnOpen;
    [Header("Sound")]
    [Header("OnOpen")]
    public AudioSettings SFXSettingsOnOpen = new AudioSettings();
    public FMODUnity.EventReference SFXReferenceOnClose;
    [Header("OnClose")]
    public AudioSettings SFXSettingsOnClose = new AudioSettings();


    public OnBackEvent OnBacked;

    public delegate void OnBackEvent();

    protected void TryCloseWindowOnStack(int windowStackPriority)
    {
        WindowOnStack(windowStackPriority)?.Close();
    }


    public virtual void Open()
    {
        // Closes whatever already sits at this priority; that Close also closes the window one
        // priority higher.
        TryCloseWindowOnStack(WindowStackPriority);
        LoadingScreen.Close();

        PlaySFX(SFXReferenceOnOpen);

        // Only a window with its own event system turns off the previous top's, so input goes to a
        // single event system.
        if(LocalEventSystem && GetTopLevelWindow() && GetTopLevelWindow().LocalEventSystem)
        {
            GetTopLevelWindow().LocalEventSystem.gameObject.SetActive(false);
        }
        
        // Registered last, so the checks above still see the previous top window.
        AddWindowToStack(this);
    }

    public void PlaySFX(FMODUnity.EventReference SFXReference)
    {
        FMOD.Studio.EventDescription _temp;
        // Looks up the event description first so an unknown reference is skipped silently.
        FMODUnity.RuntimeManager.StudioSystem.getEventByID(SFXReference.Guid, out _temp);

        if (!_temp.isValid())
        {
            return;
        }

        FMOD.Studio.EventInstance musicInstance = FMODUnity.RuntimeManager.CreateInstance(SFXReference);

        if (!musicInstance.isValid())
        {
            return;
        }
        musicInstance.start();
        // Releasing right after start lets FMOD free the instance once it finishes playing.
        musicInstance.release();
    }

    public virtual void Close()
    {
        PlaySFX(SFXReferenceOnClose);

        // Closes only the window exactly one priority higher, whose Close closes the next one in
        // turn. With windows at 2 and 3, closing 1 closes both; with only 3 present, 3 stays open.
        TryCloseWindowOnStack(WindowStackPriority + 1);
        // Removing this window before reading the top lets the next-lower window's event system be
        // re-enabled.
        RemoveWindowFromStack(this);

        if (GetTopLevelWindow() && GetTopLevelWindow().LocalEventSystem)
        {
            GetTopLevelWindow().LocalEventSystem.gameObject.SetActive(true);
        }
        // OnDestroy then calls RemoveWindowFromStack again, which the identity check turns into a
        // no-op.
        Destroy(gameObject);
    }
    public virtual void Back()
    {
        if (SuspendBackInput)
        {
            return;
        }
        
        OnBacked?.Invoke();
        // A back window takes precedence over CloseOnBack, and it replaces this window only if it
        // shares this priority.
        if (BackWindow)
        {
            OpenWindow(BackWindow);
            return;
        }
        else if (CloseOnBack)
        {
            Close();
        }
    }

    protected virtual void Update()
    {
        if(UseDefaultCursorManagement)
        {
            // The cursor follows the last device: free and visible for keyboard or mouse, locked
            // and hidden for a joystick. Other device types leave it unchanged.
            var lastControllerType = Rewired.ReInput.controllers.GetLastActiveControllerType();
            if (lastControllerType == Rewired.ControllerType.Keyboard || lastControllerType == Rewired.ControllerType.Mouse)
            {
                UnityEngine.Cursor.lockState = CursorLockMode.None;
                UnityEngine.Cursor.visible = true;
            }
            else if (lastControllerType == Rewired.ControllerType.Joystick)
            {
                UnityEngine.Cursor.lockState = CursorLockMode.Locked;
                UnityEngine.Cursor.visible = false;
            }
        }
    }

    public static void OpenWindow<T>(T reference, UnityAction<T> onWindowCreatedClbk = null) where T : UIWindow
    {
        if (reference == null)
        {
            Debug.LogError("Tried to open window but reference to window was null");
            return;
        }
        // A window already at the target priority supplies the parent, so its replacement is
        // created under the same transform.
        CoroutineAssistant.AssistCoroutine(OpenWindowEnumerator(reference, onWindowCreatedClbk, WindowOnStack(reference.WindowStackPriority) ? WindowOnStack(reference.WindowStackPriority).transform.parent : null));
    }

    protected static IEnumerator OpenWindowEnumerator<T>(T reference, UnityAction<T> onWindowCreatedClbk, Transform parent = null) where T : UIWindow
    {
        // The current window at this priority is hidden during the wait and shown again if opening
        // fails.
        WindowOnStack(reference.WindowStackPriority)?.gameObject.SetActive(false);

        if (!parent)
        {
            if (reference.IgnoreSafeArea)
            {
                parent = CanvasManager.GetCanvasTransform();
            }
            else
            {
                parent = CanvasManager.GetSafeAreaTransform();
            }
        }

        bool successWindow = false;
        // The check runs on the prefab reference, not on an instance, so overrides see the
        // prefab's serialized fields, such as LobbyWindow's IsOffline.
        yield return reference.WaitUntillValidToOpen((bool success) => { successWindow = success; });
        if (!successWindow)
        {
            Debug.Log("We failed to open " + reference.name);
            // Since we don't want to accidently create a UIWindow because it return null
            onWindowCreatedClbk?.Invoke(null);

            WindowOnStack(reference.WindowStackPriority)?.gameObject.SetActive(true);
            yield break;
        }

        // Waits while the loading screen is held open before creating the window.
        yield return new WaitWhile(() => { return LoadingScreen.HoldOpen; });

        Debug.Log("Opening " + reference.name);
        T newUIWindow = Instantiate(reference, parent);
        // The callback receives the new instance before Open registers it on the stack.
        onWindowCreatedClbk?.Invoke(newUIWindow);

        newUIWindow.Open();
    }

    protected virtual IEnumerator WaitUntillValidToOpen(UnityAction<bool> canOpenCLBK)
    {
        // The default check waits one frame, then allows opening.
        yield return null;
        canOpenCLBK?.Invoke(true);
    }

    protected virtual void OnDestroy()
    {
        // Covers windows destroyed without Close, such as on scene unload.
        RemoveWindowFromStack(this);
    }
}
