/// <summary>
/// Adds nothing to the base behaviour yet.
/// </summary>
public class GOGOverlayEvents : GenericOverlayEvents
{
    #region Init


    protected override void Init()
    {
        base.Init();
    }

    #endregion
}
