// Stand-in only (not part of Galaxy): lets tests read what the game gave the friends interface.
namespace Galaxy.Api
{
    public static class GalaxyStandIn
    {
        // The connection string of the last invite dialog the game asked the overlay to show; null when none.
        public static string LastInviteConnectionString
        {
            get { return GalaxyInstance.Friends().InviteConnectionString; }
        }
    }
}
