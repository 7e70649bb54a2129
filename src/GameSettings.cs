/// <summary>
/// This class stores all the possible game settings and the currently selected game settings
/// </summary>
public class GameSettings
{
    public delegate void OnChangedSettingEvent();

    public static OnChangedSettingEvent OnChangedDifficulty;
    public static OnChangedSettingEvent OnChangedVersusMode;
    public static OnChangedSettingEvent OnChangedIsVersus;
    public static OnChangedSettingEvent OnChangedSelectedCampaignLevel;
    public static OnChangedSettingEvent OnChangedSelectedVersusLevel;
    public static OnChangedSettingEvent OnChangedSelectedLevel;

    protected static LevelDescription _selectedCampaignLevel = null;
    protected static LevelDescription _selectedVersusLevel = null;
    protected static Difficulty _selectedDifficulty = Difficulty.Normal;
    protected static VersusMode _selectedVersusMode = VersusMode.DeathMatch;
   
   
    protected static bool _isVersus = false;
    /// <summary>
    /// Setting a level also makes it the shared SelectedLevel before the equality check, so
    /// reselecting the current campaign level still switches SelectedLevel back to it.
    /// </summary>
    public static LevelDescription SelectedCampaignLevel
    {
        get 
        { 
            return _selectedCampaignLevel; 
        }
        set 
        {
            // A null request selects the first campaign level instead.
            if (value == null) value = LevelCollection.CampaignLevels[0];
            SelectedLevel = value;
            if (_selectedCampaignLevel == value) return;

            _selectedCampaignLevel = value;
            // The level's UniqueID is saved so LoadGameSettings can restore it next time.
            SaveData.SetString(SaveDataDefines.SelectedCampaignMapID, _selectedCampaignLevel == null ? "" : _selectedCampaignLevel.UniqueID);
            OnChangedSelectedCampaignLevel?.Invoke();
        }
    }

    public static LevelDescription SelectedVersusLevel
    {
        get
        {
            return _selectedVersusLevel;
        }
        set
        {
            // With no versus levels at all, any value, null or not, is ignored and nothing
            // changes.
            if (value == null && LevelCollection.VersusLevels.Count != 0) value = LevelCollection.VersusLevels[0];
            else if (LevelCollection.VersusLevels.Count == 0) return; //There are no versus levels, just bail out
            SelectedLevel = value;
            if (_selectedVersusLevel == value) return;

            _selectedVersusLevel = value;
            SaveData.SetString(SaveDataDefines.SelectedVersusMapID, _selectedVersusLevel == null ? "" : _selectedVersusLevel.UniqueID);
            OnChangedSelectedVersusLevel?.Invoke();
        }
    }

    /// <summary>
    /// Holds whichever of the campaign or versus level was assigned last.
    /// </summary>
    public static LevelDescription _selectedLevel = null;
    public static LevelDescription SelectedLevel
    {
        get
        {
            return _selectedLevel;
        }
        protected set
        {
            // Both typed level properties route through this protected setter, so outside code
            // changes it only by choosing a campaign or versus level.
            if (_selectedLevel == value) return;

            _selectedLevel = value;
            OnChangedSelectedLevel?.Invoke();
        }
    }

    public static Difficulty SelectedDifficulty 
    {
        get
        {
            return _selectedDifficulty;
        }
        set 
        {
            if (value == _selectedDifficulty) return;

            _selectedDifficulty = value;
            // Each persisted setting is saved only when it actually changes, and its change event
            // fires afterwards.
            SaveData.SetEnum(SaveDataDefines.SelectedDifficulty, _selectedDifficulty);
            OnChangedDifficulty?.Invoke();
        }
    }

    public static VersusMode SelectedVersusMode
    {
        get 
        { 
            return _selectedVersusMode; 
        }
        set
        {
            if (_selectedVersusMode == value) return;

            _selectedVersusMode = value;
            SaveData.SetEnum(SaveDataDefines.SelectedVersusSetting, _selectedVersusMode);
            OnChangedVersusMode?.Invoke();
        }
    }

    /// <summary>
    /// Unlike the other settings this one is not written to SaveData, so LoadGameSettings does not
    /// restore it.
    /// </summary>
    public static bool IsVersus
    {
        get => _isVersus;
        set
        {
            if (value == _isVersus)
            {
                return;
            }

            _isVersus = value;
            OnChangedIsVersus?.Invoke();
        }
    }

    public static void LoadGameSettings()
    {
        // These assignments run through the setters, which take the stored ID string through an
        // implicit conversion to LevelDescription and raise change events for values that differ.
        SelectedCampaignLevel = SaveData.GetString(SaveDataDefines.SelectedCampaignMapID, "");
        // Versus is loaded after campaign, so when versus levels exist SelectedLevel ends up
        // holding the versus level.
        SelectedVersusLevel = SaveData.GetString(SaveDataDefines.SelectedVersusMapID, "");
        SelectedDifficulty = SaveData.GetEnum(SaveDataDefines.SelectedDifficulty, Difficulty.Normal);
        SelectedVersusMode = SaveData.GetEnum(SaveDataDefines.SelectedVersusSetting, VersusMode.DeathMatch);

        // VersusSettingsLibrary is initialised only after the saved versus mode has been applied.
        VersusSettingsLibrary.Init();
    }
}
