/*
 * Triggers the cheer on the entity's voice component and sends the required event to this FSM's
 * owner. It does not call Finish.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class PlayCheerVoiceline : AbstractEntityAction<VoiceComponent>
    {
        [Tooltip("The event to send. NOTE: Events must be marked Global to send between FSMs.")]
        [RequiredField]
        public FsmEvent sendEvent;
        protected override void OnValidatedEnter()
        {
            _component.OnCheer();
            
            Fsm.Event(Owner, sendEvent);
        }
    }
}
