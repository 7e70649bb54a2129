// Stand-in for PlayMaker's FsmState and FsmTransition (HutongGames.PlayMaker): a named state holding its
// actions and its transitions, each transition leading to a state (by name) on an event.
namespace HutongGames.PlayMaker
{
    public class FsmState
    {
        private FsmStateAction[] _actions = new FsmStateAction[0];
        private FsmTransition[] _transitions = new FsmTransition[0];

        public FsmState(Fsm fsm)
        {
            Fsm = fsm;
        }

        public Fsm Fsm { get; internal set; }

        public string Name { get; set; }

        public FsmStateAction[] Actions
        {
            get { return _actions; }
            set { _actions = value ?? new FsmStateAction[0]; }
        }

        public FsmTransition[] Transitions
        {
            get { return _transitions; }
            set { _transitions = value ?? new FsmTransition[0]; }
        }

        internal FsmTransition FindTransition(FsmEvent fsmEvent)
        {
            foreach (FsmTransition transition in _transitions)
            {
                if (transition != null && fsmEvent.Matches(transition.FsmEvent))
                {
                    return transition;
                }
            }
            return null;
        }

        internal bool AllActionsFinished()
        {
            foreach (FsmStateAction action in _actions)
            {
                if (action != null && !action.Finished)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Keeps only the event and the name of the target state. PlayMaker's FsmTransition also stores
    /// editor data, such as its link style and color.
    /// </summary>
    public class FsmTransition
    {
        public FsmEvent FsmEvent { get; set; }

        public string ToState { get; set; }
    }
}
