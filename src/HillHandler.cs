/*
 * Trigger area for King of the Hill that, while active, works out which team holds it and reports
 * that to KingOfTheHillManagerExtension. It removes itself when the room's mode is not King of the
 * Hill. Activate and Deactivate broadcast RPCs to all clients. Only the master's Update ends the
 * hill after TimePerHill seconds. A hill is held when exactly one team stands in it; a mixed or
 * empty area means ET_TEAM_0_Environment, so no team scores.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class HillHandler : NetworkedEntityTrigger
{
    public delegate void ActivationEvent(bool active);
    public ActivationEvent OnDeactivate;

    protected KingOfTheHillManagerExtension _extension;
    /// <summary>
    /// ET_TEAM_0_Environment stands for no scoring team.
    /// </summary>
    protected EntityTeam _scoringTeam = EntityTeam.ET_TEAM_0_Environment;
    protected KingOfTheHillSettings _settings;
    
    protected float _endTime;
    
    protected SpriteRenderer _visual;
    protected Light2D _light2D;
    
    protected bool _active;
    /// <summary>
    /// True when an entity of the holding team is local; the manager uses it to raise local score
    /// gains.
    /// </summary>
    protected bool _isScoringCharacterLocal;
    
    protected void Start()
    {
        var versusMode = VersusMode.DeathMatch;
        GGWPUNRoomManager.HasCustomProperty("C5", out versusMode);
        // Any versus mode other than King of the Hill removes this hill object.
        if (versusMode != VersusMode.KingOfTheHill)
        {
            Destroy(gameObject);
            return;
        }

        _active = false;
        _visual = GetComponentInChildren<SpriteRenderer>();
        // Visual and light stay hidden until RPCActivate.
        _visual.enabled = false;
        _light2D = GetComponentInChildren<Light2D>();
        _light2D.enabled = false;
    }

    public void Activate()
    {
        PhotonView.RPC(nameof(RPCActivate), RpcTarget.All);
    }
    
    [PunRPC]
    protected void RPCActivate()
    {
        // The manager is looked up at each activation; trigger callbacks before the first
        // activation return early on !_active, so they never reach it.
        _extension = FindObjectOfType<KingOfTheHillManagerExtension>();
        // For example, Time.time 100 with TimePerHill 30 ends the hill at 130.
        _endTime = Time.time + (VersusSettingsLibrary.GetCurrentSettings() as KingOfTheHillSettings)!.TimePerHill;
        _active = true;

        _isScoringCharacterLocal = false;
        var scoringTeam = EntityTeam.ET_TEAM_0_Environment;
        // Entities already standing in the area when the hill turns on decide the first holder.
        foreach (var entity in _enteredEntities)
        {
            if (scoringTeam == EntityTeam.ET_TEAM_0_Environment)
            {
                scoringTeam = entity.EntityTeam;
                _isScoringCharacterLocal = _isScoringCharacterLocal || entity.IsLocal;
            }
            else if (scoringTeam != entity.EntityTeam)
            {
                // A second team in the area makes the hill contested: no team is reported and the
                // scan stops.
                scoringTeam = EntityTeam.ET_TEAM_0_Environment;
                _scoringTeam = scoringTeam;
                _extension.SetScoringTeam(_scoringTeam, false);
                break;
            }
        }

        // With no entities inside, nothing is reported here and _scoringTeam keeps its current
        // value.
        if (scoringTeam != EntityTeam.ET_TEAM_0_Environment)
        {
            _scoringTeam = scoringTeam;
            _extension.SetScoringTeam(_scoringTeam, _isScoringCharacterLocal);
        }

        _settings = VersusSettingsLibrary.GetCurrentSettings() as KingOfTheHillSettings;
        _visual.enabled = true;
        _light2D.enabled = true;
    }

    protected void Update()
    {
        // Only the master times the hill out; the deactivation then reaches every client through
        // the RPC.
        if (!_active || !PhotonNetwork.IsMasterClient)
            return;

        if (_endTime < Time.time)
        {
            Deactivate();
        }
    }

    protected override void TriggerEntered(CoreEntity entity)
    {
        base.TriggerEntered(entity);

        if (!_active)
            return;
        
        // If any entered entity has a team other than the newcomer's, the hill is contested; for
        // example, team A holding and team B entering gives no scoring team.
        _scoringTeam = _enteredEntities.Any(enteredEntity => !(enteredEntity.EntityTeam == entity.EntityTeam)) ? EntityTeam.ET_TEAM_0_Environment : entity.EntityTeam;
        
        if (_scoringTeam != EntityTeam.ET_TEAM_0_Environment)
        {
            // The local flag is only switched on here; TriggerLeft and RPCActivate recompute it
            // from scratch.
            _isScoringCharacterLocal = _isScoringCharacterLocal || entity.IsLocal;
        }
        
        _extension.SetScoringTeam(_scoringTeam, _isScoringCharacterLocal);
    }

    protected override void TriggerLeft(CoreEntity entity)
    {
        base.TriggerLeft(entity);
        
        if (!_active)
            return;

        // After someone leaves, the holder is recomputed from all remaining entities.
        _isScoringCharacterLocal = false;
        var scoringTeam = EntityTeam.ET_TEAM_0_Environment;
        foreach (var enteredEntity in _enteredEntities)
        {
            if (scoringTeam == EntityTeam.ET_TEAM_0_Environment)
            {
                scoringTeam = enteredEntity.EntityTeam;
                
                _isScoringCharacterLocal = _isScoringCharacterLocal || enteredEntity.IsLocal;
            }
            else if (enteredEntity.EntityTeam != scoringTeam)
            {
                _scoringTeam = EntityTeam.ET_TEAM_0_Environment;
                _extension.SetScoringTeam(_scoringTeam, false);
                // Contested after the departure: report no team and stop.
                return;
            }
        }

        // Only a change of team is reported, so a change in the local flag alone is not sent; an
        // emptied area gives no scoring team.
        if (_scoringTeam != scoringTeam)
        {
            _scoringTeam = scoringTeam;
            _extension.SetScoringTeam(_scoringTeam, _isScoringCharacterLocal);
        }
    }

    protected void Deactivate()
    {
        PhotonView.RPC(nameof(RPCDeactivate), RpcTarget.All);
    }

    [PunRPC]
    protected void RPCDeactivate()
    {
        // Passes false; the manager's ClearActiveHill acts only on false, frees the hill slot and
        // restarts the gap timer.
        OnDeactivate?.Invoke(false);
        
        _visual.enabled = false;
        _light2D.enabled = false;
        _active = false;
        _scoringTeam = EntityTeam.ET_TEAM_0_Environment;
        // Resets scoring so that time stops counting once the hill is off.
        _extension.SetScoringTeam(_scoringTeam, false);
    }
}
