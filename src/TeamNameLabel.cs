/*
 * Shows a team name: in Awake it subscribes to the parent TeamUIComponent's name event and hands
 * each string's term to its Localize component, which sets the text.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI), typeof(I2.Loc.Localize))]
public class TeamNameLabel : MonoBehaviour
{
    protected I2.Loc.Localize _localize;
    
    private void Awake()
    {
        var teamUIComponent = GetComponentInParent<TeamUIComponent>();
        if (teamUIComponent)
        {
            teamUIComponent.OnTeamNameChange += RegisterTeamName;
        }

        _localize = GetComponent<I2.Loc.Localize>();
    }

    public void RegisterTeamName(I2.Loc.LocalizedString teamName)
    {
        _localize.SetTerm(teamName.mTerm);
    }
}
