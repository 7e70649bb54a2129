/*
 * Shows a team score: in Awake it subscribes to the parent TeamUIComponent's score event and
 * writes each integer as text.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TeamScoreLabel : MonoBehaviour
{
    protected TextMeshProUGUI _teamScore;
    private void Awake()
    {
        var teamUIComponent = GetComponentInParent<TeamUIComponent>();
        if (teamUIComponent)
        {
            teamUIComponent.OnTeamScoreChange += RegisterTeamScore;
        }

        _teamScore = GetComponent<TextMeshProUGUI>();
    }

    public void RegisterTeamScore(int teamScore)
    {
        _teamScore.text = teamScore.ToString();
    }
}
