/*
 * Does the same for the energy shield: on validated entry it subscribes to the shield-changed
 * event, each change stores the previous and new shield as floats before firing SendEventOnChange,
 * and exit detaches the handler if the component still exists.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Health Component")]
    public class EnergyShieldChangeEvent : AbstractEntityAction<HealthComponent>
    {
        [Tooltip("Event to send if entity energy shield changed")]
        public FsmEvent SendEventOnChange;
        [Tooltip("Store the prev energy shield value")]
        public FsmFloat PrevEnergyShieldValue;
        [Tooltip("Store the new energy shield value")]
        public FsmFloat NewEnergyShieldValue;

        protected override void OnValidatedEnter()
        {
            _component.OnShieldChangedEvent += OnShieldValueChanged;
        }

        public void OnShieldValueChanged(HealthComponent context, CoreEntity source, float previousShield, float newShield)
        {
            // Stored first, so the triggered transition sees the fresh pair of values.
            PrevEnergyShieldValue.Value = previousShield;
            NewEnergyShieldValue.Value = newShield;
            Fsm.Event(SendEventOnChange);
        }

        public override void OnExit()
        {
            if(_component)
                _component.OnShieldChangedEvent -= OnShieldValueChanged;
        }
    }
}
