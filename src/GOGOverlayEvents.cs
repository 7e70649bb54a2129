/*
 * Passes Galaxy's global overlay visibility callback to the static overlay delegates of
 * GenericOverlayEvents.
 */
using Galaxy.Api;

/// <summary>
/// Raises the overlay events when GOG Galaxy shows or hides its overlay.
/// </summary>
public class GOGOverlayEvents : GenericOverlayEvents
{
    private OverlayVisibilityListener _overlayVisibilityListener;

    #region Init


    protected override void Init()
    {
        base.Init();
        // The listener is created after base.Init and kept in a field, so it stays referenced for
        // as long as this object lives.
        _overlayVisibilityListener = new OverlayVisibilityListener(this);
    }

    #endregion

    private class OverlayVisibilityListener : GlobalOverlayVisibilityChangeListener
    {
        private readonly GOGOverlayEvents _events;

        public OverlayVisibilityListener(GOGOverlayEvents events)
        {
            _events = events;
        }

        /// <summary>
        /// A true value raises OverlayActivated and a false value raises OverlayDeactivated.
        /// </summary>
        public override void OnOverlayVisibilityChanged(bool overlayVisible)
        {
            if (overlayVisible)
            {
                _events.OverlayActivated();
            }
            else
            {
                _events.OverlayDeactivated();
            }
        }
    }
}
