/*
 * Versus-mode level manager that loads the current VersusSettings and spawns every player that has
 * a loadout onto the team mapped from its clan. Local players respawn with invulnerability. The
 * master client also instantiates the settings' manager extension, while other clients only read
 * the settings. Both kinds of client cache the squared minimum spawn distance that
 * GetBestSpawnPoint uses. Spawn choice prefers a random point farther than that distance from
 * every existing player character and falls back to the farthest point. A change of master client
 * sends everyone back to the main menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

public class VersusLevelManager : LevelManager
{
    /// <summary>
    /// Squared so it can be compared against SqrMagnitude without a square root; e.g. the default
    /// 25 becomes 625.
    /// </summary>
    protected float _minimumSpawnDistanceBetweenPlayersSqr;
    protected VersusSettings _settings;

    protected override void PreStartMasterClient()
    {
        base.PreStartMasterClient();

        _settings = VersusSettingsLibrary.GetCurrentSettings();
        // Without an extension the level returns to the lobby and the remaining setup below is
        // skipped.
        if (!_settings.ManagerExtension)
        {
            Debug.LogError("No manager extension found on versus settings, returning to lobby");
            GGWPUNLevelLoadManager.ReturnToLobby();
            return;
        }

        // The extension is created through GGWPUNUtility and initialised with the same settings
        // object.
        GGWPUNUtility.PUNInstantiate<VersusManagerExtension>(_settings.ManagerExtension).Init(_settings);
        _minimumSpawnDistanceBetweenPlayersSqr = _minimumSpawnDistanceBetweenPlayers * _minimumSpawnDistanceBetweenPlayers;
    }

    protected override void PreStartClient()
    {
        base.PreStartClient();

        // The master client fills these in PreStartMasterClient, so only the other clients load
        // them here.
        if (!PhotonNetwork.IsMasterClient)
        {
            _settings = VersusSettingsLibrary.GetCurrentSettings();
            _minimumSpawnDistanceBetweenPlayersSqr = _minimumSpawnDistanceBetweenPlayers * _minimumSpawnDistanceBetweenPlayers;
        }
    }

    protected override void StartAuthority()
    {
        base.StartAuthority();

        // Slots with no player or no loadout are skipped. Index 0 goes to a random spawn point;
        // every later player goes through GetBestSpawnPoint, which measures against characters
        // spawned earlier in this loop.
        for (int i = 0; i < GameManager.Players.Length; ++i)
        {
            ZENMERENPlayer player = GameManager.Players[i];
            if (player == null || !player.Loadout)
            {
                continue;
            }

            if (i == 0)
            {
                // We have the first player spawn in a random spot
                // This way host advantage is less (a little bit less than before we can't do much more :)
                int index = UnityEngine.Random.Range(0, _playerSpawnpoints.Count);
                // If the random entry is null or destroyed, the first non-null spawn point in the
                // list is used instead.
                if (_playerSpawnpoints[index])
                {
                    CoreEntity firstPlayer = SpawnPlayerCharacter(_playerSpawnpoints[index].transform.position, player, ClanToTeam(player.Loadout.Clan), true);
                    firstPlayer.HealthComponent.BeInvulnerable(_settings.InvincibleTimeOnRespawn);
                }
                else
                {
                    CoreEntity firstPlayer = SpawnPlayerCharacter(_playerSpawnpoints.Find(spawnPoint => spawnPoint != null).transform.position, player, ClanToTeam(player.Loadout.Clan), true);
                    firstPlayer.HealthComponent.BeInvulnerable(_settings.InvincibleTimeOnRespawn);
                }
            }
            else
            {
                CoreEntity nextPlayer = SpawnPlayerCharacter(GetBestSpawnPoint(), player, ClanToTeam(player.Loadout.Clan), true);
               
                // Trigger the spawning invulnerability
                if (nextPlayer && nextPlayer.HealthComponent && _settings)
                {
                    nextPlayer.HealthComponent.BeInvulnerable(_settings.InvincibleTimeOnRespawn);
                }
            }
        }
    }

    protected override void StartClient()
    {
        base.StartClient();

        // Each client adds the low gravity component locally when the settings ask for it.
        if (_settings.LowGravityMode)
        {
            gameObject.AddComponent<VersusLowGravityMode>();
        }
    }

    protected Vector2 GetBestSpawnPoint(bool chooseFirst = false)
    {
        // An empty spawn list logs an error and places the character at the origin.
        if (_playerSpawnpoints.Count <= 0)
        {
            Debug.LogError("VersusLevelManager :: GetBestSpawnPoint called when no player spawn points were set! Falling back to (0,0).");
            return Vector2.zero;
        }

        List<SpawnPointComponent> sufficientSpawnPoints = new List<SpawnPointComponent>(_playerSpawnpoints.Count);
        SpawnPointComponent mostOptimalSpawn = null;
        float largestMinDist = 0f;
        foreach (SpawnPointComponent spawnPoint in _playerSpawnpoints)
        {
            // Null or destroyed entries in the serialized list are ignored.
            if (spawnPoint == null)
            {
                continue;
            }

            // Starting at float.MaxValue makes every point count as fully clear when no player
            // characters exist yet.
            float minDistanceToPlayer = float.MaxValue;
            foreach (CoreEntity character in LevelManager.PlayerCharacters)
            {
                float sqrDist = Vector2.SqrMagnitude(spawnPoint.transform.position - character.transform.position);
                if (sqrDist < minDistanceToPlayer)
                {
                    minDistanceToPlayer = sqrDist;
                }
            }

            // The comparison is strict, so a point exactly at the minimum distance does not
            // qualify.
            if (minDistanceToPlayer > _minimumSpawnDistanceBetweenPlayersSqr)
            {
                // With chooseFirst set, the first qualifying point in list order is returned
                // instead of a random one.
                if (chooseFirst)
                {
                    // if we are choosing from players who are farther from other players we immediately exit the loop if we find a point which satisfies sufficient requirements.
                    return spawnPoint.transform.position;
                }

                sufficientSpawnPoints.Add(spawnPoint);
            }

            // This is tracked regardless of the threshold so that a fallback exists; e.g. squared
            // distances 100 and 400 against 625 both fail, and the 400 point is returned.
            if (minDistanceToPlayer > largestMinDist)
            {
                // Keep track of this for later in case all others were not sufficient
                mostOptimalSpawn = spawnPoint;
                largestMinDist = minDistanceToPlayer;
            }
        }

        // A random choice among the qualifying points keeps spawns from always landing on the same
        // spot.
        if (sufficientSpawnPoints.Count > 0)
        {
            return sufficientSpawnPoints[UnityEngine.Random.Range(0, sufficientSpawnPoints.Count)].transform.position;
        }
        else if (mostOptimalSpawn != null)
        {
            return mostOptimalSpawn.transform.position;
        }

        // Reached only when every entry is null or every point sits exactly on a player character,
        // because largestMinDist starts at 0 and the comparison is strict.
        Debug.LogError("Managed to find an issue that should never occur. Spawning the character at (0,0) instead");
        return Vector2.zero;
    }

    protected override void OpenPauseWindow(Rewired.Player player)
    {
        // The versus pause window is opened only while the game is not already paused.
        if (!Paused)
        {
            UIWindow.OpenWindow(GlobalReferences.VersusPauseWindowPrefab);
        }
    }

    /// <summary>
    /// Maps each of the four clans to a fixed team; any other clan falls back to team 1.
    /// </summary>
    public static EntityTeam ClanToTeam(CharacterClanId clan)
    {
        switch (clan)
        {
            case CharacterClanId.Clan_BadMoons:
                return EntityTeam.ET_TEAM_1_Players;
            case CharacterClanId.Clan_Goffs:
                return EntityTeam.ET_TEAM_2_Enemies;
            case CharacterClanId.Clan_DeathSkullz:
                return EntityTeam.ET_TEAM_3;
            case CharacterClanId.Clan_EvilSunz:
                return EntityTeam.ET_TEAM_4;
        }

        return EntityTeam.ET_TEAM_1_Players;
    }

    /// <summary>
    /// Inverse of ClanToTeam; the environment team maps to -1 cast to a clan, and any unlisted team
    /// maps to BadMoons.
    /// </summary>
    public static CharacterClanId TeamToClan(EntityTeam team)
    {
        switch (team)
        {
            case EntityTeam.ET_TEAM_0_Environment:
                return (CharacterClanId)(-1);
            case EntityTeam.ET_TEAM_1_Players:
                return CharacterClanId.Clan_BadMoons;
            case EntityTeam.ET_TEAM_2_Enemies:
                return CharacterClanId.Clan_Goffs;
            case EntityTeam.ET_TEAM_3:
                return CharacterClanId.Clan_DeathSkullz;
            case EntityTeam.ET_TEAM_4:
                return CharacterClanId.Clan_EvilSunz;
        }

        return CharacterClanId.Clan_BadMoons;
    }

    public void RespawnPlayerCharacter(ZENMERENPlayer owner)
    {
        // Only the owning local client spawns the character; null or remote owners are ignored.
        if (owner == null || !owner.IsLocal)
        {
            return;
        }

        CoreEntity character = SpawnPlayerCharacter(GetBestSpawnPoint(), owner, ClanToTeam(owner.Loadout.Clan), false);
        character.HealthComponent.BeInvulnerable(_settings.InvincibleTimeOnRespawn);
    }

    protected override void MasterClientChanged(Photon.Realtime.Player masterClient)
    {
        // Any change of master client ends the match and returns to the main menu with a
        // one-option message box.
        GGWPUNLevelLoadManager.ReturnToMainMenu(null, new MessageBoxDescriptionOneOption());
    }

    /// <summary>
    /// Entries may be null; GetBestSpawnPoint skips them, and the first player's spawn falls back
    /// past them.
    /// </summary>
    [SerializeField]
    protected List<SpawnPointComponent> _playerSpawnpoints = new List<SpawnPointComponent>();

    /** The minimum distance, as the crow flies between players when the players spawn */
    [SerializeField]
    protected float _minimumSpawnDistanceBetweenPlayers = 25f;
}
