// Stand-in for PlayMaker's Fsm (HutongGames.PlayMaker): a state machine of named states, each with its
// actions and transitions, a start state and named variables. Events take the active state's
// transition for the event; an event without a transition changes nothing. Events sent while actions are being called take effect once that call returns.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        // Guards against states that keep switching to each other without end within one call.
        private const int MaxStateChanges = 1000;

        private static readonly FsmEventData SharedEventData = new FsmEventData();

        private FsmState[] _states = new FsmState[0];
        private FsmVariables _variables = new FsmVariables();
        private bool _initialized;
        private bool _running;
        private FsmState _switchTo;
        private int _busy;
        private bool _processing;
        private bool _exiting;
        private bool _finishedRaised;

        public string Name { get; set; } = "FSM";

        public FsmState[] States
        {
            get { return _states; }
            set
            {
                _states = value ?? new FsmState[0];
                foreach (FsmState state in _states)
                {
                    if (state != null)
                    {
                        state.Fsm = this;
                    }
                }
                _initialized = false;
            }
        }

        public string StartState { get; set; }

        public FsmVariables Variables
        {
            get { return _variables; }
            set
            {
                _variables = value ?? new FsmVariables();
                _initialized = false;
            }
        }

        public FsmState ActiveState { get; private set; }

        // True once the FSM has come to rest: its active state has no transitions and all its actions
        // have finished.
        public bool Finished { get; private set; }

        public PlayMakerFSM FsmComponent { get; internal set; }

        public MonoBehaviour Owner
        {
            get { return FsmComponent; }
        }

        public Object OwnerObject
        {
            get
            {
                if (!ReferenceEquals(FsmComponent, null))
                {
                    return FsmComponent;
                }
                return Template;
            }
        }

        // The template this FSM was made from, or null.
        public FsmTemplate Template { get; internal set; }

        // Data that goes with the event being sent (shared by all FSMs, as the event is sent at once).
        public FsmEventData EventData
        {
            get { return SharedEventData; }
        }

        internal GameObject GameObject
        {
            get { return ReferenceEquals(FsmComponent, null) ? null : FsmComponent.gameObject; }
        }

        internal bool IsRunning
        {
            get { return _running; }
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null)
            {
                return null;
            }
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return GameObject;
            }
            return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
        }

        /// <summary>
        /// Looks only at the active state's own transitions. PlayMaker's Fsm also takes the FSM's
        /// global transitions, which this stub does not have.
        /// </summary>
        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent == null || !_running || _exiting || _switchTo != null || ActiveState == null)
            {
                return;
            }
            FsmTransition transition = ActiveState.FindTransition(fsmEvent);
            if (transition == null)
            {
                return;
            }
            FsmState toState = GetState(transition.ToState);
            if (toState == null)
            {
                return;
            }
            _switchTo = toState;
            ProcessStateChangesIfIdle();
        }

        // Sends the event to every FSM on the target GameObject.
        public void Event(GameObject target, FsmEvent fsmEvent)
        {
            if (target == null || fsmEvent == null)
            {
                return;
            }
            foreach (PlayMakerFSM component in target.GetComponents<PlayMakerFSM>())
            {
                component.Fsm.Event(fsmEvent);
            }
        }

        internal void SetState(string stateName)
        {
            FsmState state = GetState(stateName);
            if (state == null)
            {
                return;
            }
            if (!_running)
            {
                ActiveState = state;
                return;
            }
            _switchTo = state;
            ProcessStateChangesIfIdle();
        }

        // Starts (or restarts) the FSM in its start state.
        internal void Start()
        {
            Stop();
            FsmState startState = GetState(StartState);
            if (startState == null && _states.Length > 0)
            {
                startState = _states[0];
            }
            if (startState == null)
            {
                return;
            }
            InitData();
            _running = true;
            Finished = false;
            ActiveState = null;
            _switchTo = startState;
            ProcessStateChangesIfIdle();
        }

        // Leaves the active state (its actions get OnExit) and stops running.
        internal void Stop()
        {
            if (!_running)
            {
                return;
            }
            _switchTo = null;
            if (ActiveState != null)
            {
                ExitState(ActiveState);
            }
            _running = false;
        }

        internal void Update()
        {
            RunActions(0);
        }

        /// <summary>
        /// Calls OnFixedUpdate on every entered, unfinished action each physics step. PlayMaker
        /// only does so once an action has set Fsm.HandleFixedUpdate, usually in OnPreprocess.
        /// </summary>
        internal void FixedUpdate()
        {
            RunActions(1);
        }

        /// <summary>
        /// Calls OnLateUpdate on every entered, unfinished action each frame. PlayMaker only does
        /// so once an action has set Fsm.HandleLateUpdate.
        /// </summary>
        internal void LateUpdate()
        {
            RunActions(2);
        }

        // A copy for a component: its own variables, states and actions (actions copied as the engine
        // copies serialized fields).
        internal Fsm CopyFor(PlayMakerFSM owner, FsmTemplate template)
        {
            Fsm copy = new Fsm();
            copy.Name = Name;
            copy.StartState = StartState;
            copy.Template = template;
            copy.FsmComponent = owner;
            copy._variables = new FsmVariables(_variables);
            FsmState[] states = new FsmState[_states.Length];
            for (int i = 0; i < _states.Length; i++)
            {
                FsmState source = _states[i];
                if (source == null)
                {
                    continue;
                }
                FsmState state = new FsmState(copy);
                state.Name = source.Name;
                state.Transitions = (FsmTransition[])source.Transitions.Clone();
                FsmStateAction[] actions = new FsmStateAction[source.Actions.Length];
                for (int j = 0; j < actions.Length; j++)
                {
                    actions[j] = source.Actions[j] == null ? null : ActionFields.Copy(source.Actions[j]);
                }
                state.Actions = actions;
                states[i] = state;
            }
            copy._states = states;
            return copy;
        }

        private FsmState GetState(string stateName)
        {
            if (string.IsNullOrEmpty(stateName))
            {
                return null;
            }
            foreach (FsmState state in _states)
            {
                if (state != null && state.Name == stateName)
                {
                    return state;
                }
            }
            return null;
        }

        // Binds the actions to their states and variables, then lets them preprocess (once).
        private void InitData()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            foreach (FsmState state in _states)
            {
                if (state == null)
                {
                    continue;
                }
                state.Fsm = this;
                foreach (FsmStateAction action in state.Actions)
                {
                    if (action != null)
                    {
                        action.Init(state);
                        ActionFields.PrepareAction(action, _variables);
                    }
                }
            }
            foreach (FsmState state in _states)
            {
                if (state == null)
                {
                    continue;
                }
                foreach (FsmStateAction action in state.Actions)
                {
                    if (action != null)
                    {
                        action.OnPreprocess();
                    }
                }
            }
        }

        private void ProcessStateChangesIfIdle()
        {
            if (_busy > 0 || _processing)
            {
                return;
            }
            _processing = true;
            try
            {
                int changes = 0;
                while (_switchTo != null && _running)
                {
                    if (++changes > MaxStateChanges)
                    {
                        Debug.LogError("Fsm " + Name + ": too many state changes in one go, stopped at " + _switchTo.Name);
                        _switchTo = null;
                        break;
                    }
                    FsmState next = _switchTo;
                    _switchTo = null;
                    if (ActiveState != null)
                    {
                        ExitState(ActiveState);
                    }
                    if (_running)
                    {
                        EnterState(next);
                    }
                }
            }
            finally
            {
                _processing = false;
            }
        }

        private void EnterState(FsmState state)
        {
            ActiveState = state;
            _finishedRaised = false;
            foreach (FsmStateAction action in state.Actions)
            {
                if (action != null && action.State != state)
                {
                    action.Init(state);
                    ActionFields.PrepareAction(action, _variables);
                }
            }
            _busy++;
            try
            {
                foreach (FsmStateAction action in state.Actions)
                {
                    if (action == null)
                    {
                        continue;
                    }
                    action.BeginEnter();
                    action.OnEnter();
                    if (_switchTo != null || !_running || ActiveState != state)
                    {
                        break;
                    }
                }
            }
            finally
            {
                _busy--;
            }
            CheckFinished();
        }

        private void ExitState(FsmState state)
        {
            _exiting = true;
            _busy++;
            try
            {
                foreach (FsmStateAction action in state.Actions)
                {
                    if (action != null && action.Entered)
                    {
                        action.OnExit();
                        action.EndExit();
                    }
                }
            }
            finally
            {
                _busy--;
                _exiting = false;
            }
        }

        private void RunActions(int frameStep)
        {
            if (!_running || ActiveState == null)
            {
                return;
            }
            FsmState state = ActiveState;
            _busy++;
            try
            {
                foreach (FsmStateAction action in state.Actions)
                {
                    if (action == null || !action.Entered || action.Finished)
                    {
                        continue;
                    }
                    if (frameStep == 0)
                    {
                        action.OnUpdate();
                    }
                    else if (frameStep == 1)
                    {
                        action.OnFixedUpdate();
                    }
                    else
                    {
                        action.OnLateUpdate();
                    }
                    if (_switchTo != null || !_running || ActiveState != state)
                    {
                        break;
                    }
                }
            }
            finally
            {
                _busy--;
            }
            if (_switchTo != null)
            {
                ProcessStateChangesIfIdle();
                return;
            }
            CheckFinished();
        }

        // Raises FINISHED once per stay in a state, when all its actions have finished.
        private void CheckFinished()
        {
            if (_switchTo != null || !_running || _finishedRaised || ActiveState == null || _busy > 0)
            {
                return;
            }
            if (!ActiveState.AllActionsFinished())
            {
                return;
            }
            _finishedRaised = true;
            if (ActiveState.Transitions.Length == 0)
            {
                Finished = true;
            }
            Event(FsmEvent.Finished);
        }
    }

    /// <summary>
    /// Holds only a Vector2. PlayMaker's FsmEventData also carries other kinds of data, such as
    /// BoolData, IntData, FloatData and StringData.
    /// </summary>
    public class FsmEventData
    {
        public Vector2 Vector2Data;
    }
}
