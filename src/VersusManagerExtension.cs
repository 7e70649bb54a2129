using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Match rules engine. It tracks lives and kills per clan and per player index, counts down timed
/// matches, and sends the winner to every client.
/// </summary>
public class VersusManagerExtension : ZENMERENNetworkBehaviour
{
    public delegate void OnGameEndedEvent(CharacterClanId winningTeam);

    public delegate void OnScoreChangedEvent(int newScore);

    public delegate void OnCharacterDiedEvent(HealthComponent context, CoreEntity source, EDamageType killingDamageType, float respawnTime);

    protected bool _gameEnded;

    /// <summary>
    /// If true, this will prevent time based events from triggering
    /// </summary>
    protected bool _disableTimeBasedWinCondition;

    protected VersusSettings _settings;

    protected float _startTime;

    /// <summary>
    /// Keyed by clan, so players in the same clan share one pool of lives and one kill count.
    /// </summary>
    protected Dictionary<CharacterClanId, int> _livesLeft = new();

    protected Dictionary<CharacterClanId, int> _killsMade = new();

    protected Dictionary<int, int> _playerKillsMade = new();// Uses playerIndex's for key

    protected Dictionary<int, int> _playerDeaths = new(); // Uses playerIndex's for key

    /// <summary>
    /// Only these four clans have a score slot. The += in RPCInit throws for any clan missing here.
    /// </summary>
    protected Dictionary<CharacterClanId, OnScoreChangedEvent> OnScoreChanged = new()
    {
        {CharacterClanId.Clan_BadMoons  , null },
        {CharacterClanId.Clan_DeathSkullz , null },
        {CharacterClanId.Clan_EvilSunz , null },
        {CharacterClanId.Clan_Goffs , null }
    };

    [SerializeField] protected bool       _verbose;

    [SerializeField] protected float      _respawnTime = 2f; // The time it takes for a character to respawn in lives based games

    [SerializeField] protected GameObject _canvasExtension;

    /// <summary>
    /// Static events outlive this instance, so subscribers must unsubscribe themselves, as
    /// VersusTimer does.
    /// </summary>
    public static OnGameEndedEvent        OnGameEnded;

    public static OnScoreChangedEvent     OnLocalPlayerGainedScore;

    public static OnCharacterDiedEvent    OnCharacterDied;

    public virtual void Init(VersusSettings settings)
    {
        // Buffered so clients that join later still run RPCInit. OnDestroy clears the buffer.
        RPCBuffered(nameof(RPCInit));
    }

    [PunRPC] protected virtual void RPCInit()
    {
        _settings = VersusSettingsLibrary.GetCurrentSettings();

        // Instantiate ui
        GameObject UI = Instantiate(_canvasExtension, CanvasManager.GetCanvasTransform());

        Debug.Log("Current settings:" +
            "\nAmount of Lives: " + _settings.AmountOfLives.ToString() +
            "\nAmount of Kills: " + _settings.AmountOfKills.ToString() +
            "\nAmount of Time: " + _settings.AmountOfTime.ToString() + "\n");

        int scoreCardIndex = 0;
        // One TeamInformationCard is needed per clan. With more clans than cards, the index goes
        // out of range.
        TeamInformationCard[] scoreCards = UI?.GetComponentsInChildren<TeamInformationCard>();

        // Initialize the scoreboard for every player in the gamemanagers player cache
        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            if (player)
            {
                player.OnAssignedPlayerCharacter += AssignToPlayerCharacterEvents;

                CharacterClanId clan = player.Loadout.Clan;

                // A clan is registered once, at its first player. Later teammates only get
                // per-player counters.
                if (_livesLeft.ContainsKey(clan) == false && _killsMade.ContainsKey(clan) == false)
                {
                    _livesLeft.Add(clan, (int)_settings.AmountOfLives);
                    _killsMade.Add(clan, 0);

                    TeamUIComponent scoreCard = scoreCards[scoreCardIndex].RegisterTeam(clan);
                    OnScoreChanged[clan] += scoreCard.SetScore;

                    scoreCardIndex++;
                }

                // Dictionary.Add throws on a repeated key, so PlayerIndex must be unique among the
                // players.
                _playerDeaths.Add(player.PlayerIndex, 0);
                _playerKillsMade.Add(player.PlayerIndex, 0);
            }
        }

