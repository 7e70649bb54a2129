/// <summary>
/// Fills an achievement entry for a locked achievement. The title and description become "???" when
/// the achievement is hidden while locked, and the locked icon is used. A null achievement and
/// unassigned fields are skipped.
/// </summary>
public class ProfileLockedAchievementEntry : AchievementEntry
{
    public override void Initialize(AchievementItem unlockedAchievement)
    {
        if (!unlockedAchievement)
        {
            return;
        }

        if (_title)
        {
            _title.text = unlockedAchievement.HiddenWhenLocked ? "???" : unlockedAchievement.Title.ToString();
        }

        if (_description)
        {
            _description.text = unlockedAchievement.HiddenWhenLocked ? "???" : unlockedAchievement.Description.ToString();
        }

        if (_achievementIcon)
        {
            _achievementIcon.sprite = unlockedAchievement.LockedIcon;
        }
    }
}
