using FMODUnity;
using Photon.Pun;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows one lobby avatar per connected player slot and starts the level once all players are
/// ready.
/// </summary>
public class LobbyManager : MonoBehaviour
{
    public delegate void OnCountDownEvent(int CountdownRemaining);
    public OnCountDownEvent OnCountDown;

    public int TimeTillStartOnAllReady = 3;
    /// <summary>
    /// -1 means no countdown is running. Values 0 and up mean one is in progress (see
    /// CountingDown).
    /// </summary>
    public int CountDown { get; protected set; } = -1;

    public GameObject LoadingScreenInfo;
    public bool IsVersus;
    public bool LoadoutOnly;
    public bool IsTryingToLoad { get; protected set; }

    public bool CountingDown { get { return CountDown >= 0; } }
    [SerializeField]
    private List<Transform> _lobbyPlayerParentTransforms = new List<Transform>();

    [SerializeField]
    private bool _forceLoadScene = false;
    [SerializeField, HideInInspectorIfNot("_forceLoadScene")]
    private SceneReference _sceneToLoad = null;

    [SerializeField]
    private GameObject _lobbyPlayerTemplate;

    private Dictionary<ZENMERENPlayer, LobbyPlayer> _lobbyPlayers = new Dictionary<ZENMERENPlayer, LobbyPlayer>();

    private LevelDescription _levelToLoad = null;

    protected Coroutine CountDownRoutine;

    private void Start()
    {
        // Setup all already connected players
        if (GameManager.Initialized)
        {
            foreach (ZENMERENPlayer player in GameManager.Players)
            {
                if (player) SpawnConnectedPlayer(player);
            }

            // This script will automatically spawn and despawn lobbyplayers based on the gamemanager player count
            GameManager.OnPlayerJoined += SpawnConnectedPlayer;
            GameManager.OnPlayerLeft += RemoveConnectedPlayer;

            // Make sure we're selecting the correct level for campaign, so the save progress arrows work from this window
            if (!IsVersus && !_forceLoadScene) GameSettings.SelectedCampaignLevel = GameSettings.SelectedCampaignLevel;
        }
    }

    private void SpawnConnectedPlayer(ZENMERENPlayer spawnedPlayer)
    {
        if (!spawnedPlayer) return;

        // Find the details we need
        int index = 0;
        // Only checks four slots. If the player is not found, it falls back to slot 0.
        for (int i = 0; i < 4; i++)
        {
            if (GameManager.Players[i] == spawnedPlayer)
            {
                index = i;
                break;
            }
        }
        if (index >= _lobbyPlayerParentTransforms.Count || !_lobbyPlayerParentTransforms[index])
        {
            Debug.LogError("We failed to link the parent transforms needed to spawn a lobby player");
            return;
        }

        // Disable the prespawned lobbyplayer
        _lobbyPlayerParentTransforms[index].GetChild(0).gameObject.SetActive(false);

        // Spawn the new lobbyplayer using the correct template
        GameObject newLobbyPlayer = Instantiate(_lobbyPlayerTemplate, _lobbyPlayerParentTransforms[index]);
        _lobbyPlayers[spawnedPlayer] = newLobbyPlayer.GetComponent<LobbyPlayer>();
        newLobbyPlayer.GetComponent<LobbyPlayer>().SetOwner(spawnedPlayer);

        // Make sure we're selecting a weapon we can actually use and have selected
        if (IsVersus)
        {
            spawnedPlayer.Loadout.CheckWeaponSelection();

            // Let the player set basic parameters first!
            VersusSettingsLibrary.GetCurrentSettings()?.SyncValues();

            ProfileManager.SaveWeaponLoadout(spawnedPlayer.Loadout.WeaponLoadout, spawnedPlayer.LocalPlayerIndex);
        }

        // Ready tracking only applies online and when the lobby is not loadout-only.
        if (!GGWPUNConnectionManager.IsInOfflineMode && !LoadoutOnly) spawnedPlayer.OnReady += StartOnAllReady;
    }

