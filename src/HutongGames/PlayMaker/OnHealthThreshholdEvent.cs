/*
 * Waits for health to fall below a threshold, absolute or as a fraction of MaxHealth, then sends
 * OnCrossedThreshholdEvent and finishes, testing on every health change and optionally once on
 * entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Health Component")]
    public class OnHealthThreshholdEvent : AbstractEntityAction<HealthComponent>
    {
        public FsmBool ThreshholdIsRelvative;
        public FsmFloat HealthThreshhold;
        public FsmBool CheckOnEnter;

        [ActionSection("Event")]
        public FsmEvent OnCrossedThreshholdEvent;

        protected override void OnValidatedEnter()
        {
            _component.OnHealthChangedEvent += OnHealthChanged;

            if (CheckOnEnter.Value)
            {
                // Passing current health as both old and new reuses the same test, so a state
                // entered already below the threshold fires at once.
                OnHealthChanged(_component, null, _component.CurrentHealth, _component.CurrentHealth);
            }
        }

        private void OnHealthChanged(HealthComponent context, CoreEntity source, float previousHealth, float newHealth)
        {
            if (ThreshholdIsRelvative.Value)
            {
                // Relative mode compares a fraction: 30 of 120 is 0.25, which crosses a threshold
                // of 0.3.
                if ((newHealth / _component.MaxHealth) < HealthThreshhold.Value)
                {
                    Fsm.Event(OnCrossedThreshholdEvent);
                    Finish();
                }
            }
            else
            {
                if (newHealth < HealthThreshhold.Value)
                {
                    Fsm.Event(OnCrossedThreshholdEvent);
                    Finish();
                }
            }            
        }

        public override void OnExit()
        {
            base.OnExit();
            _component.OnHealthChangedEvent -= OnHealthChanged;
        }
    }
}
