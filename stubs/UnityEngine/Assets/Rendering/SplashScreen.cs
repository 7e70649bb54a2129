// Stand-in for the Unity engine's SplashScreen (plain: no splash screen is shown, so it has
// always finished).
namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public static bool isFinished => true;
    }
}
