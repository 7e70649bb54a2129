/*
 * Keeps a persistent singleton that owns two four-slot tables, one of every registered player and
 * one of local players only, and exposes them through static accessors. CreateGame instantiates
 * the prefab from GlobalReferences, keeps it across scene loads and hooks the stat and
 * favourite-time trackers to OnPlayerJoined, while DestroyGame unhooks them and destroys it. The
 * static accessors go through ValidateInstance, which falls back to finding a GameManager already
 * in the scene. RegisterPlayer and UnregisterPlayer fill and clear slots, keep the counts in step
 * and raise the join and leave events.
 */
using UnityEngine;
using Photon.Pun;
using System.Linq;

public class GameManager : MonoBehaviour
{
    public delegate void OnPlayerJoinedEvent(ZENMERENPlayer spawnedPlayer);
    public static OnPlayerJoinedEvent OnPlayerJoined;

    public delegate void OnPlayerLeftEvent(ZENMERENPlayer spawnedPlayer);
    public static OnPlayerLeftEvent OnPlayerLeft;

    private static GameManager _instance;

    /// <summary>
    /// A player's slot here is the index stored on it; empty slots stay null, so callers must
    /// null-check entries.
    /// </summary>
    private ZENMERENPlayer[] _localPlayers = new ZENMERENPlayer[4];
    private ZENMERENPlayer[] _players = new ZENMERENPlayer[4];

    public static ZENMERENPlayer[] LocalPlayers
    {
        get
        {
            if (!ValidateInstance())
            {
                // Without a manager a fresh array of four nulls is returned, so anything written
                // into it is lost.
                return new ZENMERENPlayer[4];
            }

            return _instance._localPlayers;
        }
    }

    public static ZENMERENPlayer FirstLocalPlayer
    {
        get 
        {
            if (!ValidateInstance())
            {
                return null;
            }

            // Gives the lowest-indexed occupied local slot, or null when all four are empty.
            return _instance._localPlayers.FirstOrDefault(player => player != null);
        }
    }

    public static ZENMERENPlayer[] Players
    {
        get
        {
            if (!ValidateInstance())
            {
                return new ZENMERENPlayer[4];
            }

            return _instance._players;
        }
    }

    public static int PlayerCount { get; protected set; }
    public static int LocalPlayerCount { get; protected set; }

    public static bool Initialized
    {
        // Uses UnityEngine.Object's bool conversion, so a destroyed manager also reads as false.
        get => _instance;
    }

    public static GameManager CreateGame()
    {
        if (_instance != null)
        {
            Debug.LogWarning("We tried to create a game manager when a gamemanager still exists. Make sure you destroy the previous manager before creating a new one");
            // Returning the existing manager keeps its player tables and counts instead of
            // resetting them.
            return _instance;
        }

        LogVerbose($"Creating Game manager");
        // A new manager starts with empty player tables, so the counts start again too.
        PlayerCount = 0;
        LocalPlayerCount = 0;
        _instance = Instantiate(GlobalReferences.GameManagerPrefab);
        DontDestroyOnLoad(_instance.gameObject);
        // Subscriptions made here are removed in DestroyGame, so each create and destroy pair
        // leaves OnPlayerJoined as it was.
        _instance.LinkDelegatesForGameManager();
        return _instance;
    }

