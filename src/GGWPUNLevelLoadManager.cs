using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using FMODUnity;
using FMOD.Studio;
using System;

public class GGWPUNLevelLoadManager : IOnEventCallback
{
    private static GGWPUNLevelLoadManager _instance = null;
    public delegate void OnLevelLoadEvent();
    public static OnLevelLoadEvent OnStartLevelLoad;
    public static OnLevelLoadEvent OnLevelLoaded;
    public static OnLevelLoadEvent OnLevelStart; 

    public static bool LoadingLevel { get; protected set; }
    public static float LevelLoadingProgress { get { return PhotonNetwork.LevelLoadingProgress; } }
    public static SceneReference ActiveScene;

    protected const float LOADING_SCREEN_PROGRESS_PREPARELEVELLOAD = 0.1f;
    protected const float LOADING_SCREEN_PROGRESS_CLEANUP = 0.2f;
    protected const float LOADING_SCREEN_PROGRESS_LOADANDSYNC = 0.8f;
    protected const float LOADING_SCREEN_PROGRESS_GENERATEPREFABPOOL = 0.9f;
    protected const float LOADING_SCREEN_PROGRESS_COMPLETE = 1f;

    private const byte LOAD_LEVEL_EVENT = 1;
    private const byte RETURN_TO_LOBBY_EVENT = 2;
    private const string GAME_MODE_PROPERTY = "C5";
    private const string CAMPAIGN_STATE_PROPERTY = "C6";
    private const string MAIN_MENU_SCENE_NAME = "MainMenu";

    public GGWPUNLevelLoadManager()
    {
    }

    static GGWPUNLevelLoadManager()
    {
        if (_instance == null)
        {
            _instance = new GGWPUNLevelLoadManager();
            PhotonNetwork.AddCallbackTarget(_instance);
        }
    }

    public static GGWPUNLevelLoadManager Init()
    {
        return _instance;
    }

    // Load a level by scene reference.
    public static void LoadLevel(SceneReference level, GameObject loadingScreenInfo = null)
    {
        //If this is Master, we tell everyone else to also load and then also load ourselves
        if (PhotonNetwork.IsMasterClient && !PhotonNetwork.OfflineMode)
        {
            GGWPUNUtility.RaiseEvent(LOAD_LEVEL_EVENT, new object[] { level.SceneAssetReference.AssetGUID });
            GGWPUNRoomManager.SetCustomProperty(CAMPAIGN_STATE_PROPERTY, "Loading");
            // Lock lobby for the duration of the load
            GGWPUNRoomManager.SetRoomOpen(false);
            // The event reaches the others only, so the host loads here, synced with them.
            CoroutineAssistant.AssistCoroutine(LoadLevelInternal(level, true, loadingScreenInfo));
        }
        else
        {
            CoroutineAssistant.AssistCoroutine(LoadLevelInternal(level, false, loadingScreenInfo));
        }
    }

    // A coroutine as part of loading a level that sends photon calls to members even when 
    // they haven't implicitly called the photoncalls, this is IMPORTANT!
    // Doing this causes the client to also load in levels.
    private static IEnumerator PhotonCallThread()
    {
        // Result from OperationRequest
        yield return new WaitUntil(() => LoadingLevel);
        while (LoadingLevel)
        {
            // Steam lib requires lower framerate to function for some reason
            yield return new WaitForSeconds(.15f);
            //The callback of this actually performs custom photon events etc.
            PhotonNetwork.NetworkingClient.Service();
            //This is what makes the function busyLoop until we are complete, maybe.
            do
            {
            } while (PhotonNetwork.NetworkingClient.LoadBalancingPeer.SendOutgoingCommands());
        }
    }

    // Load a level by level description.
    public static void LoadLevel(LevelDescription level, GameObject loadingScreenInfo = null)
    {
        if (level == null)
        {
            return;
        }

        LoadLevel(level.Scene, loadingScreenInfo);
    }

    // Used on death screen or pause screen.
    public static void ReturnToMainMenu(UIWindow uiWindow = null, MessageBoxDescriptionOneOption errorMessage = default)
    {
        CoroutineAssistant.AssistCoroutine(ReturnToMainMenuAndOpenWindow(uiWindow, errorMessage));
    }

