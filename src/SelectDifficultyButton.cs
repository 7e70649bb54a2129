/// <summary>
/// Pressing stores this button's Difficulty in GameSettings.SelectedDifficulty.
/// </summary>
public class SelectDifficultyButton : UIButton
{
    public Difficulty Difficulty;

    public override void OnButtonPress() {
        GameSettings.SelectedDifficulty = Difficulty;
    }
}
