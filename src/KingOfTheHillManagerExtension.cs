/*
 * Runs King of the Hill scoring. It counts the seconds each team holds a hill, cycles hills on the
 * master and decides the winner. The master picks a hill after each TimeInBetweenHills gap, and
 * the hill's OnDeactivate clears it and restarts the gap. Hills report their holder through
 * SetScoringTeam, which only the master turns into an RPC to all clients. Every client then adds
 * time in UpdateClient, and the master checks the time limit.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class KingOfTheHillManagerExtension : VersusManagerExtension
{
    protected List<HillHandler> _hills = new List<HillHandler>();
    protected EntityTeam _scoringTeam = EntityTeam.ET_TEAM_0_Environment;
    /// <summary>
    /// Seconds held per team; RPCInit adds one zero entry for each team that has a player.
    /// </summary>
    protected Dictionary<EntityTeam, float> _teamTime = new Dictionary<EntityTeam, float>();
    
    protected float _startTimeHills;
    protected HillHandler _prevHill;
    protected HillHandler _activeHill;

    protected bool _scoringTeamIsLocal;
    
    [PunRPC]
    protected override void RPCInit()
    {
        base.RPCInit();
        
        // Null player slots are skipped, and each team is added only once.
        foreach (var player in GameManager.Players)
        {
            if (!player)
                continue;
            
            var team = VersusLevelManager.ClanToTeam(player.Loadout.Clan);
            if (!_teamTime.ContainsKey(team))
            {
                _teamTime.Add(team, 0f);
            }
        }

        _hills = new List<HillHandler>();
        
        foreach (var hill in FindObjectsOfType<HillHandler>())
        {
            _hills.Add(hill);
        }
        
        // The first hill appears TimeInBetweenHills seconds after init.
        _startTimeHills = Time.time + (_settings as KingOfTheHillSettings)!.TimeInBetweenHills;
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();
        
        if (_scoringTeam == EntityTeam.ET_TEAM_0_Environment || _gameEnded)
            return;
        
        // Flooring before and after the add catches whole-second crossings: 4.98 plus 0.05 gives
        // 5.03, which fires OnScoreChanged(5) and a local gain of 1.
        var oldScore = Mathf.FloorToInt(_teamTime[_scoringTeam]);
        _teamTime[_scoringTeam] += Time.deltaTime;
        var teamID = VersusLevelManager.TeamToClan(_scoringTeam);
        var score = Mathf.FloorToInt(_teamTime[_scoringTeam]);
        if (score > oldScore)
        {
            OnScoreChanged[teamID]?.Invoke(score);
            if (_scoringTeamIsLocal)
            {
                OnLocalPlayerGainedScore?.Invoke((score - oldScore));
            }
        }
    }

    protected override void UpdateMasterClient()
    {
        base.UpdateMasterClient();
        
        if (_startTimeHills < Time.time && _activeHill == null)
        {
            PickNextHill();
        }
        
        // A non-positive MaxTimeBasedEvent turns the time-limit win check off.
        if (_settings.MaxTimeBasedEvent <= 0 || _scoringTeam == EntityTeam.ET_TEAM_0_Environment || _gameEnded)
            return;
        
        // The limit is cast to int, so a team wins once its held time reaches that whole number of
        // seconds.
        if (_teamTime[_scoringTeam] >= (int)_settings.MaxTimeBasedEvent)
        {
            CelebrateWinner(VersusLevelManager.TeamToClan(_scoringTeam));
        }
    }

    protected override CharacterClanId DetermineWinningClan()
    {
        // If every team's time is exactly zero, nobody held a hill and CharacterClanId.Count
        // reports a draw.
        var wonTheGame = false;
        foreach (float time in _teamTime.Values)
        {
            if (time != 0f)
            {
                wonTheGame = true;
                break;
            }
        }

        if (!wonTheGame)
        {
            return CharacterClanId.Count;
        }
        
        return VersusLevelManager.TeamToClan(GetTeamWithHighestScore(_teamTime));
    }

    protected void PickNextHill()
    {
        int index = -1;
        
        // Picks from Count-1 slots and skips past the previous hill's index; with 3 hills and the
        // previous one at 1, Range(0, 2) gives 0 or 1, and 1 becomes 2.
        if (_prevHill != null && _hills.Count > 1)
        {
            index = Random.Range(0, _hills.Count - 1);
            if (index >= _hills.IndexOf(_prevHill))
            {
                index++;
            }
            _activeHill = _hills[index];
        }
        else
        {
            // On the first pick, or with a single hill, any hill can be chosen, including the same
            // one again.
            index = Random.Range(0, _hills.Count);
            _activeHill = _hills[index];
        }
        
        _activeHill.Activate();
        _activeHill.OnDeactivate += ClearActiveHill;
    }

    protected void ClearActiveHill(bool active)
    {
        if (!active)
        {
            _activeHill.OnDeactivate -= ClearActiveHill;
            _prevHill = _activeHill;
            _activeHill = null;
            // The gap before the next hill starts when this hill ends.
            _startTimeHills = Time.time + (_settings as KingOfTheHillSettings)!.TimeInBetweenHills;
        }
    }

    [PunRPC]
    public void RPCSetScoringTeam(EntityTeam team)
    {
        _scoringTeam = team;
    }
    
    public void SetScoringTeam(EntityTeam team, bool scoringTeamIsLocal)
    {
        // The local flag is stored on whichever client calls this, while the team itself reaches
        // all clients only through the master's RPC.
        _scoringTeamIsLocal = scoringTeamIsLocal;
        if (PhotonNetwork.IsMasterClient)
        {
            RPC(nameof(RPCSetScoringTeam), team);
        }
    }
}
