/*
 * Lets the player step left or right through a list of levels, showing the chosen level's
 * thumbnail and localized name and writing the choice into the game settings. The list holds
 * either all versus levels or only unlocked campaign levels, and the carousel starts on whichever
 * level the settings already hold.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using I2.Loc;

public class MapSelectionCarousel : MonoBehaviour
{
    public bool IsVersus;

    [Header("Scene objects")]
    [SerializeField]
    private Localize _selectedLevelLabel;

    [SerializeField]
    private Image _selectedMapThumbnail;

    [SerializeField]
    private Button _leftArrow;

    [SerializeField]
    private Button _rightArrow;

    private List<LevelDescription> _maps = new List<LevelDescription>();
    private int _startingIndex = 0;
    private int _selectedIndex = 0;

    void Awake()
    {
        _maps = GetUsedLevelCollection();

        // FindIndex gives -1 when the stored level is not in the list; that is reset to the first
        // entry below.
        _startingIndex = _maps.FindIndex(levelDesc => levelDesc == (IsVersus ? GameSettings.SelectedVersusLevel : GameSettings.SelectedCampaignLevel));

        // While the map doesn't met the configured requirement, it will skip to the next available map.
        _leftArrow?.onClick.AddListener(() =>
        {
            // Moving left wraps from index 0 to the last entry, e.g. with 4 maps 0 becomes 3, and
            // keeps stepping past levels not enabled in build settings.
            do
            {
                _selectedIndex--;
                if (_selectedIndex < 0)
                {
                    _selectedIndex = _maps.Count - 1;
                }
            }
            while (!_maps[_selectedIndex].EnabledInBuildSettings);

            SetSelectedLevelInCarousel(_maps[_selectedIndex]);
        });

        _rightArrow?.onClick.AddListener(() =>
        {
            do
            {
                // The modulo wraps the last index back to 0, e.g. with 4 maps 3 becomes 0.
                _selectedIndex = (_selectedIndex + 1) % _maps.Count;
            } while (!_maps[_selectedIndex].EnabledInBuildSettings);

            SetSelectedLevelInCarousel(_maps[_selectedIndex]);
        });

        if (_startingIndex < 0)
        {
            _startingIndex = 0;
        }

        _selectedIndex = _startingIndex;
        // The starting entry is shown without the build-settings check the arrows apply.
        SetSelectedLevelInCarousel(_maps[_startingIndex]);
    }

    private List<LevelDescription> GetUsedLevelCollection()
    {

        if (IsVersus)
        {
            return LevelCollection.VersusLevels;
        }
        else
        {
            // Campaign levels are filtered by unlock state into a new list, while versus levels
            // use the shared list as is.
            return LevelCollection.CampaignLevels.Where(desc => ProfileManager.IsLevelUnlocked(desc)).ToList();
        }
    }

    private void SetSelectedLevelInCarousel(LevelDescription selectedLevel)
    {
        if (selectedLevel == null)
        {
            return;
        }

        if (IsVersus)
        {
            GameSettings.SelectedVersusLevel = selectedLevel;
        }
        else
        {
            GameSettings.SelectedCampaignLevel = selectedLevel;
        }

        if (_selectedMapThumbnail)
        {
            _selectedMapThumbnail.sprite = selectedLevel.LevelThumbnail;
        }

        if (_selectedLevelLabel)
        {
            _selectedLevelLabel.SetTerm(selectedLevel.LevelName.mTerm);
        }
    }
}
