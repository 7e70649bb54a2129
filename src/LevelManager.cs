using FMODUnity;
using Photon.Pun;
using UnityEngine.Rendering;
using HutongGames.PlayMaker;
using Photon.Realtime;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Base for a scene's level controller. Only one instance is kept per client; later ones destroy
/// themselves in PreStartClient.
/// </summary>
public abstract class LevelManager : ZENMERENNetworkBehaviour
{
    public delegate void LevelEnded();
    public static LevelEnded OnLevelEnded;

    public delegate void OnPlayerEvent(CoreEntity player);

    public Volume PostProcessingVolume = null;
    public GameObject SceneLights = null;

    public static bool Paused { get; protected set; }
    public static LevelManager Instance { get; protected set; }

    public static List<CoreEntity> PlayerCharacters
    {
        get
        {
            // Returns a fresh empty list when no level manager exists, so callers can iterate
            // safely, but adding to it changes nothing.
            if (!Instance) return new List<CoreEntity>();
            return Instance._playerCharacters;
        }
    }
    public static List<CoreEntity> LocalPlayerCharacters
    {
        get
        {
            if (!Instance) return new List<CoreEntity>();
            return Instance._localPlayerCharacters;
        }
    }

    protected float _totalCollectedTime = 0;

    // Start of the level is always moving to the right.
    public MoveDirection LevelDirection = MoveDirection.Right;
    public CoreEntity PlayerCharacterToSpawn = null;
    public OnPlayerEvent OnPlayerUnregistered;
    public OnPlayerEvent OnPlayerRegistered;

    protected List<CoreEntity> _playerCharacters = new List<CoreEntity>();
    protected List<CoreEntity> _localPlayerCharacters = new List<CoreEntity>();

    protected Coroutine _delayedLevelLoadCoroutine;

    protected abstract void OpenPauseWindow(Rewired.Player player);

    /// <summary>
    /// Orders objects from furthest behind to furthest ahead along LevelDirection. Falls back to
    /// searching the scene when Instance is not set yet.
    /// </summary>
    public static void SortByLevelDirection<T>(ref List<T> listToSort) where T : MonoBehaviour
    {
        LevelManager LM = Instance;

        if (!Instance) LM = FindObjectOfType<LevelManager>();

        // Coordinate structure: Up = +y, Right = +x
        listToSort.Sort((T A, T B) =>
        {
            float dif = 0;
            switch (LM.LevelDirection)
            {
                case MoveDirection.Left:
                    dif = B.transform.position.x - A.transform.position.x;
                    break;
                case MoveDirection.Up:
                    dif = A.transform.position.y - B.transform.position.y;
                    break;
                case MoveDirection.Right:
                    dif = A.transform.position.x - B.transform.position.x;
                    break;
                case MoveDirection.Down:
                    dif = B.transform.position.y - A.transform.position.y;
                    break;
            }

            // Rounds away from zero so any nonzero gap gives at least 1 or -1. For example a gap
            // of 0.2 gives 1 and -0.2 gives -1, and only an exact tie gives 0.
            return (int)(dif >= 0 ? Mathf.Ceil(dif) : Mathf.Floor(dif));
        });
    }

    protected override void PreStartClient()
    {
        // Runs before the duplicate check, so even a duplicate that is about to be destroyed
        // subscribes to OnPause and rebuilds the view IDs.
        GGWPUNUtility.RebuildExcludedViewIDs();
        base.PreStartClient();

        ControllerManager.OnPause += OpenPauseWindow;
        if (PlayMakerGUI.Instance) PlayMakerGUI.Instance.controlMouseCursor = false;

        // A second level manager destroys itself before claiming Instance, so the first one stays
        // authoritative.
        if (Instance)
        {
            Debug.LogError("There is already a level manager present, destroying this one", this);
            PhotonNetwork.Destroy(gameObject);
            return;
        }

        CanvasManager.SetCanvasEnabled(true);

        SaveData.SetBool(SaveDataDefines.FirstTime, false);

        Instance = this;


        FXSurfaceLibrary.PregenerateImpactFX();
    }
    protected override void StartClient()
    {
        base.StartClient();
        if (!FindObjectOfType<Camera>()) Instantiate(GlobalReferences.GameCameraPrefab);

        GGWPUNRoomManager.OnMasterClientChanged += MasterClientChanged;
        GenericOverlayEvents.OnOverlayActivated += PauseOnOpenOverlay;
    }
    protected override void UpdateClient()
    {
        base.UpdateClient();
        // Play time only counts outside cutscenes and loading screens. OnDestroy rounds it up, so
        // 12.1 seconds is recorded as 13.
        if (!Cutscenes.IsPlaying && !LoadingScreen.IsVisible) _totalCollectedTime += Time.deltaTime;
    }

