using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for one achievement row; subclasses fill the title, description and icon.
/// </summary>
public abstract class AchievementEntry : MonoBehaviour
{
    [SerializeField]
    protected TMP_Text _title;

    [SerializeField]
    protected TMP_Text _description;
        
    [SerializeField]
    protected Image _achievementIcon;
        
    /// <summary>
    /// Take in an achievement item and fill out the texts
    /// </summary>
    public abstract void Initialize( AchievementItem unlockedAchievement );
}
