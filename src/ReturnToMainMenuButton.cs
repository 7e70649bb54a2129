/// <summary>
/// This is the button in the pause window that will return the player to the main menu.
/// </summary>
public class ReturnToMainMenuButton : UIButton
{
    /// <summary>
    /// Will call the level manager to load the menu.
    /// </summary>
    public MessageBoxDescriptionTwoOptions MessageBoxDesc;
    public override void OnButtonPress()
    {
        // Leaves for the main menu only after the player confirms in the message box.
        MessageBox.Create(MessageBoxDesc, () =>
        {
            GGWPUNLevelLoadManager.ReturnToMainMenu();
            return;
        }, null, null);
    }
}
