/// <summary>
/// Formats the saved playtime seconds as hh:mm:ss, e.g. 3725 shows "01:02:05".
/// </summary>
public class PlaytimeDisplay : StatDisplay
{
    protected override string DisplayValue()
    {
        int value = SaveData.GetInt(SaveDataDefines.Playtime, 0);

        return string.Format("{0:00}:{1:00}:{2:00}", value / 3600, (value / 60) % 60, value % 60);
    }
}
