/// <summary>
/// Shows unlocked hats over all hats as "unlocked/total", e.g. "4/20".
/// </summary>
public class HatsUnlockedDisplay : StatDisplay
{
    protected override string DisplayValue()
    {
        return string.Format("{0}/{1}", ProfileManager.UnlockedHatCollection.Count, PUNHatReferenceManager.All.Count);
    }
}
