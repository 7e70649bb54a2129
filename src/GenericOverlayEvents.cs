/// <summary>
/// Holds static activated and deactivated delegates and a lazily created GOGOverlayEvents instance.
/// Init runs once on first access, and subclasses raise the events through the protected methods.
/// </summary>
public class GenericOverlayEvents
{
    public delegate void OverlayEvent();

    public static OverlayEvent OnOverlayActivated;
    public static OverlayEvent OnOverlayDeactivated;

    protected static GenericOverlayEvents _instance;
    public static GenericOverlayEvents Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GOGOverlayEvents();

                _instance.Init();
            }

            return _instance;
        }
    }

    #region Init

    protected virtual void Init()
    {
    }

    #endregion

    
    #region Events

    protected void OverlayActivated()
    {
        // The null-conditional call makes raising the event harmless when there are no
        // subscribers.
        OnOverlayActivated?.Invoke();
    }

    protected void OverlayDeactivated()
    {
        OnOverlayDeactivated?.Invoke();
    }

    #endregion
}