    // Minimalist return to mainmenu, doesn't sync other clients. Used by Offline singleplayer and splitscreen.
    public static IEnumerator ReturnToMainMenu_Enumerator(bool synced, bool unloadReusedAudio = true)
    {
        if (SceneManager.GetActiveScene().name == MAIN_MENU_SCENE_NAME)
        {
            yield break;
        }

        // End the level.
        LevelManager.OnLevelEnded?.Invoke();

        // Level load.
        yield return LoadLevelInternal(LevelCollection.MainMenuScene, synced, null);

        if (unloadReusedAudio)
            yield return UnloadReusedAudio();

        yield return LoadMainMenuAudio();
    }

    // Auxiliary function if we dont want to chain 2 routines on local only mode.
    // The double routine thing Might be better but for now this works.
    public static IEnumerator ReturnToMainMenuAndOpenWindow(UIWindow uiWindow, MessageBoxDescriptionOneOption errorMessage)
    {
        yield return ReturnToMainMenu_Enumerator(false, (uiWindow) != null);
        GGWPUNConnectionManager.TryDisconnect();
        GenericRichPresenceImplementation.SetInMainMenu();
        if (uiWindow)
        {
            UIWindow.OpenWindow(uiWindow);
        }
        else
        {
            UIWindow.OpenWindow(GlobalReferences.DefaultMainMenuWindow);
        }
        if (!string.IsNullOrEmpty(errorMessage.Message.mTerm))
            MessageBox.Create(errorMessage, null, null);
    }

    public static void ReturnToLobby()
    {
        // End the level.
        LevelManager.OnLevelEnded?.Invoke();
        if (PhotonNetwork.IsMasterClient && !PhotonNetwork.OfflineMode)
        {
            GGWPUNUtility.RaiseEvent(RETURN_TO_LOBBY_EVENT, new object[] { });
        }
        // The event reaches the others only, so the host returns here too.
        CoroutineAssistant.AssistCoroutine(ReturnToLobbyInternal());
    }

    private static IEnumerator ReturnToLobbyInternal()
    {
        yield return ReturnToMainMenu_Enumerator(true);
        OpenLobbyWindow();
        if (PhotonNetwork.IsMasterClient)
        {
            //Unlock the lobby for player joining.
            GGWPUNRoomManager.SetRoomOpen(true);
            GGWPUNRoomManager.SetCustomProperty(CAMPAIGN_STATE_PROPERTY, "Lobby");
        }
    }

    public static void OpenLobbyWindow()
    {
        if (GGWPUNConnectionManager.IsInOfflineMode)
        {
            if (GGWPUNRoomManager.GetCustomProperty<int>(GAME_MODE_PROPERTY) != 0) //Versus
            {
                UIWindow.OpenWindow(GlobalReferences.DefaultOfflineVersusLobby);
            }
            else //Campaign
            {
                UIWindow.OpenWindow(GlobalReferences.DefaultOfflineCampaignLobby);
            }
        }
        else
        {
            if (GGWPUNRoomManager.GetCustomProperty<int>(GAME_MODE_PROPERTY) != 0) //Versus
            {
                UIWindow.OpenWindow(GlobalReferences.DefaultOnlineVersusLobby);
            }
            else //Campaign
            {
                UIWindow.OpenWindow(GlobalReferences.DefaultOnlineCampaignLobby);
            }
        }
    }

    // Used for syncing across all clients
    public void OnEvent(EventData photonEvent)
    {
        if(PhotonNetwork.NetworkClientState == ClientState.Leaving)
        {
            return;
        }
        switch (photonEvent.Code)
        {
            case LOAD_LEVEL_EVENT:
                CoroutineAssistant.AssistCoroutine(LoadLevelInternal(new SceneReference((string)((object[])photonEvent.CustomData)[0]), true, null));
                CoroutineAssistant.AssistCoroutine(PhotonCallThread());
                break;
            case RETURN_TO_LOBBY_EVENT:
                CoroutineAssistant.AssistCoroutine(ReturnToLobbyInternal());
                break;
        }
    }

