/// <summary>
/// Calls ProfileManager.StoreReset, then shows unlocked weapons over all weapons as
/// "unlocked/total".
/// </summary>
public class WeaponsUnlockedDisplay : StatDisplay
{
    protected override string DisplayValue()
    {
        ProfileManager.StoreReset();
        return string.Format("{0}/{1}", ProfileManager.UnlockedWeapons.Count, ZENMERENGlobalSettings.AllWeapons.Count);
    }
}
