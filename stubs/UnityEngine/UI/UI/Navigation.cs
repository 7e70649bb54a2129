// Stand-in for the Unity engine's UnityEngine.UI.Navigation: the explicit neighbours a selectable
// moves to; kept as data only.
namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode
        {
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }
}
