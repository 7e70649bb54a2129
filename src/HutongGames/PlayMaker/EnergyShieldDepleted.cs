/*
 * Watches a HealthComponent's shield changes and, the first time the new shield value is at or
 * below Threshhold, sends OnThreshholdCrossed and finishes. The handler is subscribed on enter and
 * removed on exit.
 */
namespace HutongGames.PlayMaker
{
    public class EnergyShieldDepleted : AbstractEntityAction<HealthComponent>
    {
        public FsmFloat Threshhold = 0;
        public FsmEvent OnThreshholdCrossed;
        public FsmBool CheckOnEnter;

        public override void Reset()
        {
            base.Reset();

            Threshhold = 0f;
        }

        protected override void OnValidatedEnter()
        {
            _component.OnShieldChangedEvent += OnShieldChanged;

            if (CheckOnEnter.Value)
            {
                // Runs the check once against the current shield, passing it as both the previous
                // and the new value, with no source.
                OnShieldChanged(_component, null, _component.CurrentShieldHealth, _component.CurrentShieldHealth);
            }
        }

        private void OnShieldChanged(HealthComponent context, CoreEntity source, float previousShield, float newShield)
        {
            if (newShield <= Threshhold.Value)
            {
                Fsm.Event(OnThreshholdCrossed);

                Finish();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (_component)
            {
                _component.OnShieldChangedEvent -= OnShieldChanged;
            }
        }
    }
}
