/*
 * Reports each depleted health bar to the FSM: the handler attached on validated entry stores how
 * many bars remain and sends EventOnDepleted, and exiting detaches it while the component still
 * exists.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Health Component")]
    public class HealthBarDepletedEvent : AbstractEntityAction<HealthComponent>
    {
        [Tooltip("Event to send if entity Healthbar is depleted")]
        public FsmEvent EventOnDepleted;
        [Tooltip("Store the prev energy shield value")]
        public FsmInt HealthBarsRemaining;
        
        protected override void OnValidatedEnter()
        {
            _component.OnDepletedHealthBar += OnDepletedHealthBar;
        }

        public void OnDepletedHealthBar(HealthComponent source, int barsRemaining)
        {
            // Set before the event so the next state reads the current count.
            HealthBarsRemaining.Value = barsRemaining;
            Fsm.Event(EventOnDepleted);
        }

        public override void OnExit()
        {
            if(_component)
                _component.OnDepletedHealthBar -= OnDepletedHealthBar;
        }
    }
}
