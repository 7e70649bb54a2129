using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Master client ends the match and drives rage ticks; every client accumulates the holder team's
/// time locally.
/// </summary>
public class JuggernautManagerExtension : VersusManagerExtension
{
    #region Events

    public delegate void JuggernautChanged(CoreEntity newJuggernaut);
    
    #endregion
    /// <value>
    /// Accessed only by master client. Returns saved juggernaut as a <see cref="EntityTeam">EntityTeam</see>.
    /// </value>
    protected EntityTeam _currentJuggernautTeam = EntityTeam.ET_TEAM_0_Environment;
    protected float _elapsedTime = 0;
    /// <summary>
    /// Filled in RPCInit with one entry per team that has a player. Indexing a team missing from it
    /// throws.
    /// </summary>
    protected Dictionary<EntityTeam,float> _teamTime=new Dictionary<EntityTeam, float>();
    
    protected ColorControl _juggernautColorId;
    protected ScaleControl _juggernautScaleId;
    protected CoreEntity _currentJuggernaut;
    
    public JuggernautChanged OnJuggernautChanged;

    public JuggernautSettings JuggernautSettings => _settings as JuggernautSettings;

    [PunRPC]
    protected override void RPCInit()
    {
        base.RPCInit();
        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            if (player)
            {
                EntityTeam team=VersusLevelManager.ClanToTeam(player.Loadout.Clan);
                if (!_teamTime.ContainsKey(team))
                {
                    _teamTime.Add(team, 0);
                }
            }
        }
    }
    
    protected override void UpdateClient()
    {
        base.UpdateClient();
        //Manage time
        if (_currentJuggernautTeam!=EntityTeam.ET_TEAM_0_Environment && !_gameEnded)
        {
            //Set last elapsed time
            int lastElapsed = Mathf.FloorToInt(_teamTime[_currentJuggernautTeam]);
            _teamTime[_currentJuggernautTeam] += Time.deltaTime;
            
            //Invoke time if it has changed
            CharacterClanId clanId = VersusLevelManager.TeamToClan(_currentJuggernautTeam);
            int elapsed = Mathf.FloorToInt(_teamTime[_currentJuggernautTeam]);
            // Score events fire only when whole seconds cross. For example, 4.9 to 5.02 reports 5
            // and a local gain of 1.
            if (elapsed > lastElapsed)
            {
                OnScoreChanged[clanId]?.Invoke(elapsed);    
                if (_currentJuggernaut.IsLocal)
                {
                    OnLocalPlayerGainedScore?.Invoke(elapsed - lastElapsed);
                }
            }
        }
    }
    

    protected override void UpdateMasterClient()
    {
        base.UpdateMasterClient();
        //Skip rest of function if there is no juggernaut or if game has ended
        if (JuggernautSettings.MaxTimeBasedEvent < 0 || _currentJuggernautTeam==EntityTeam.ET_TEAM_0_Environment || _gameEnded)
        {
            return;
        }

        //End the Game
        if (_teamTime[_currentJuggernautTeam] > (int)JuggernautSettings.MaxTimeBasedEvent)
        {
            CelebrateWinner(VersusLevelManager.TeamToClan(_currentJuggernautTeam));
        }

        _elapsedTime += Time.deltaTime;
        // About once a second, all clients run the rage grant, and only the holder's owner applies
        // it.
        if (_elapsedTime>1)
        {
            RPC("RPCJuggernautApplyRage");
            _elapsedTime = 0;
        }
    }
    
    /// <summary>
    /// With no holder, the killer, or else the last hitter on a self-kill, claims it. A holder-team
    /// death strips visuals and passes it on the same way.
    /// </summary>
    protected override void OnPlayerCharacterDied(HealthComponent context,CoreEntity source ,EDamageType killingDamageType)
    {
        base.OnPlayerCharacterDied(context,source,killingDamageType);
        ZENMERENPlayer victim = context ? context.Owner : null;
        ZENMERENPlayer attacker = source ? source.Owner : null;

        // A null source counts as a self-kill.
        bool isSelfKill = source == null || victim == attacker;
        if (_currentJuggernautTeam == EntityTeam.ET_TEAM_0_Environment)
        {
            //We died
            if (source)
            {
                //Our killer is now juggernaut if not self-kill
                if (isSelfKill)
                {
                    // Reached only when the victim killed themselves with a source present.
                    if (context.LastPlayerHit && context.LastPlayerHit.PlayerCharacter)
                    {
                        //If we do have last player hit and they have a player character, they get juggernaut
                        ChangeJuggernaut(context.LastPlayerHit.PlayerCharacter);
                    }
                    //If we do not have a last player hit or their character is gone noone gets juggernaut.
                    else
                    {
                        _currentJuggernautTeam = EntityTeam.ET_TEAM_0_Environment;
                    }
                }
                else
                {
                    ChangeJuggernaut(source);
                }
            }
            else
            {
                _currentJuggernautTeam = EntityTeam.ET_TEAM_0_Environment;
            }
        }
        //Another player from the current juggernaut team has died
        else if (context.EntityTeam == _currentJuggernautTeam)
        {
            //Stop juggernautEffect
            if (context.AnimationComponent.ScaleController)
            {
                context.AnimationComponent.ScaleController.RemoveActiveScale(_juggernautScaleId,JuggernautSettings.BlendTime);
            }

            if (context.AnimationComponent.ColorController)
            {
                context.AnimationComponent.ColorController.RemoveActiveColor(_juggernautColorId,JuggernautSettings.BlendTime);
            }

            //Change Juggernaut
            if (isSelfKill)
            {
                if (context.LastPlayerHit && context.LastPlayerHit.PlayerCharacter)
                {
                    //If we do have last player hit and they have a player character, they get juggernaut
                    ChangeJuggernaut(context.LastPlayerHit.PlayerCharacter);
                }
                //If we do not have a last player hit or their character is gone noone gets juggernaut.
                else
                {
                    _currentJuggernautTeam = EntityTeam.ET_TEAM_0_Environment;
                }
            }
            else if (source)
            {
                ChangeJuggernaut(source);
            }
            else
            {
                _currentJuggernautTeam = EntityTeam.ET_TEAM_0_Environment;
            }
        }
    }

    protected override CharacterClanId DetermineWinningClan()
    {
        // True once any team has scored time.
        bool tomatoJuice=false;

        foreach (float time in _teamTime.Values)
        {
            if (time!=0)
            {
                tomatoJuice = true;
                break;
            }
        }
        //If all times are zero, and no Juggernaut has ever been established then its a draw.
        if (!tomatoJuice && _currentJuggernautTeam==EntityTeam.ET_TEAM_0_Environment)
        {
            // -1 is used as the draw result.
            return (CharacterClanId)(-1);
        }
        
        //Return current juggernaut team clan id if winning condition it set to LastJug
        if (JuggernautSettings.LastJuggernautTeamWins)
        {
            return VersusLevelManager.TeamToClan(_currentJuggernautTeam);
        }
        //return team with highest time
        else
        {
            return VersusLevelManager.TeamToClan(GetTeamWithHighestScore(_teamTime));
        }
    }

    /// <summary>
    /// Null is ignored. The old holder's damage and rage return to normal; its visual ids are
    /// overwritten, and are removed only in OnPlayerCharacterDied.
    /// </summary>
    protected void ChangeJuggernaut(CoreEntity newJuggernaut)
    {
        if (newJuggernaut==null)
        {
            return;
        }
        
        //Remove juggernaut status from old juggernaut
        if (_currentJuggernaut)
        {
            //set damage multi to 1
            if (_currentJuggernaut.HasHealthComponent)
            {
                _currentJuggernaut.HealthComponent.DamageMultiplier = 1;
            }

            //Resume waaagh draining
            if (_currentJuggernaut.IsLocal && _currentJuggernaut.HasWaaaghComponent)
            {
                _currentJuggernaut.WaaaghComponent.UseRageFalloff = true;
            }
        }
        
        _currentJuggernaut = newJuggernaut;
        _currentJuggernautTeam = newJuggernaut.EntityTeam;
        
        //set damage multi
        if (newJuggernaut.HasHealthComponent)
        {
            // A multiplier below 1 reduces damage taken, so 0.6 means 60 percent.
            newJuggernaut.HealthComponent.DamageMultiplier = (_settings as JuggernautSettings).JuggernautDamageReduction;
        }
        
        //Stop Waaagh draining
        if (newJuggernaut.IsLocal && newJuggernaut.HasWaaaghComponent)
        {
            // Falloff is toggled only on the owning client.
            newJuggernaut.WaaaghComponent.UseRageFalloff = false;
        }

        //Set juggernaut visuals
        if (newJuggernaut.AnimationComponent.ScaleController)
        {
            _juggernautScaleId=newJuggernaut.AnimationComponent.ScaleController.AddActiveScale(new ScaleControl(JuggernautSettings.ScaleControl),JuggernautSettings.BlendTime );
        }

        if (newJuggernaut.AnimationComponent.ColorController)
        {
            _juggernautColorId=newJuggernaut.AnimationComponent.ColorController.AddActiveColor(new ColorControl(JuggernautSettings.ColorControl), JuggernautSettings.BlendTime);
        }
        
        OnJuggernautChanged?.Invoke(newJuggernaut);
    }

    [PunRPC]
    protected void RPCJuggernautApplyRage()
    {
        if (_currentJuggernaut && _currentJuggernaut.IsLocal && _currentJuggernaut.HasWaaaghComponent)
        {
            _currentJuggernaut.WaaaghComponent.ChangeRage(JuggernautSettings.WAAAGHGainPerSecond);
        }
    }
}
