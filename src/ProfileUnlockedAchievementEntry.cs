/// <summary>
/// Fills an achievement entry with the achievement's title, description and unlocked icon. A null
/// achievement leaves the entry untouched, and any field that is not assigned is skipped.
/// </summary>
public class ProfileUnlockedAchievementEntry : AchievementEntry
{
    public override void Initialize(AchievementItem lockedAchievement)
    {
        if (!lockedAchievement)
        {
            return;
        }

        if (_title)
        {
            _title.text = lockedAchievement.Title.ToString();
        }

        if (_description)
        {
            _description.text = lockedAchievement.Description.ToString();
        }

        if (_achievementIcon)
        {
            _achievementIcon.sprite = lockedAchievement.UnlockedIcon;
        }

    }
}
