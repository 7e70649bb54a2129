using UnityEngine;

/// <summary>
/// /This component quits the game.
/// </summary>
public class QuitButton : UIButton
{
    public MessageBoxDescriptionTwoOptions MessageBoxDescription;
    /// <summary>
    /// Quit the game
    /// </summary>
    public override void OnButtonPress()
    {
        // Quits only after the player confirms in the two-option message box.
        MessageBox.Create(MessageBoxDescription, () =>
        {
            Application.Quit();
            return;
        }, null, null);
    }
}