    private void Start()
    {
        // Start also runs for a manager placed directly in a scene; when another one is already
        // registered, the newcomer destroys itself so only one instance holds the tables.
        if (_instance != this && _instance != null)
        {
            Debug.LogWarning("We found a game manager but another game manager was already set as the instance. Keeping the old one and destroying the new one");
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    public static void DestroyGame()
    {
        if (!ValidateInstance())
        {
            return;
        }

        LogVerbose($"Destroying Game manager");
        _instance.UnLinkDelegatesForGameManager();
        Destroy(_instance.gameObject);
        // Destroy is deferred to the end of the frame, so clearing the reference lets a CreateGame
        // in the same frame see that no manager exists.
        _instance = null;
    }

    protected void LinkDelegatesForGameManager()
    {
        OnPlayerJoined += StatManager.RegisterPlayer;
        OnPlayerJoined += FavouriteTimeTrackerManager.RegisterPlayer;
    }

    protected void UnLinkDelegatesForGameManager()
    {
        OnPlayerJoined -= StatManager.RegisterPlayer;
        OnPlayerJoined -= FavouriteTimeTrackerManager.RegisterPlayer;
    }

    /// <summary>
    /// Spawn the local player. This function is no longer called automatically after joining a game. 
    /// If you want to spawn a player, you need to call this function in order to do so.
    /// </summary>
    /// <param name="hasPlayerCharacter">Is false if we want to spawn a cameraman instead of a character</param>
    public static ZENMERENPlayer SpawnLocalPlayer(bool hasPlayerCharacter = true)
    {
        if (!ValidateInstance())
        {
            return null;
        }

        LogVerbose($"Creating player");
        return GGWPUNUtility.PUNInstantiate<ZENMERENPlayer>(GlobalReferences.PlayerToSpawn, 
            (byte)0, ZENMERENPlayer.CreateInitData(AccountManager.AccountName, hasPlayerCharacter));
    }

    private static bool ValidateInstance()
    {
        if (_instance == null)
        {
            // Adopts a manager that exists in the scene but was not made through CreateGame or has
            // not yet run its Start.
            _instance = FindObjectOfType<GameManager>();

            if (_instance == null)
            {
                LogVerbose($"Attempted to call static Game manager function but no instance of the gamemanager has been created yet");
            }
        }

        return _instance != null;
    }

    public static void RegisterPlayer(ZENMERENPlayer newPlayer)
    {
        if (newPlayer == null || !ValidateInstance())
        {
            return;
        }

        // Takes the first empty slot and stores its index on the player; if all four are taken the
        // player gets no slot and PlayerCount stays the same, yet the local table and
        // OnPlayerJoined still run.
        for (int i = 0; i < 4; i++)
        {
            if (_instance._players[i] == null)
            {
                _instance._players[i] = newPlayer;
                newPlayer.PlayerIndex = i;
                ++PlayerCount;
                break;
            }
        }

        // Local slots are filled separately, so LocalPlayerIndex can differ from PlayerIndex: with
        // a remote player in slot 0, the first local player gets PlayerIndex 1 and
        // LocalPlayerIndex 0.
        if (newPlayer.IsLocal)
        {
            for (int i = 0; i < 4; i++)
            {
                if (_instance._localPlayers[i] == null)
                {
                    _instance._localPlayers[i] = newPlayer;
                    newPlayer.LocalPlayerIndex = i;
                    ++LocalPlayerCount;
                    break;
                }
            }
        }

        OnPlayerJoined?.Invoke(newPlayer);
    }

    public static void UnregisterPlayer(ZENMERENPlayer removedPlayer)
    {
        if (!ValidateInstance())
        {
            return;
        }

        // Every slot in both tables that holds the player is cleared and counted down;
        // OnPlayerLeft fires even when no slot matched.
        for (int i = 0; i < 4; i++)
        {
            //Normal players
            if (_instance._players[i] == removedPlayer)
            {
                --PlayerCount;
                _instance._players[i] = null;
            }

            //Local players
            if (_instance._localPlayers[i] == removedPlayer)
            {
                --LocalPlayerCount;
                _instance._localPlayers[i] = null;
            }
        }

        OnPlayerLeft?.Invoke(removedPlayer);
    }

    /// <summary>
    /// Get the current difficulty that the game is being played in. Use this for non-scriptable object workflows. 
    /// If you are using a scriptable object workflow, you should instead be using OverrideDifficulty
    /// </summary>
    public static Difficulty_Internal GetCurrentInternalDifficulty()
    {
        // Casts the same stored value to the internal enum, so the two enums must keep matching
        // underlying values.
        return (Difficulty_Internal)GameSettings.SelectedDifficulty;
    }

    public static Difficulty GetCurrentDifficulty()
    {
        return GameSettings.SelectedDifficulty;
    }

    /// <summary>
    /// Get how many unique clans are currently represented by all the players currrently in the game
    /// </summary>
    public static int GetClanCount()
    {
        // Capacity 4 matches the size of the player table, and a linear Contains is enough for at
        // most four entries.
        System.Collections.Generic.List<CharacterClanId> uniqueClans = new System.Collections.Generic.List<CharacterClanId>(4);

        foreach (var player in GameManager.Players)
        {
            if (player && player.Loadout && !uniqueClans.Contains(player.Loadout.Clan))
            {
                uniqueClans.Add(player.Loadout.Clan);
            }
        }

        return uniqueClans.Count;
    }

    /// <summary>
    /// Get a player from the specified view ID. Useful for network syncing
    /// </summary>
    public static ZENMERENPlayer GetPlayerFromViewId(int viewId)
    {
        foreach (ZENMERENPlayer player in Players)
        {
            // Matches on the Photon view ID, which identifies the same player object on every
            // client.
            if (player && player.photonView.ViewID == viewId)
            {
                return player;
            }
        }

        return null;
    }

    private static void LogVerbose(string message)
    {
    }
}
