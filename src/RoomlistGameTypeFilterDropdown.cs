/// <summary>
/// Dropdown to filter on gamemode in the room list.
/// </summary>
public class RoomlistGameTypeFilterDropdown : EnumDropDown<GameModeFilterSetting>
{
    protected override GameModeFilterSetting GetInitialValue()
    {
        return GGWPUNLobbyManager.GameModeFilter;
    }

    /// <summary>
    /// Changes the value of GameModeFilter in GGWPUNLobbyManager to the selected value.
    /// </summary>
    /// <param name="selectedValue">Selected value in the dropdown.</param>
    protected override void OnSelectedEnum(GameModeFilterSetting selectedValue)
    {
        // Writes the chosen filter straight to the lobby manager.
        GGWPUNLobbyManager.GameModeFilter = selectedValue;
    }
}