    // The level load function that is called internally.
    private static IEnumerator LoadLevelInternal(SceneReference sceneReference, bool networkSync, GameObject loadingScreenInfo)
    {
        string prevSceneIndex = SceneManager.GetActiveScene().name;
        bool cameFromHotJoin = GGWPUNRoomManager.WaitingForHotJoin;
        LoadingScreen.Open(LoadingType.LoadingScene, loadingScreenInfo);
        LoadingScreen.SetLoadingMessage(GlobalReferences.PrepareLevelLoad);

        // Pause the audio system temporarily
        AudioManager.MuteAudio();
        // Initialize default properities as a just in case
        GGWPUNCustomPlayerProperties.InitCustomPlayerProperties();
        SaveData.WriteSaveData();
        yield return PrepareLevelLoad(networkSync);

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_PREPARELEVELLOAD);
        LoadingScreen.SetLoadingMessage(GlobalReferences.Cleanup);
        yield return CleanUpInstantiatedObjects(networkSync);
        if (networkSync && !PhotonNetwork.IsConnectedAndReady)
        {
            LogVerbose("Early out of level load because we are no longer connected");
            yield break;
        }

        if (SceneManager.GetActiveScene().name == MAIN_MENU_SCENE_NAME)
        {
            // Unload MainMenu audio.
            yield return UnloadMainMenuAudio();

            // Load reuseable audio previous level doesn't release (legacy freakout).
            yield return LoadReuseableAudio();
        }

        // Unload level audio.
        yield return UnloadLevelAudio(LevelCollection.GetCurrentCampaignLevelDescription());