    protected void PauseOnOpenOverlay()
    {
        // Only pause if we're local. Otherwise the opened overlay is just some UI possibly used in multiplayer
        if (GGWPUNConnectionManager.IsInOfflineMode) OpenPauseWindow(null);
    }

    public CoreEntity SpawnPlayerCharacter(Vector2 position, ZENMERENPlayer owner, EntityTeam team, bool levelLoadSpawn)
    {
        if (owner == null) return null;
        // A remote owner must spawn its own character. The request is sent to that owner's client,
        // and null is returned here because the spawn happens elsewhere.
        if (!owner.IsLocal)
        {
            // levelLoadSpawn is not sent, and the receiving RPC always passes true.
            TargetRPC("RPCSpawnPlayerCharacter", owner, position, owner, team);
            return null;
        }
        Debug.Log("Spawning player character for " + owner.name + "(" + owner.photonView.CreatorActorNr + ") at " + position);

        object[] initData = EntitySubComponent.CreateInitData(team, owner, levelLoadSpawn, -1);

        CoreEntity _newPlayer = GGWPUNUtility.PUNInstantiate(PlayerCharacterToSpawn, position, Quaternion.identity, data: initData);
        owner.AssignPlayerCharacter(_newPlayer);

        return _newPlayer;
    }
    [PunRPC]
    protected void RPCSpawnPlayerCharacter(Vector2 position, ZENMERENPlayer owner, EntityTeam team)
    {
        SpawnPlayerCharacter(position, owner, team, true);
    }

    public static void RegisterPlayerCharacter(CoreEntity entity)
    {
        if (!Instance) return;
        Debug.Log("Registering " + entity);
        // No duplicate check, so registering the same entity twice lists it twice.
        Instance._playerCharacters.Add(entity);

        if (entity.IsLocal)
        {
            Debug.Log("Registering " + entity + " as local");
            Instance._localPlayerCharacters.Add(entity);
        }

        Instance.OnPlayerRegistered?.Invoke(entity);
    }
    public static void UnregisterPlayerCharacter(CoreEntity entity)
    {
        if (!Instance) return;

        Debug.Log("Unregistering " + entity);
        Instance._playerCharacters.Remove(entity);
        // Clears the owner's buffered assignment so late joiners do not receive a character that
        // has been removed.
        entity.Owner?.ClearBufferedRPC("RPCAssignPlayerCharacter");

        if (entity.IsLocal)
        {
            Debug.Log("Unregistering " + entity + " as local");
            Instance._localPlayerCharacters.Remove(entity);
        }

        Instance.OnPlayerUnregistered?.Invoke(entity);
    }

    protected System.Collections.IEnumerator DelayedResetLevel(float timeToDelay)
    {
        yield return new WaitForSeconds(timeToDelay);
        ResetLevel();
    }

    public void ResetLevel()
    {
        Debug.Log("Resetting level");
        OnLevelEnded?.Invoke();
        // Every client raises OnLevelEnded, but only the master client issues the reload.
        if (PhotonNetwork.IsMasterClient) GGWPUNLevelLoadManager.LoadLevel(GGWPUNLevelLoadManager.ActiveScene);
    }

    public static void Pause(bool showPauseWindow = true)
    {
        if (Instance != null) Instance.Pause_Internal(showPauseWindow);
    }
    public void Pause_Internal(bool showPauseWindow = true)
    {
        // Repeated pause calls are ignored until UnPause, so OnPause fires only once per pause.
        if (Paused) return;

        if (Instance == null)
        {
            Debug.LogWarning("Tried to call pause on a null levelManager");
            return;
        }

        Paused = true;

        // We literally can't pause at all in a multiplayer online game
        if (GGWPUNConnectionManager.IsInOfflineMode) Time.timeScale = 0;

        OnPause?.Invoke();
    }

