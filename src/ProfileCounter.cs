/*
 * Drives a header counter whose localized text changes with the selected profile tab. ChangeTab
 * records the tab and sets the matching term. When the Localize component localizes, OnLocalize
 * fills the translation's placeholders with the counts for that tab before it is shown.
 */
using UnityEngine;

using I2.Loc;
using TMPro;

public class ProfileCounter : MonoBehaviour
{
    #region Variables
    [SerializeField]
    private Localize _localize;
    [SerializeField]
    private LocalizedString _achievementsString;
    [SerializeField]
    private LocalizedString _achievementsStringPS;
    [SerializeField]
    private LocalizedString _statsString;
    [SerializeField]
    private LocalizedString _hatsString;

    [SerializeField]
    private StatItem _levelsCompleted;

    /// <summary>
    /// Read by OnLocalize, so ChangeTab must store it before calling SetTerm.
    /// </summary>
    private ProfileTab _currentTab;
    #endregion Variables

    #region Monobehaviour functions
    protected void Awake()
    {
        // Hooks OnLocalize so every localization pass, including ones started by SetTerm, gets the
        // counts inserted.
        _localize.LocalizeEvent.AddListener(OnLocalize);
    }
    #endregion Monobehaviour functions

    #region Public function
    public void ChangeTab(ProfileTab tab)
    {
        _currentTab = tab;
        switch (_currentTab)
        {
            case ProfileTab.Achievements:
                _localize.SetTerm(_achievementsString.mTerm);
                break;
            case ProfileTab.Hats:
                _localize.SetTerm(_hatsString.mTerm);
                break;
            case ProfileTab.Stats:
                _localize.SetTerm(_statsString.mTerm);
                break;
            case ProfileTab.Leaderboard:
                // The leaderboard tab shows no counter, so both the term and the text are cleared.
                _localize.SetTerm("");
                _localize.GetComponent<TMP_Text>().text = "";
                break;
        }
    }
    #endregion Public function

    #region Private functions
    protected void OnLocalize()
    {

        switch (_currentTab)
        {
            case ProfileTab.Achievements:
                // Fills {0} and {1} of the translation with the unlocked and total achievement
                // counts.
                Localize.MainTranslation = string.Format(Localize.MainTranslation, AchievementManager.AmountOfUnlockedAchievements, AchievementManager.AmountOfAchievements);
                break;
            case ProfileTab.Stats:
                // Percentage of campaign levels completed: 6 completed of 12 campaign levels gives
                // 50.
                Localize.MainTranslation = string.Format(Localize.MainTranslation, ((StatManager.GetInstantiatedStatValueFromTemplate(_levelsCompleted) * 100f) / LevelCollection.CampaignLevels.Count));
                break;
            case ProfileTab.Hats:
                Localize.MainTranslation = string.Format(Localize.MainTranslation, ProfileManager.UnlockedHatCollection.Count, PUNHatReferenceManager.All.Count);
                break;
        }
    }
    #endregion Private functions
}
