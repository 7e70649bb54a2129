// Stand-in only (not part of Galaxy): lets tests read what the game gave the friends interface, and show or
// hide the overlay as a player would.
using System.Collections.Generic;

namespace Galaxy.Api
{
    public static class GalaxyStandIn
    {
        // The connection string of the last invite dialog the game asked the overlay to show; null when none.
        public static string LastInviteConnectionString
        {
            get { return GalaxyInstance.Friends().InviteConnectionString; }
        }

        // Shows or hides the overlay: the global overlay listeners hear of it on a later frame.
        public static void SetOverlayVisible(bool visible)
        {
            GalaxyCallbacks.Queue(() =>
            {
                foreach (GlobalOverlayVisibilityChangeListener listener in new List<GlobalOverlayVisibilityChangeListener>(GlobalOverlayVisibilityChangeListener.Registered))
                {
                    listener.OnOverlayVisibilityChanged(visible);
                }
            });
        }
    }
}
