// Stand-in for PlayMaker's PlayMakerFSM component: owns an Fsm, starts it in its start state when the
// component is enabled (or at Start if its states were given later), stops it when disabled, and drives
// its actions from the engine's Update, FixedUpdate and LateUpdate.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    private Fsm _fsm;

    public Fsm Fsm
    {
        get
        {
            if (_fsm == null)
            {
                _fsm = new Fsm();
                _fsm.FsmComponent = this;
            }
            else if (!ReferenceEquals(_fsm.FsmComponent, this))
            {
                // This component is an Instantiate copy: it gets its own copy of the original's FSM.
                _fsm = _fsm.CopyFor(this, _fsm.Template);
            }
            return _fsm;
        }
    }

    public FsmVariables FsmVariables
    {
        get { return Fsm.Variables; }
    }

    public string ActiveStateName
    {
        get { return Fsm.ActiveState == null ? "" : Fsm.ActiveState.Name; }
    }

    public void SetState(string stateName)
    {
        Fsm.SetState(stateName);
    }

    public void SendEvent(string eventName)
    {
        if (!string.IsNullOrEmpty(eventName))
        {
            Fsm.Event(new FsmEvent(eventName));
        }
    }

    // Replaces this component's FSM with its own copy of the template's FSM.
    public void SetFsmTemplate(FsmTemplate template)
    {
        Fsm.Stop();
        _fsm = template == null || template.fsm == null ? null : template.fsm.CopyFor(this, template);
        if (enabled && gameObject.activeInHierarchy)
        {
            Fsm.Start();
        }
    }

    private void OnEnable()
    {
        if (Fsm.States.Length > 0)
        {
            Fsm.Start();
        }
    }

    private void Start()
    {
        if (!Fsm.IsRunning)
        {
            Fsm.Start();
        }
    }

    private void OnDisable()
    {
        Fsm.Stop();
    }

    private void Update()
    {
        Fsm.Update();
    }

    private void FixedUpdate()
    {
        Fsm.FixedUpdate();
    }

    private void LateUpdate()
    {
        Fsm.LateUpdate();
    }
}
