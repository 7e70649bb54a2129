// Stand-in for PlayMaker's FsmStateAction (HutongGames.PlayMaker): the base of every action. The owning
// Fsm calls Init and OnPreprocess once when it first starts, OnEnter when the action's state is entered,
// OnUpdate/OnFixedUpdate/OnLateUpdate each frame until the action calls Finish(), and OnExit when the state
// is left. Reset sets the editor defaults: the runtime only uses it for variable fields left empty.
// ErrorCheck is an editor check that the runtime does not call.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        private readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Fsm Fsm { get; private set; }

        public FsmState State { get; private set; }

        // The GameObject of the FSM's component.
        public GameObject Owner
        {
            get { return Fsm == null ? null : Fsm.GameObject; }
        }

        public bool Finished { get; private set; }

        // OnEnter has run in the current stay in the state (only those actions get OnExit).
        internal bool Entered;

        // Called once, when the FSM first starts, before OnPreprocess.
        public virtual void Init(FsmState state)
        {
            State = state;
            Fsm = state.Fsm;
        }

        public virtual void Reset()
        {
        }

        public virtual void OnPreprocess()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnFixedUpdate()
        {
        }

        public virtual void OnLateUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual string ErrorCheck()
        {
            return string.Empty;
        }

        // Marks the action finished: it gets no more updates, and the FSM raises FINISHED once every
        // action of the state has finished.
        public void Finish()
        {
            Finished = true;
        }

        // Runs on the FSM's component; stopped when the state is left.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = Fsm.FsmComponent.StartCoroutine(routine);
            _coroutines.Add(coroutine);
            return coroutine;
        }

        internal void BeginEnter()
        {
            Finished = false;
            Entered = true;
        }

        internal void EndExit()
        {
            Entered = false;
            if (_coroutines.Count > 0 && Fsm.FsmComponent != null)
            {
                foreach (Coroutine coroutine in _coroutines)
                {
                    if (coroutine != null)
                    {
                        Fsm.FsmComponent.StopCoroutine(coroutine);
                    }
                }
            }
            _coroutines.Clear();
        }
    }
}