        // The numeric Versus_Time value is the countdown in seconds, the same as in VersusTimer.
        _startTime = (int)_settings.AmountOfTime;
        // Unlimited time switches the countdown off entirely.
        _disableTimeBasedWinCondition = _settings.AmountOfTime == Versus_Time.Unlimited;
    }

    protected override void UpdateMasterClient()
    {
        base.UpdateMasterClient();

        if(_disableTimeBasedWinCondition || _gameEnded)
        {
            return;
        }

        _startTime -= Time.deltaTime;
        // A tie gives -1. With SuddenDeath the RPC ignores it and _gameEnded stays false, so this
        // fires again every frame until a kill breaks the tie.
        if (_startTime < 0)
        {
            CelebrateWinner(DetermineWinningClan());
        }
    }

    /// <summary>
    /// Assign an on death delegate to the local characters on death
    /// </summary>
    protected void AssignToPlayerCharacterEvents(CoreEntity playerCharacter)
    {
        // The handler unsubscribes itself on death, so each new character has to be hooked again
        // through OnAssignedPlayerCharacter.
        playerCharacter.HealthComponent.OnDeathEvent += OnPlayerCharacterDied;
    }

    /// <summary>
    /// Validate the win condition of the match
    /// </summary>
    protected virtual void OnPlayerCharacterDied(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        Debug.Log("A player died, validating win condition");

        // Find the player that died
        ZENMERENPlayer deadPlayer = context.Owner;

        // Attempt to find the killer
        ZENMERENPlayer killer = source ? source.Owner : null;

        // As a fallback, try to find the killer by their projectile
        if (killer == null && source)
        {
            ProjectileComponent projectile = source.GetComponent<ProjectileComponent>();
            if (projectile && projectile.Owner)
            {
                // The projectile's Owner is the firing entity, and that entity's Owner is the
                // player.
                killer = projectile.Owner.Owner;
            }
        }
        
        // Invoke a local event to signify a player has died
        OnCharacterDied?.Invoke(context, source, killingDamageType, _respawnTime);

        // Check whether the player committed suicide
        bool suicide = source == null || deadPlayer == killer;

        // Count the amount of lives the dead player has left
        _livesLeft[deadPlayer.Loadout.Clan]--;
        _playerDeaths[deadPlayer.PlayerIndex]--;

        // Disable onDeathEvents to prevent a player from being knocked out twice (due to mechanics)
        context.CoreEntity.HealthComponent.OnDeathEvent -= OnPlayerCharacterDied;

        // If the dead player was the local client, remove their current player character and queue the respawn timer
        if (context.IsLocal)
        {
            // Only the dead player's own client runs its respawn.
            StartCoroutine(RespawnPlayerCharacter(deadPlayer));
        }

        // On a suicide, the last player who hit the victim gets the credit if there is one.
        if(suicide)
        {
            killer = context.LastPlayerHit;
        }

        // Identify and count the kill
        if (killer)
        {
            // These lookups throw if the killer's clan or index was not registered in RPCInit.
            _killsMade[killer.Loadout.Clan]++;
            _playerKillsMade[killer.PlayerIndex]++;

            // Score cards show kill counts only in DeathMatch.
            if (GameSettings.SelectedVersusMode == VersusMode.DeathMatch)
            {
                OnScoreChanged[killer.Loadout.Clan]?.Invoke(_killsMade[killer.Loadout.Clan]);
            }

            // In case the local client is the killer, start spectating the dead player
            if (deadPlayer.IsLocal)
            {
                GameCamera.Instance.StartSpectating(killer.PlayerCharacter);
            }
        }

        // Only check for a win condition if this is the master client, this is always the last fail safe because we want the score to be updated first
        if (PhotonNetwork.IsMasterClient)
        {
            foreach (ZENMERENPlayer player in GameManager.Players)
            {
                if (player)
                {
                    ValidateWinCondition(player);
                }
            }
        }
    }

    protected virtual IEnumerator RespawnPlayerCharacter(ZENMERENPlayer owner)
    {
        // Only an exact zero stops the respawn. The player then stays out and the camera keeps
        // spectating.
        if (_livesLeft[owner.Loadout.Clan] == 0)
        {
            yield break;
        }

        yield return new WaitForSeconds(_respawnTime);

        GameCamera.Instance.StopSpectating();

        (LevelManager.Instance as VersusLevelManager).RespawnPlayerCharacter(owner);
    }

    protected virtual void ValidateWinCondition(ZENMERENPlayer possibleWinner)
    {
        CharacterClanId winningClan = possibleWinner.Loadout.Clan;

        // Kill count based win conditions
        if (_settings.AmountOfKills > 0 && _killsMade[winningClan] >= (int)_settings.AmountOfKills)
        {
            CelebrateWinner(DetermineWinningClan());
            return;
        }

        // Life based win conditions
        if (_settings.AmountOfLives > 0)
        {
            // Ends once no other clan has lives above zero. The possible winner's own lives are
            // not checked, and the result is still decided by kills.
            foreach (ZENMERENPlayer player in GameManager.Players)
            {
                if (player)
                {
                    if (_livesLeft[player.Loadout.Clan] > 0 && player.Loadout.Clan != winningClan)
                    {
                        return;
                    }
                }
            }

            CelebrateWinner(DetermineWinningClan());
        }
    }

    /// <summary>
    /// Validates whether there is a clear winner based on the kills made, the team with the most kills is the winner
    /// </summary>
    protected virtual CharacterClanId DetermineWinningClan()
    {
        // Ties for the top count give -1. Kills {A:3, B:3} give -1, {A:0, B:3} give B, and all
        // zeros give -1.
        bool doubleWin = false;

        int highestKills = 0;
        CharacterClanId winningClan = CharacterClanId.Clan_BadMoons;

        foreach (KeyValuePair<CharacterClanId, int> killEntry in _killsMade)
        {
            if (killEntry.Value > highestKills)
            {
                winningClan = killEntry.Key;
                highestKills = killEntry.Value;
                doubleWin = false;
            }
            else if (killEntry.Value == highestKills)
            {
                doubleWin = true;
            }
        }

        // -1 is not one of the clans and means there is no single winner.
        return doubleWin == false ? winningClan : (CharacterClanId)(-1);
    }

    protected virtual void CelebrateWinner(CharacterClanId winningTeam)
    {
        // RPCCelebrateWinner runs here at once and marks the end (unless a tie with SuddenDeath
        // keeps the match running), so a later call does nothing.
        if (_gameEnded)
        {
            return;
        }

        RPC(nameof(RPCCelebrateWinner), winningTeam);
    }

    [PunRPC] protected virtual void RPCCelebrateWinner(CharacterClanId winningTeam)
    {
        // A tie with SuddenDeath on keeps the match running.
        if(winningTeam == (CharacterClanId)(-1) && _settings.SuddenDeath)
        {
            return;
        }

        // Set before OnGameEnded fires, and it stops the countdown in UpdateMasterClient.
        _gameEnded = true;

        OnGameEnded?.Invoke(winningTeam);
        
        // Disable all current players from attacking
        foreach (ZENMERENPlayer player in GameManager.LocalPlayers)
        {
            if(player && player.PlayerCharacter)
            {
                if(player.PlayerCharacter.HasAimingComponent)
                {
                    player.PlayerCharacter.PlayerWeaponManagerComponent.StopFiringWeapon(0, true);
                }
            }
        }

        // Pause the game so it can't be unpaused
        LevelManager.Pause(false);

        // A tie counts as a loss here, because no local player belongs to clan -1.
        ProfileManager.CompleteVersusLevel(GameSettings.SelectedVersusLevel, DidPlayerWin(winningTeam));
    }

    /// <summary>
    /// Returns whether the winner of the match is a local player
    /// </summary>
    protected bool DidPlayerWin(CharacterClanId winningTeam)
    {
        foreach (ZENMERENPlayer player in GameManager.LocalPlayers)
        {
            if (player && player.Loadout && player.Loadout.Clan == winningTeam)
            {
                return true;
            }
        }

        return false;
    }

    protected void LogVerbose(string message)
    {
        if (_verbose)
        {
            Debug.Log(message);
        }
    }

    /// <summary>
    /// An empty or all-zero input returns ET_TEAM_0_Environment.
    /// </summary>
    protected EntityTeam GetTeamWithHighestScore(Dictionary<EntityTeam, float> teamTime)
    {
        EntityTeam winningTeam = EntityTeam.ET_TEAM_0_Environment;
        int winningTime = 0;
        foreach (KeyValuePair<EntityTeam, float> teamEntry in teamTime)
        {
            if (teamEntry.Value > winningTime)
            {
                winningTeam = teamEntry.Key;
                winningTime = (int)teamEntry.Value;
            }
            else if (teamEntry.Value == winningTime)
            {
                winningTeam = EntityTeam.ET_TEAM_0_Environment;
            }
        }

        return winningTeam;
    }

    protected void OnDestroy()
    {
        // Stops RPCInit from being replayed to players who join after this object is gone.
        ClearBufferedRPC(nameof(RPCInit));

        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            if (player)
            {
                player.OnAssignedPlayerCharacter -= AssignToPlayerCharacterEvents;
            }
        }
    }
}
