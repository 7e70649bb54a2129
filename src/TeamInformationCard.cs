/*
 * Spawns the team UI prefab under this card and registers the clan on it, so children that
 * subscribed in Awake receive its initial data.
 */
using UnityEngine;

public class TeamInformationCard : MonoBehaviour
{
    [SerializeField]
    protected GameObject _teamUIPrefab;

    public TeamUIComponent RegisterTeam(CharacterClanId clanId)
    {
        var teamUIInformation = Instantiate(_teamUIPrefab, transform).GetComponent<TeamUIComponent>();
        teamUIInformation.RegisterTeam(clanId);
        return teamUIInformation;
    }
}
