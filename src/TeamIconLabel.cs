/*
 * Shows a team icon: in Awake it subscribes to the nearest parent TeamUIComponent's icon event and
 * puts each sprite into its own Image.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class TeamIconLabel : MonoBehaviour
{
    protected Image _teamIcon;

    private void Awake()
    {
        var teamUIComponent = GetComponentInParent<TeamUIComponent>();
        if (teamUIComponent)
        {
            teamUIComponent.OnTeamIconChange += RegisterTeamIcon;
        }

        _teamIcon = GetComponent<Image>();
    }

    public void RegisterTeamIcon(Sprite teamIcon)
    {
        _teamIcon.sprite = teamIcon;
    }
}
