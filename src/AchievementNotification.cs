/*
 * Fills a corner notification from an AchievementItem by copying its title and description
 * localization terms and showing its unlocked icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementNotification : CornerNotification
{
    [SerializeField]
    protected I2.Loc.Localize _description;
    [SerializeField]
    protected Image _iconImage;

    public void SetData(AchievementItem item)
    {
        _title.Term = item.Title.mTerm;
        _description.Term = item.Description.mTerm;
        _iconImage.sprite = item.UnlockedIcon;
    }
}