    private void RemoveConnectedPlayer(ZENMERENPlayer removedPlayer)
    {
        if (!_lobbyPlayers.ContainsKey(removedPlayer)) return;

        // Unregister from event
        removedPlayer.OnReady -= StartOnAllReady;

        // Disable the lobby player
        Transform lobbyPlayerParent = _lobbyPlayers[removedPlayer].transform.parent.GetChild(0);
        Destroy(_lobbyPlayers[removedPlayer].gameObject);
        _lobbyPlayers.Remove(removedPlayer);

        // And reenable the basic prespawned lobby player
        lobbyPlayerParent.gameObject.SetActive(true);
    }

    private void AssignControllerToPlayer(Controller controller, Player player)
    {
        player.controllers.AddController(controller, true);
    }

    protected void StartOnAllReady(bool ready)
    {
        // Not every player is ready
        if (GameManager.Players.Any(player => player != null && !player.Ready) || !IsCountdownValid()) TryStopCountdown();
        // Every player is ready, or we've only got 1 player, so we waited enough to go on our own
        else TryStartCountdown();
    }

    public void TryStartCountdown()
    {
        // More than one player is in, and we're ready, so we let the clock tick until we start
        if (GameManager.Players.Count(player => player != null) > 1)
        {
            // prevent any players from joining after we've started
            if (GGWPUNRoomManager.IsMasterClient) GGWPUNRoomManager.SetRoomOpen(false);
            // Starting again while already counting down replaces the handle, so the older
            // coroutine can no longer be stopped.
            CountDownRoutine = StartCoroutine(CountDownToStart());
        }
        // By this point only 1 player is in the game, we don't wait at all for the countdown in this particular case
        else
        {
            // A lone player skips the countdown, except in versus, which needs opponents.
            if (!IsVersus) TryStartLevel();
        }
    }
    public void TryStopCountdown()
    {
        if (CountDownRoutine != null)
        {
            // Let new players join
            if (GGWPUNRoomManager.IsMasterClient) GGWPUNRoomManager.SetRoomOpen(true);
            StopCoroutine(CountDownRoutine);
            CountDown = -1;
            OnCountDown?.Invoke(CountDown);
        }
    }

    protected IEnumerator CountDownToStart()
    {
        for (int i = 0; i < TimeTillStartOnAllReady; i++)
        {
            CountDown = TimeTillStartOnAllReady - i;
            OnCountDown?.Invoke(CountDown);
            // Uses real time, so a countdown of 3 takes 3 seconds even when timeScale is 0.
            yield return new WaitForSecondsRealtime(1);
        }

        CountDown = -1;

        OnCountDown?.Invoke(CountDown);

        // Make sure we're STILL valid at this point, not sure if it's necessary to double check
        if (GGWPUNRoomManager.IsMasterClient && IsCountdownValid()) TryStartLevel();
    }

    public bool IsCountdownValid()
    {
        // Campaign is always valid. Versus needs at least two clans.
        return !IsVersus || GameManager.GetClanCount() > 1;
    }

    public void TryStartLevel()
    {
        // Overrides the selected campaign or versus level when the forced scene maps to a known
        // level. Otherwise the current selection stays.
        if (_forceLoadScene) ForceLoadScene();

        LevelDescription levelToLoad = IsVersus ? GameSettings.SelectedVersusLevel : GameSettings.SelectedCampaignLevel;

        IsTryingToLoad = true;

        GGWPUNLevelLoadManager.LoadLevel(levelToLoad, LoadingScreenInfo);
    }

    private void ForceLoadScene()
    {
        // Remove last activated checkpoint from the previous level we were in
        Checkpoint.ResetLastActivatedCheckpoint();

        LevelDescription foundLevel = null;

        if (_sceneToLoad != null && _sceneToLoad.IsValid) foundLevel = LevelCollection.GetLevelFromSceneReference(_sceneToLoad);

        if (foundLevel != null)
        {
            if (LevelCollection.CampaignLevels.Contains(foundLevel)) GameSettings.SelectedCampaignLevel = foundLevel;
            else if (LevelCollection.VersusLevels.Contains(foundLevel)) GameSettings.SelectedVersusLevel = foundLevel;
        }
    }

    private void OnDestroy()
    {
        GameManager.OnPlayerJoined -= SpawnConnectedPlayer;
        GameManager.OnPlayerLeft -= RemoveConnectedPlayer;

        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            if (player) player.OnReady -= StartOnAllReady;
        }
    }
}