        OnStartLevelLoad?.Invoke();
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_CLEANUP);
        LoadingScreen.SetLoadingMessage(GlobalReferences.LoadAndSync);

        // Lookup and set both from and to levels.
        LevelType fromLevelType;
        LevelCollection.GetLevelFromSceneReference(ActiveScene, out fromLevelType);
        LevelType toLevelType;
        LevelDescription nextLevel = LevelCollection.GetLevelFromSceneReference(sceneReference, out toLevelType);
        // Load next level audio.
        yield return LoadLevelAudio(nextLevel);

        // Mark this connection to wait to all other cnnections being ready to load the level
        GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.WAITING_TO_LOAD_LEVEL, true);
        // Wait untill all connections are waiting to load the level
        if (networkSync)
        {
            if (!PhotonNetwork.IsConnectedAndReady)
            {
                LogVerbose("Early out of level load because we are no longer connected");
                yield break;
            }
            LogVerbose("Marked this connection as waiting for other players before loading level");
            yield return new WaitUntil(() => AllConnectionsWaitingToLoadLevel());
            if (!PhotonNetwork.IsConnectedAndReady)
            {
                LogVerbose("Early out of level load because we are no longer connected");
                yield break;
            }
        }
        yield return LoadAndSyncLevel(sceneReference, networkSync);

        // Let others listen to this OnLevelLoaded event that the scene is loaded.
        OnLevelLoaded?.Invoke();

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_LOADANDSYNC);
        LoadingScreen.SetLoadingMessage(GlobalReferences.GeneratingPrefabPool);

        // Characterprefab
        CharacterPrefabPool characterPool = PhotonNetwork.PrefabPool as CharacterPrefabPool;
        if (characterPool)
        {
            while (characterPool.PregenerationProgress < 1f)
            {
                yield return characterPool.PregeneratePool();
                LoadingScreen.SetLoadingProgress(Mathf.Lerp(LOADING_SCREEN_PROGRESS_LOADANDSYNC, LOADING_SCREEN_PROGRESS_GENERATEPREFABPOOL,
                    characterPool.PregenerationProgress));
            }
        }
        
        GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.FINISHED_LOADING, true);
        LogVerbose("Marked this connection as finished loading");
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_GENERATEPREFABPOOL);
        yield return CompleteLevelLoad(networkSync);

        GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.WAITING_TO_LOAD_LEVEL, false);
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_COMPLETE);
        yield return new WaitWhile(() => LoadingScreen.HoldOpen);
        if (!cameFromHotJoin)
        {
            // If SceneManager has a different active scene than previousScene, play cutscene
            if (SceneManager.GetActiveScene().name != prevSceneIndex && Checkpoint.LastActivatedCheckpointID == 0)
            {
                yield return CutsceneNetworkManager.PrepareAndPlayCutscene(nextLevel);
            }
        }

        // Let others listen to this OnLevelStart event that the level has started.
        OnLevelStart?.Invoke();
        LoadingScreen.Close();
        if (PhotonNetwork.IsMasterClient)
        {
            // If we are master, opens the room after the level has loaded when hot join is allowed
            GGWPUNRoomManager.SetRoomOpen(GGWPUNRoomManager.CurrentProperties.AllowHotJoin);

            //Set that the match has been started.
            GGWPUNRoomManager.SetCustomProperty(CAMPAIGN_STATE_PROPERTY, "Playing");
        }
        
        yield return new WaitForEndOfFrame();
    }

    public static void SetLoadingLevel(bool loadingLevel)
    {
        if (loadingLevel == LoadingLevel)
        {
            return;
        }

        GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.FINISHED_LOADING, !loadingLevel);
        if (loadingLevel)
        {
            LoadingLevel = loadingLevel;
            OnStartLevelLoad?.Invoke();
            return;
        }

        OnLevelLoaded?.Invoke();
        CoroutineAssistant.AssistCoroutine(WaitUntillAllConnectionFinishedLoading());
    }

    private static IEnumerator WaitUntillAllConnectionFinishedLoading()
    {
        yield return new WaitUntil(() => AllConnectionsFinishedLoading());
        LogVerbose("All connections have finished loading");
        LoadingLevel = false;
        OnLevelStart?.Invoke();
    }

    private static bool AllConnectionsReadyForLevelLoad()
    {
        return GGWPUNCustomPlayerProperties.AllConnectionsProperty(CustomPlayerProperty.FINISHED_LOADING, false);
    }
    private static bool AllConnectionsFinishedLoading()
    {
        return GGWPUNCustomPlayerProperties.AllConnectionsProperty(CustomPlayerProperty.FINISHED_LOADING, true);
    }
    private static bool AllConnectionsCleaningUp()
    {
        return GGWPUNCustomPlayerProperties.AllConnectionsProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, true);
    }
    private static bool AllConnectionsExceptPlayerCleaningUp(Photon.Realtime.Player player)
    {
        return GGWPUNCustomPlayerProperties.AllConnectionsExceptPlayerProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, true, player);
    }
    private static bool AllConnectionsExceptPlayerCleanedUp(Photon.Realtime.Player player)
    {
        return GGWPUNCustomPlayerProperties.AllConnectionsExceptPlayerProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, false, player);
    }
    private static bool MasterConfirmedCleanUpStart()
    {
        return GGWPUNCustomPlayerProperties.GetProperty<bool>(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, false, PhotonNetwork.MasterClient);
    }
    private static bool MasterCleanedUp()
    {
        return !GGWPUNCustomPlayerProperties.GetProperty<bool>(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, false, PhotonNetwork.MasterClient);
    }
    private static bool AllConnectionsCleanedUp()
    {
        return GGWPUNCustomPlayerProperties.AllConnectionsProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, false); 
    }
    private static bool AllConnectionsWaitingToLoadLevel()
    {
        return GGWPUNCustomPlayerProperties.AllConnectionsProperty(CustomPlayerProperty.WAITING_TO_LOAD_LEVEL, true);
    }

    private static IEnumerator PrepareLevelLoad(bool networkSync)
    {
        GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.FINISHED_LOADING, false);
        GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, false);
        yield return null;
        LoadingLevel = true;
        LogVerbose("Marked this connection as ready to begin loading");

        yield return GGWPUNCustomPlayerProperties.SyncProperty(CustomPlayerProperty.FINISHED_LOADING, false, networkSync);
        LogVerbose("All connections are confirmed ready to load level");
    }

    private static IEnumerator CleanUpInstantiatedObjects(bool networkSync)
    {
        yield return GGWPUNCustomPlayerProperties.SyncProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, true, networkSync);
        LogVerbose("All connections have started cleaning up");
        //Ocessionally destroy calls fail due to instantiated objects never being initialized, to counter that we collect all the Photonviews here.
        HashSet<PhotonView> ownedNetworkedObjects = new HashSet<PhotonView>();
        foreach (var view in PhotonNetwork.PhotonViews)
        {
            if (view.isRuntimeInstantiated && view.IsMine)
            {
                if (view.gameObject.scene.name != "DontDestroyOnLoad")
                {
                    ownedNetworkedObjects.Add(view);
                }
            }
        }
        foreach (var view in ownedNetworkedObjects)
        {
            PhotonNetwork.Destroy(view);
        }
        LogVerbose("Sent networked destroy for all locally instantiated network-objects");
        if (!GGWPUNConnectionManager.IsInOfflineMode && GGWPUNConnectionManager.IsConnected)
        {
            PhotonNetwork.SendAllOutgoingCommands();
        }
        if (networkSync)
            yield return new WaitWhile(() => PhotonNetwork.PhotonViews.Any(view => view.gameObject.scene.buildIndex >= 0 && view.isRuntimeInstantiated));
        yield return GGWPUNCustomPlayerProperties.SyncProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, false, networkSync);
        LogVerbose("All connections are finished cleaning up");
        yield return null;
    }

    // Silence audio, unload specific bank then wait for things to unload. (lazy)
    private static IEnumerator UnloadAudio(params string[] banks)
    {
        // Unmute locked audio while level is unloading
        AudioManager.ResumeVoice();

        ///!!!!! Not the same as wanting to stop music !!!!!///
        AudioManager.MuteVoice();

        // Wait untill all mute requests have been cleared from the mute stack before continuing
        yield return new WaitUntil(() => AudioManager.VoiceLockedStack.Count <= 0);

        AudioManager.ResumeVoice();

        if (banks.Length > 0)
        {
            // Unload audio bank.
            AudioManager.UnloadBanks(banks);

            // Wait for unloading to avoid freakouts in fmod.
            while (AnyBankLoadingState(LOADING_STATE.UNLOADING))
            {
                yield return null;
            }

            // Log info about loaded and unloaded banks in FMOD
            LogAudioBankState("State after unloading audio");
        }
    }

    // Unload both music and fx for a level at the same time.
    private static IEnumerator UnloadLevelAudio(LevelDescription levelDesc)
    {
        if (levelDesc != null)
        {
            // Unload music and sfx banks.
            yield return UnloadAudio(levelDesc.SoundBanks.ToArray());
            yield return UnloadAudio(levelDesc.MusicBank);

            // Log info about loaded and unloaded banks in FMOD
            LogAudioBankState("State after unloading audio");
        }

    }

    // Unload the reusable sound banks.
    private static IEnumerator UnloadReusedAudio()
    {
        yield return UnloadAudio(LevelCollection.ReusableSoundBanks.ToArray());
    }

    // Unload the sound banks of the Mainmenu.
    private static IEnumerator UnloadMainMenuAudio()
    {
        yield return UnloadAudio(LevelCollection.MainMenuSoundBanks.ToArray());
    }

    // Load the reusable sound banks.
    private static IEnumerator LoadReuseableAudio()
    {
        yield return LoadAudio(LevelCollection.ReusableSoundBanks.ToArray());
    }


    // Load in both music for Mainmenu.
    private static IEnumerator LoadMainMenuAudio()
    {
        yield return LoadAudio(LevelCollection.MainMenuSoundBanks.ToArray());
    }

    // Load specific music bank and wait for things to load.
    private static IEnumerator LoadAudio(params string[] banks)
    {
        if (banks.Length > 0)
        {
            // Load audio bank.
            AudioManager.LoadBanks(banks);

            // Wait for loading to avoid freakouts in fmod.
            while (AnyBankLoadingState(LOADING_STATE.LOADING))
            {
                yield return null;
            }

            // Wait for additional async operations in fmod to compleate (Not run in the editor fmod plugin so id rather not risk it for testing)
            while (RuntimeManager.AnyBankLoading())
            {
                yield return null;
            }

            // Log info about loaded and unloaded banks in FMOD
            LogAudioBankState("State after loading audio");
        }
    }

    // Load in both music and fx for a level at the same time.
    private static IEnumerator LoadLevelAudio(LevelDescription levelDesc)
    {
        if (levelDesc != null)
        { 
            // Load music and sfx banks.
            yield return LoadAudio(levelDesc.SoundBanks.ToArray());
            yield return LoadAudio(levelDesc.MusicBank);
        }

    }

    private static void LogAudioBankState(string comment)
    {
#if UNITY_EDITOR
        Bank[] loadedBankList;
        RuntimeManager.StudioSystem.getBankList(out loadedBankList);
        Debug.Log("Amount of loaded banks: " + loadedBankList.Length + "   [" + comment + "]");
        foreach (Bank bank in loadedBankList)
        {
            bank.getPath(out string bankPath);
            Debug.Log(bankPath);
        }
#endif
    }

    // If we are awaiting two or more banks, check if they are all in a certain desired loaded state. (avoid 100% being mistakenly triggered when some are still loading)
    private static bool AnyBankLoadingState(LOADING_STATE loadingState)
    {
        Bank[] loadedBankList;
        bool anyInState = false;
        RuntimeManager.StudioSystem.getBankList(out loadedBankList);
        foreach (Bank bank in loadedBankList)
        {
            bank.getLoadingState(out LOADING_STATE state);
            anyInState |= state == loadingState;
        }
        return anyInState;
    }

    private static int GetBankCountInLoadingState(LOADING_STATE loadingState)
    {
        Bank[] loadedBankList;
        int bankCount = 0;
        RuntimeManager.StudioSystem.getBankList(out loadedBankList);
        foreach (Bank bank in loadedBankList)
        {
            bank.getLoadingState(out LOADING_STATE state);
            if(state == loadingState) bankCount++;
        }
        return bankCount;
    }

    private static IEnumerator LoadAndSyncLevel(SceneReference sceneReference, bool networkSync)
    {
        PhotonNetwork.AutomaticallySyncScene = networkSync && GGWPUNRoomManager.IsMasterClient;

        // Destroy prev scene reference if we havent already
        if (ActiveScene != null)
        {
            ActiveScene.SceneAssetReference.ReleaseAsset();
        }

        if (PhotonNetwork.AutomaticallySyncScene)
        {
            PhotonNetwork.SetLevelInPropsIfSynced(sceneReference.SceneAssetReference.AssetGUID);
        }

        // Holds the thread until we are done loading the loading screen scene.
        PhotonNetwork.IsMessageQueueRunning = false;
        PhotonNetwork.loadingLevelAndPausedNetwork = true;

        AsyncOperationHandle<SceneInstance> levelLoadOperation = sceneReference.SceneAssetReference.LoadSceneAsync(LoadSceneMode.Single, false);

        PhotonNetwork.AutomaticallySyncScene = false;
        ActiveScene = sceneReference;

        while (!levelLoadOperation.IsDone)
        {
            LoadingScreen.SetLoadingProgress(Mathf.Lerp(LOADING_SCREEN_PROGRESS_CLEANUP, LOADING_SCREEN_PROGRESS_LOADANDSYNC, levelLoadOperation.PercentComplete));
            yield return null;
        }

        AsyncOperation asyncActivate = levelLoadOperation.Result.ActivateAsync();

        while (!asyncActivate.isDone || !AudioManager.FmodAssetsLoaded)
        {
            LoadingScreen.SetLoadingProgress(Mathf.Lerp(LOADING_SCREEN_PROGRESS_CLEANUP, LOADING_SCREEN_PROGRESS_LOADANDSYNC, asyncActivate.progress));
            yield return null;
        }
    }

    private static IEnumerator CompleteLevelLoad(bool networkSync)
    {
        // Wait untill all connections are finished loading
        yield return new WaitUntil(() => AllConnectionsFinishedLoading());
        LogVerbose("All connections have finished loading");
        LoadingLevel = false;
    }

    private static void LogVerbose(string message)
    {

    }
    private static void LogWarningVerbose(string message)
    {

    }
}
