// Stand-in for PlayMaker's FsmEvent (HutongGames.PlayMaker): an event is known by its name; two
// instances with the same name are the same event for transitions.
namespace HutongGames.PlayMaker
{
    public class FsmEvent
    {
        // Raised by an FSM when every action of its active state has finished.
        public static readonly FsmEvent Finished = new FsmEvent("FINISHED");

        public static readonly FsmEvent UiVector2ValueChanged = new FsmEvent("UI VECTOR2 VALUE CHANGED");

        public FsmEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal bool Matches(FsmEvent other)
        {
            return other != null && other.Name == Name;
        }
    }
}
