// Stand-in for PlayMaker's PlayMakerUiEventBase (HutongGames.PlayMaker): the base of the components that
// turn UI callbacks into FSM events, sent to the FSMs on the same GameObject.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class PlayMakerUiEventBase : MonoBehaviour
    {
        protected bool initialized;

        private Fsm _unattachedFsm;

        // The FSM the events go to (the first on this GameObject); its EventData carries the event's value.
        protected Fsm Fsm
        {
            get
            {
                PlayMakerFSM target = GetComponent<PlayMakerFSM>();
                if (target != null)
                {
                    return target.Fsm;
                }
                if (_unattachedFsm == null)
                {
                    _unattachedFsm = new Fsm();
                }
                return _unattachedFsm;
            }
        }

        protected void OnEnable()
        {
            Initialize();
        }

        protected abstract void Initialize();

        protected void SendEvent(FsmEvent fsmEvent)
        {
            foreach (PlayMakerFSM target in GetComponents<PlayMakerFSM>())
            {
                target.Fsm.Event(fsmEvent);
            }
        }
    }
}
