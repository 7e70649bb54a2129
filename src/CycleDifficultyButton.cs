/*
 * Button that moves GameSettings.SelectedDifficulty to the next value in Enum.GetValues order and
 * wraps from the last value to the first.
 */
using System;

public class CycleDifficultyButton : UIButton
{
    public override void OnButtonPress()
    {
        Array values = Enum.GetValues(typeof(Difficulty));
        // A value not found gives IndexOf -1, which becomes index 0.
        int index = (Array.IndexOf(values, GameSettings.SelectedDifficulty) + 1) % values.Length;
        GameSettings.SelectedDifficulty = (Difficulty)values.GetValue(index);
    }
}
