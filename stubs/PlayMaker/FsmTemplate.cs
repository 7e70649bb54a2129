// Stand-in for PlayMaker's FsmTemplate: an asset holding an FSM that components copy with
// PlayMakerFSM.SetFsmTemplate.
using HutongGames.PlayMaker;
using UnityEngine;

public class FsmTemplate : ScriptableObject
{
    public Fsm fsm = new Fsm();
}
