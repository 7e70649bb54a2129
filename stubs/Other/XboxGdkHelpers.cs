// Stand-in for the Xbox GDK sample helpers (plain: no Xbox services here; an unlock request goes nowhere).
namespace Microsoft.Xbox.Gdk
{
    public static class Helpers
    {
        public static void UnlockAchievement(string achievementId)
        {
        }
    }
}
