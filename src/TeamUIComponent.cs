/*
 * Passes team data to label components through three delegates. RegisterTeam sends a zero score
 * plus the clan's name and large icon, and SetScore sends later scores. Each call reaches only
 * listeners added before it, and with none nothing happens.
 */
using UnityEngine;

public class TeamUIComponent : MonoBehaviour
{
    public delegate void TeamScoreChange(int teamScore);
    public delegate void TeamNameChange(I2.Loc.LocalizedString teamName);
    public delegate void TeamIconChange(Sprite teamIcon);
    
    public TeamScoreChange OnTeamScoreChange;
    public TeamNameChange OnTeamNameChange;
    public TeamIconChange OnTeamIconChange;

    public void RegisterTeam(CharacterClanId team)
    {
        OnTeamScoreChange?.Invoke(0);
        OnTeamNameChange?.Invoke(GlobalReferences.CharacterClanDescriptions[team].ClanName);
        OnTeamIconChange?.Invoke(GlobalReferences.CharacterClanDescriptions[team].ClanLargeIcon);
    }

    public void SetScore(int newScore)
    {
        OnTeamScoreChange?.Invoke(newScore);
    }
}