    public static void UnPause() { Instance?.UnPause_Internal(); }
    public void UnPause_Internal()
    {
        if (!Paused) return;

        Paused = false;
        // timeScale is reset even online, where it was never changed.
        Time.timeScale = 1;

        // Only invoke resume if we're NOT loading the level
        if (!GGWPUNLevelLoadManager.LoadingLevel) OnResume?.Invoke();
    }

    protected virtual void OnDestroy()
    {
        OnLevelEnded?.Invoke();
        StatManager.AddPlayTime(Mathf.CeilToInt(_totalCollectedTime));
        // Restores timeScale to 1 so a paused level being destroyed does not leave the next scene
        // frozen.
        UnPause_Internal();
        ControllerManager.OnPause -= OpenPauseWindow;
        GenericOverlayEvents.OnOverlayActivated -= PauseOnOpenOverlay;
        GGWPUNRoomManager.OnMasterClientChanged -= MasterClientChanged;
    }

    /// <summary>
    /// Static so it can run without an Instance. The master client drives the load, and other
    /// clients only save progress, unlock and wait.
    /// </summary>
    public static void CompleteAndLoadNextLevel(GameObject additionalLoadingInfo = null, UIWindow mainMenuOverrideWindow = null)
    {
        // WE NO LONGER WANT players to be able to join after this level - doing it early lets us ensure that joiners wait until the next level to respawn
        // By this point, whether we're single player or multiplayer, we want to close the room for them to connect to
        if (PhotonNetwork.IsMasterClient) GGWPUNRoomManager.KickPlayerWaitingToJoin();
        else if (GGWPUNRoomManager.WaitingForHotJoin) return;

        // We completed a campaign level (It might have been a campaign level we were playing in a multiplayer lobby, so always save this)
        ProfileManager.CompleteCampaignLevel(LevelCollection.GetCurrentCampaignLevelDescription());

        // Cleans up ghosts and ends music
        OnLevelEnded?.Invoke();

        // Stop any pending level load requests that might have been scheduled due to a MasterClient change.
        if (Instance) Instance.InterruptLevelReset();

        // first we make sure a next level exists, and if it does go to it
        LevelDescription nextLevel = LevelCollection.GetNextCampaignLevel();

        // Because the outer condition already requires a valid scene, the inner else branch that
        // reloads the selected level cannot run from here.
        if (nextLevel != null && nextLevel.Scene.IsValid && !nextLevel.DevOnly) // the next level has to actually exist
        {
            // players need to be able to select it from level select, so need to unlock it
            ProfileManager.UnlockLevel(nextLevel);

            if (PhotonNetwork.IsMasterClient)
            {
                if (nextLevel.Scene.IsValid)
                {
                    // this is more than a single level, so we're continuing an actual game
                    // set the selected level, and load it
                    GameSettings.SelectedCampaignLevel = nextLevel;


                    // Remove the last activated checkpoint from the previous level we were in
                    Checkpoint.ResetLastActivatedCheckpoint();
                    GGWPUNLevelLoadManager.LoadLevel(nextLevel.Scene, additionalLoadingInfo);
                }
                else
                {
                    // this was a single level challenge, we just load it again for the next attempt at the challenge
                    GGWPUNLevelLoadManager.LoadLevel(GameSettings.SelectedLevel, additionalLoadingInfo);
                }
            }

            return;
        }

        Checkpoint.ResetLastActivatedCheckpoint();

        // If we don't have an override window, fall back to the thank you window
        if (mainMenuOverrideWindow == null) mainMenuOverrideWindow = GlobalReferences.ThankYouWindow;

        // Non-master clients leave the room, while the master returns to the menu with the room
        // still held.
        if (PhotonNetwork.IsConnectedAndReady && !PhotonNetwork.IsMasterClient) GGWPUNRoomManager.LeaveRoom();

        GGWPUNLevelLoadManager.ReturnToMainMenu(mainMenuOverrideWindow);
    }

