/// <summary>
/// Keeps its GameObject active only while ProfileManager reports the linked hat as locked.
/// </summary>
public class ShowOnLockedHat : AbstractHatDescriptionUIComponent
{
    protected override void LinkHatDescription(HatDescription desc)
    {
        gameObject.SetActive(!ProfileManager.IsHatUnlocked(desc));
    }
}
