using UnityEngine;

/// <summary>
/// removes all players except for the first one in the level.
/// </summary>
public class ResetPlayers : UIButton
{
    public override void OnButtonPress()
    {
        // Index 0 stays, so only the first player is kept.
        for (int i = 1; i < GameManager.PlayerCount; i++)
        {
            Destroy(GameManager.Players[i].gameObject);
        }
    }
}