    public static List<CoreEntity> GetSortedPlayerCharacters(bool local)
    {
        // Sorts the shared list in place, so callers see the order change on the stored list
        // itself.
        List<CoreEntity> returnList = local ? LocalPlayerCharacters : PlayerCharacters;

        SortEntitiesByLevelDirection(ref returnList);

        return returnList;
    }

    public static void SortEntitiesByLevelDirection(ref List<CoreEntity> toSort)
    {
        // Reaching a checkpoint is not required here. Position sorting is used as soon as any
        // valid grid entity has no next checkpoint.
        float dummyDistance = 0; bool useSortByLevel = false;

        // Check if every entity has at least one checkpoint in the entity priority list, that allows us to find dist to nextCheckpoint
        foreach (CoreEntity entity in toSort)
        {
            // Null entities and entities without a grid transform are skipped and do not force
            // position sorting.
            if (!entity || !entity.HasGridTransform || entity.GridTransform.GetNextCheckpoint(ref dummyDistance) != null) continue;
            useSortByLevel = true;
            break;
        }

        if (useSortByLevel) SortByLevelDirection(ref toSort);
        else
        {
            toSort.Sort((CoreEntity A, CoreEntity B) =>
            {
                if (!A || !B || !A.HasGridTransform || !B.HasGridTransform) return 0;
                float dummyA = float.MinValue; float dummyB = float.MinValue;
                Checkpoint nextA = A.GridTransform.GetNextCheckpoint(ref dummyA);
                Checkpoint nextB = B.GridTransform.GetNextCheckpoint(ref dummyB);

                // Entities without a next checkpoint compare as equal to everything.
                if (nextA == null || nextB == null) return 0;

                // IF we have the same checkpoint id, check if we're closer to our nextCheckpoint
                if (nextA.CheckpointUniqueId == nextB.CheckpointUniqueId) return Mathf.Clamp((int)System.Math.Round(dummyA - dummyB, System.MidpointRounding.AwayFromZero), -1, 1);

                // Otherwise, sort based on their nextCheckpoint index
                return Mathf.Clamp(nextB.CheckpointUniqueId - nextA.CheckpointUniqueId, -1, 1);
            });
        }
    }

    // Grab the last player in the tracked level list that's actually visible, mere transform.GetlastChild may not be visible or important
    // (Useful for camera tracking, making sure the camera tracks someone, even if their body is hidden) 
    public static CoreEntity GetLastVisiblePlayerCharacter(bool local, CoreEntity exluded = null)
    {
        return GetSortedPlayerCharacters(local).LastOrDefault(playerCharacter => playerCharacter != null && playerCharacter.IsVisibleLocal && (playerCharacter != exluded));
    }

    protected virtual void MasterClientChanged(Player masterClient)
    {
        // Reattempt level load if we've just became the masterClient
        if (PhotonNetwork.IsMasterClient) _delayedLevelLoadCoroutine = StartCoroutine(TryResetLevel());
    }
    protected System.Collections.IEnumerator TryResetLevel()
    {
        bool cutsceneWasPlaying = Cutscenes.IsPlaying;

        // Wait until cutscene ends if one is playing - we want to give the previous masterClient a chance to finish the cutscene before reloading ...
        yield return new WaitUntil(() => !Cutscenes.IsPlaying);

        // In that end we might have left, which means one (or two) frames after the end of a cutscene we might actually become stuck without a masterClient as we won't reload the level ...
        if (cutsceneWasPlaying)
        {
            yield return null;
            yield return null;
        }

        // Cleared before ResetLevel so InterruptLevelReset does not stop a coroutine that has
        // already finished.
        _delayedLevelLoadCoroutine = null;
        ResetLevel();
    }

    // The level can attempt to reset / reload multiple times due to different reasons (Masterclient changes, and LevelNextLevel being attempted multiple)
    // This helps us cancel these attempts.
    protected void InterruptLevelReset()
    {
        if (_delayedLevelLoadCoroutine != null)
        {
            StopCoroutine(_delayedLevelLoadCoroutine);
            _delayedLevelLoadCoroutine = null;
        }
    }
}
